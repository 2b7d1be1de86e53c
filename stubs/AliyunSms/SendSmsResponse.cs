// Replacement of the Aliyun SMS SDK's response model (aliyun_net_sdk_dysmsapi.Models.Response), written
// from its caller Common.Define.SendSmsHelper; the real SDK is not served here.
namespace aliyun_net_sdk_dysmsapi.Models.Response
{
    /// <summary>
    /// 发送短信结果
    /// </summary>
    public class SendSmsResponse
    {
        /// <summary>"OK" when the message was accepted</summary>
        public string Code { get; set; }

        public string Message { get; set; }

        public string BizId { get; set; }

        public string RequestId { get; set; }
    }
}
