/*
 * Sends one SMS verification code through the Alibaba Cloud SMS client. Credentials are read from
 * appSettings on every call, and a non-OK reply is turned into an exception.
 */
using System;
using System.Configuration;
using aliyun_net_sdk_core;
using aliyun_net_sdk_core.Config.Client;
using aliyun_net_sdk_dysmsapi.Models.Request;
using aliyun_net_sdk_dysmsapi.Models.Response;

namespace Common.Define
{
    /// <summary>
    /// 阿里云短信发送
    /// </summary>
    public class SendSmsHelper
    {
        #region 配置
        /// <summary>
        /// 区域
        /// </summary>
        private const string regionId = "cn-hangzhou";

        /// <summary>
        /// AccessKeyId（Web.config appSettings: SmsAccessKeyId）
        /// </summary>
        private static string AccessKeyId
        {
            // A missing setting gives "", not null, and the empty value is passed on to the client
            // profile.
            get { return ConfigurationManager.AppSettings["SmsAccessKeyId"] ?? ""; }
        }

        /// <summary>
        /// AccessKeySecret（Web.config appSettings: SmsAccessKeySecret）
        /// </summary>
        private static string AccessKeySecret
        {
            get { return ConfigurationManager.AppSettings["SmsAccessKeySecret"] ?? ""; }
        }
        #endregion

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="signName">短信签名</param>
        /// <param name="templateCode">模板编号</param>
        /// <param name="phone">手机号</param>
        /// <param name="code">验证码</param>
        /// <returns>发送结果，失败时抛出异常</returns>
        public static SendSmsResponse sendSms(string signName, string templateCode, string phone, string code)
        {
            // A new profile and client are built for every message.
            ClientProfile profile = new ClientProfile(regionId, AccessKeyId, AccessKeySecret);
            SmsClient client = new SmsClient(profile);

            SendSmsRequest request = new SendSmsRequest();
            request.PhoneNumbers = phone;
            request.SignName = signName;
            request.TemplateCode = templateCode;
            //验证码填进模板的 code 参数
            request.TemplateParam = "{\"code\":\"" + code + "\"}";

            SendSmsResponse response = client.SendSms(request);
            // Any code other than "OK" throws, with that code and the message in the text, so
            // callers must catch it to handle a failed send.
            if (response.Code != "OK")
            {
                throw new Exception("短信发送失败：" + response.Code + " " + response.Message);
            }
            return response;
        }
    }
}
