/*
 * On first load this page fetches a WeChat access token and uses it to request a mini-program code
 * image, which is saved under /image/ and returned as a relative path. GetAccessToken feeds
 * CreateWxCode, which builds the JSON body and passes it to PostMoths. PostMoths posts the body,
 * reads the reply through StreamToBytes and writes it to disk. The other members stand apart: a
 * four-digit SMS code built from cryptographic random digits, a timed request sample and a base64
 * image saver. Failures in the token and code steps become an empty string or null.
 */
using Common.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using aliyun_net_sdk_core.Config.Client;
using aliyun_net_sdk_dysmsapi.Models.Request;
using aliyun_net_sdk_core;
using aliyun_net_sdk_dysmsapi.Models.Response;
using Common.Client;
using System.IO;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Model;

namespace syvitia
{
    public partial class testClient : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            // This runs only on the first request, so postbacks do not fetch a new token and
            // image. An empty token means fetching failed, and the image call is skipped.
            if (!IsPostBack)
            {
                string accessToken = GetAccessToken();
                if (!string.IsNullOrEmpty(accessToken))
                {
                    CreateWxCode(accessToken);
                }
            }

        }

        private void Bind()
        {
            // The calls run inside a lambda passed to StopwatchHelper.Stopwatch, and its string
            // result is stored in temp.
            string temp = Common.Define.StopwatchHelper.Stopwatch(() =>
                      {

                          int customerCode = 1001;
                          var result = RequestHelper.GetSignToken(customerCode);

                          RequestHelper.GetQueryString(new Dictionary<string, string>() { { "id", "1" }, { "name", "wahaha" } });
                          var result2 = RequestHelper.GetFilter<Model.ResultObj<User>>("http://localhost:3713/api/test/GetById?id=1&name=姓名&age=21", customerCode, true, false);
                      });

        }
        /// <summary>
        /// 随机生成验证码
        /// </summary>
        protected void GenerateRandom()
        {
            string vCode = "";
            //生成第一个随机数数
            int rd1 = RandomDigit();
            //生成第二个随机数数
            int rd2 = RandomDigit();
            //生成第三个随机数数
            int rd3 = RandomDigit();
            //生成第四个随机数数
            int rd4 = RandomDigit();

            // Joining the digits as strings keeps leading zeros: draws 0, 4, 0, 9 give "0409", so
            // the code is always four characters long.
            int[] b = new int[] { rd1, rd2, rd3, rd4 };
            for (int i = 0; i < b.Length; i++)
            {
                vCode += b[i].ToString();
            }
            //返回验证码
            lblVerificationCode.Text = vCode;
            SendSmsHelper.sendSms("示例商城", "SMS_TEMPLATE_CODE", "13800000000", vCode);
        }

        /// <summary>
        /// 生成一个0到9的安全随机数
        /// </summary>
        private static int RandomDigit()
        {
            byte[] buffer = new byte[1];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                do
                {
                    // Bytes 250 to 255 are drawn again, leaving 250 values that give each digit
                    // exactly 25 chances; keeping them would favour 0 to 5. A byte of 137 yields
                    // 7.
                    rng.GetBytes(buffer);
                } while (buffer[0] >= 250);
            }
            return buffer[0] % 10;
        }


        public static string CreateWxCode(string accessToken)
        {
            string img = string.Empty;
            // On any failure the error is logged and null is returned in place of an image path.
            try
            {
                string ReJson = string.Empty;
                string url = System.Configuration.ConfigurationManager.AppSettings["WeChatApiBase"] + "/wxa/getwxacodeunlimit?access_token=" + accessToken;
                // With these values the hand-built body becomes
                // {"scene":"id=1&aa=2","width":"124","page":"pages/index/index","line_color":{"r":"0","g":"0","b":"0"}},
                // with every number written as a quoted string.
                ReJson = "{";
                ReJson += string.Format("\"scene\":\"{0}\",", "id=1&aa=2");
                ReJson += string.Format("\"width\":\"{0}\",", 124);
                ReJson += string.Format("\"page\":\"{0}\",", "pages/index/index");

                ReJson += "\"line_color\":{";
                ReJson += string.Format("\"r\":\"{0}\",", "0");
                ReJson += string.Format("\"g\":\"{0}\",", "0");
                ReJson += string.Format("\"b\":\"{0}\"", "0");
                ReJson += "}";
                ReJson += "}";
                img = PostMoths(url, ReJson);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(testClient), ex);
                img = null;
            }

            return img;

        }



        public static string PostMoths(string url, string param)
        {
            //创建请求   
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            // ContentLength comes from the UTF-8 byte count rather than the string length, because
            // non-ASCII characters take several bytes and a shorter length would cut off the body.
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(param);
            request.ContentLength = payload.Length;
            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream st = response.GetResponseStream();
            byte[] by = StreamToBytes(st);
            response.Close();//释放连接，否则连接池用尽后再请求微信会一直等待

            // A 24-hour clock down to the tick, so later calls do not overwrite an earlier file.
            string fileName = System.DateTime.Now.ToString("yyyyMMddHHmmssfffffff") + ".jpg";
            string imgUrl = "/image/";
            string testPath = System.AppDomain.CurrentDomain.BaseDirectory+imgUrl;
            // CreateDirectory does nothing when the folder already exists, so no existence check
            // is needed.
            Directory.CreateDirectory(testPath);
            File.WriteAllBytes(System.Web.HttpContext.Current.Server.MapPath(imgUrl + fileName), by);

            return imgUrl + fileName;

        }

        public static byte[] StreamToBytes(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            // Reads one byte at a time until ReadByte returns -1 at the end of the stream; an
            // empty stream gives an empty array.
            int temp = stream.ReadByte();
            while (temp != -1)
            {
                bytes.Add((byte)temp);
                temp = stream.ReadByte();
            }
            return bytes.ToArray();
        } 
        public static string GetAccessToken()
        {
            string result = string.Empty;
            try
            {
                string Url = System.Configuration.ConfigurationManager.AppSettings["WeChatApiBase"] + "/cgi-bin/token?grant_type=client_credential&appid=YOUR_APP_ID&secret=YOUR_APP_SECRET";
                result = RequestHelper.RequestGet(Url);
                AccessToken accessToken = JsonConvert.DeserializeObject<AccessToken>(result);
                // If the reply has no access_token field, this yields null. If deserialization
                // returns null, this line throws and the catch turns it into an empty string.
                // Page_Load treats both null and empty as no token.
                result = accessToken.access_token;
            }
            catch (Exception)
            {
                result = "";
            }
            return result;

        }

        public class User
        {
            public int Id { get; set; }

            public string Name { get; set; }

            public int Age { get; set; }
        }
        /// <summary>
        /// 微信令牌
        /// </summary>
        public class AccessToken
        {
            public string access_token { get; set; }
            public string expires_in { get; set; }
        }

        /// <summary>
        /// 图片保存
        /// </summary>
        /// <param name="source">图片数组</param>
        /// <param name="path">图片路径</param>
        /// <param name="userID">编号</param>
        /// <returns>图片相对路径</returns>
        public static string SaveBase64Image(string source, string path, int userID)
        {
            try
            {
                DateTime nowTime = DateTime.Now;
                // Files are grouped by day and then by user: path, then the date as yyyy-MM-dd,
                // then userID, each followed by a slash.
                string newPath = path + nowTime.ToString("yyyy-MM-dd") + "/" + userID.ToString() + "/";
                string fileName = nowTime.ToString("yyyyMMddhhmmssffff") + ".jpg";
                // Drops a data-URI prefix such as "data:image/png;base64," by cutting after the
                // first comma. With no comma, IndexOf gives -1, the cut starts at 0, and the whole
                // string is kept.
                source = source.Substring(source.IndexOf(',') + 1);
                source = source.Trim('\0');
                byte[] arr = Convert.FromBase64String(source);
                using (MemoryStream ms = new MemoryStream(arr))
                {
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms);
                    if (!Directory.Exists(HttpContext.Current.Server.MapPath(newPath)))
                    {
                        Directory.CreateDirectory(HttpContext.Current.Server.MapPath(newPath));
                    }

                    // The decoded image is copied to a new bitmap of the same size and saved with
                    // JPEG encoding, so any format Bitmap can read ends up as a .jpg file.
                    Bitmap newBmp = new Bitmap(bmp, bmp.Width, bmp.Height);
                    Graphics g = Graphics.FromImage(newBmp);
                    g.DrawImage(bmp, 0, 0);
                    g.Dispose();
                    newBmp.Save(HttpContext.Current.Server.MapPath(newPath + fileName), ImageFormat.Jpeg);
                    newBmp.Dispose();
                    bmp.Dispose();
                    ms.Close();
                    return newPath + fileName;
                }
            }
            catch (Exception)
            {
                // Bad base64, unreadable image data and write failures all return null instead of
                // a path.
                return null;
            }
        }
    }
}
