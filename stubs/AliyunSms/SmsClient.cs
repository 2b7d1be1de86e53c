// Replacement of the Aliyun SMS SDK's client (aliyun_net_sdk_core), written from its caller
// Common.Define.SendSmsHelper; the real SDK is not served here. Instead of calling Aliyun it appends
// each message as one line to the outbox file named by the appSetting "SmsOutbox" (a path relative to
// the site root, or absolute), so a user or a test can read the code that was sent.
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using aliyun_net_sdk_core.Config.Client;
using aliyun_net_sdk_dysmsapi.Models.Request;
using aliyun_net_sdk_dysmsapi.Models.Response;

namespace aliyun_net_sdk_core
{
    /// <summary>
    /// 短信客户端
    /// </summary>
    public class SmsClient
    {
        private static readonly object outboxLock = new object();

        private readonly ClientProfile profile;

        public SmsClient(ClientProfile profile)
        {
            this.profile = profile;
        }

        /// <summary>
        /// 发送短信：写入发件箱文件一行（时间、手机号、签名、模板编号、模板参数）
        /// </summary>
        public SendSmsResponse SendSms(SendSmsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (string.IsNullOrEmpty(request.PhoneNumbers) || string.IsNullOrEmpty(request.SignName) || string.IsNullOrEmpty(request.TemplateCode))
            {
                return new SendSmsResponse
                {
                    Code = "isv.MISSING_PARAMETERS",
                    Message = "PhoneNumbers, SignName and TemplateCode are required",
                    RequestId = Guid.NewGuid().ToString().ToUpper()
                };
            }

            string line = string.Join("\t", new[]
            {
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Clean(request.PhoneNumbers),
                Clean(request.SignName),
                Clean(request.TemplateCode),
                Clean(request.TemplateParam)
            });
            string path = OutboxPath();
            lock (outboxLock)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.AppendAllText(path, line + Environment.NewLine, new UTF8Encoding(false));
            }

            return new SendSmsResponse
            {
                Code = "OK",
                Message = "OK",
                BizId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "^" + Math.Abs(Guid.NewGuid().GetHashCode()),
                RequestId = Guid.NewGuid().ToString().ToUpper()
            };
        }

        private static string Clean(string value)
        {
            return (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
        }

        private static string OutboxPath()
        {
            string path = ConfigurationManager.AppSettings["SmsOutbox"];
            if (string.IsNullOrEmpty(path))
                path = "App_Data/sms-outbox.txt";
            if (!Path.IsPathRooted(path))
            {
                string root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
                path = Path.Combine(root, path);
            }
            return path;
        }
    }
}
