// Replacement of the Aliyun SMS SDK's client settings (aliyun_net_sdk_core.Config.Client), written from
// its caller Common.Define.SendSmsHelper; the real SDK is not served here.
namespace aliyun_net_sdk_core.Config.Client
{
    /// <summary>
    /// 客户端配置：区域与访问密钥
    /// </summary>
    public class ClientProfile
    {
        public string RegionId { get; set; }

        public string AccessKeyId { get; set; }

        public string AccessKeySecret { get; set; }

        public ClientProfile(string regionId, string accessKeyId, string accessKeySecret)
        {
            RegionId = regionId;
            AccessKeyId = accessKeyId;
            AccessKeySecret = accessKeySecret;
        }
    }
}
