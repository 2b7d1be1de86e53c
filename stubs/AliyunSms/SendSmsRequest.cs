// Replacement of the Aliyun SMS SDK's request model (aliyun_net_sdk_dysmsapi.Models.Request), written
// from its caller Common.Define.SendSmsHelper; the real SDK is not served here.
namespace aliyun_net_sdk_dysmsapi.Models.Request
{
    /// <summary>
    /// 发送短信请求
    /// </summary>
    public class SendSmsRequest
    {
        /// <summary>接收手机号，多个以逗号分隔</summary>
        public string PhoneNumbers { get; set; }

        /// <summary>短信签名</summary>
        public string SignName { get; set; }

        /// <summary>模板编号</summary>
        public string TemplateCode { get; set; }

        /// <summary>模板参数（JSON）</summary>
        public string TemplateParam { get; set; }

        /// <summary>外部流水号</summary>
        public string OutId { get; set; }
    }
}
