/*
 * Exercises WeChat sign-in, WeChat Pay and the mini-program code image through the running site
 * and the WeChat service at Site.WeChatUrl, which records the trades it was asked for and can mark
 * one paid. A payment test creates goods and orders, asks pay.ashx for JS parameters and checks
 * their paySign with the merchant key read from src/Web.config. Trade then finds the recorded
 * trade by prepay_id, and MarkPaid or Notify drives ResultNotifyPage.aspx. The database is read
 * afterwards to see which orders, balances and detail rows changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// WeChat sign-in, WeChat Pay and the mini-program code image, through the running program
    /// and the WeChat stand-in it is pointed at.
    /// </summary>
    public class WeChatTests
    {
        /// <summary>
        /// FindSrc runs once, when the class is first used, and throws if no src/Web.config lies
        /// above the test directory.
        /// </summary>
        static readonly string SrcDir = FindSrc();
        /// <summary>
        /// First throws if Web.config has no WxPayKey entry, so every test needing the key fails at
        /// start.
        /// </summary>
        static readonly string PayKey = XDocument.Load(Path.Combine(SrcDir, "Web.config")).Descendants("add")
            .First(e => (string)e.Attribute("key") == "WxPayKey").Attribute("value").Value;

        [Fact]
        public void GetOpenId_StoresNewUser_EmptyCodeRefused()
        {
            // A code never used before yields a user that does not yet exist.
            string code = "t-" + Guid.NewGuid();
            JObject answer = Site.Api("GetOpenId/GetOpenId", new { code });
            Assert.Equal(200, (int)answer["statusCode"]);
            JObject body = JObject.Parse((string)answer["body"]);
            string openId = (string)body["openid"];
            Assert.False(string.IsNullOrEmpty(openId));
            Assert.Null(body["session_key"]);                   // WeChat's session key stays on the server
            var rows = Site.Rows("select state, userGrade, balance from Sys_Users where openId=@o", "@o", openId);
            Assert.Single(rows);
            Assert.Equal(20, Convert.ToInt32(rows[0]["state"]));
            // userGrade is stored as text, so it compares against the string "10".
            Assert.Equal("10", rows[0]["userGrade"]);
            Assert.Equal(0m, Convert.ToDecimal(rows[0]["balance"]));
            // the same code again is the same user
            Site.Api("GetOpenId/GetOpenId", new { code });
            // Exactly one row proves the repeat call did not insert a second user.
            Assert.Equal(1L, Convert.ToInt64(Site.Scalar("select count(*) from Sys_Users where openId=@o", "@o", openId)));

            // An empty code still returns 200 at the outer level; the failure shows only in the
            // inner body as errcode with no openid.
            JObject empty = JObject.Parse((string)Site.Api("GetOpenId/GetOpenId", new { code = "" })["body"]);
            Assert.NotNull(empty["errcode"]);
            Assert.Null(empty["openid"]);
        }

        [Fact]
        public void WxPay_And_WxPayAndBalance_ReturnSignedJsParameters()
        {
            string openId;
            int userId = Site.NewUser(out openId);
            // 12.34 × 2 + 5.50 × 1 = 30.18, asked for as 3018 cents.
            string ids = NewOrders(userId, 12.34m, 2, 5.50m, 1);
            JObject js = Pay("WxPay", openId, ids);
            Assert.Equal(3018, (int)Trade(js)["total_fee"]);
            Assert.Equal("pay|" + ids, (string)Trade(js)["attach"]);

            Site.Exec("update Sys_Users set balance=10.00 where id=@id", "@id", userId);
            // 12.34 × 1 + 5.50 × 2 = 23.34; less the 10.00 balance leaves 13.34, so 1334 cents.
            ids = NewOrders(userId, 12.34m, 1, 5.50m, 2);
            js = Pay("WxPayAndBalance", openId, ids);
            Assert.Equal(1334, (int)Trade(js)["total_fee"]);
            // The attach for this act carries the order ids and the balance part as "10.00".
            Assert.Equal("WxPayAndBalance|" + ids + "|10.00", (string)Trade(js)["attach"]);
        }

        [Fact]
        public void PaidNotification_MarksOrdersPaid_BalancePartBooked()
        {
            string openId;
            int userId = Site.NewUser(out openId);
            Site.Exec("update Sys_Users set balance=10.00 where id=@id", "@id", userId);
            string ids = NewOrders(userId, 12.34m, 1, 5.50m, 2);
            JObject js = Pay("WxPayAndBalance", openId, ids);

            string transactionId;
            string reply = MarkPaid(js, out transactionId);
            Assert.Contains("<return_code><![CDATA[SUCCESS]]>", reply);
            foreach (var row in Site.Rows("select orderState, payPath, payDateTime from Order_Order where find_in_set(id, @ids)", "@ids", ids))
            {
                Assert.Equal(20, Convert.ToInt32(row["orderState"]));
                // Paying partly from balance gives payPath 50; a WxPay-only payment gives 10, as
                // the bad-signature test checks.
                Assert.Equal(50, Convert.ToInt32(row["payPath"]));
                Assert.NotNull(row["payDateTime"]);
            }
            Assert.Equal(0m, Convert.ToDecimal(Site.Scalar("select balance from Sys_Users where id=@id", "@id", userId)));
            // The balance part is booked as a single negative amount, so the sum is -10.
            Assert.Equal(-10m, Convert.ToDecimal(Site.Scalar("select sum(amount) from Pay_InOutDetail where userId=@id", "@id", userId)));
        }

        [Fact]
        public void NotificationForUnpaidTrade_Refused()
        {
            string openId;
            int userId = Site.NewUser(out openId);
            string ids = NewOrders(userId, 3.00m, 1);
            JObject trade = Trade(Pay("WxPay", openId, ids));

            // The transaction id is built from clock ticks and was never paid; the fee of 300
            // matches the 3.00 order.
            string reply = Notify(Notification(openId, (string)trade["out_trade_no"], "4200000000" + DateTime.Now.Ticks, "pay|" + ids, 300), true);
            Assert.Contains("<return_code><![CDATA[FAIL]]>", reply);
            Assert.DoesNotContain("签名", reply); // refused for being unpaid, not for its signature
            // The order keeps state 10, as it was before the notification.
            Assert.Equal(10, Convert.ToInt32(Site.Scalar("select orderState from Order_Order where id=@id", "@id", int.Parse(ids))));
        }

        [Fact]
        public void NotificationWithBadSignature_Refused()
        {
            string openId;
            int userId = Site.NewUser(out openId);
            string paidIds = NewOrders(userId, 2.00m, 1);
            JObject js = Pay("WxPay", openId, paidIds);
            string transactionId;
            MarkPaid(js, out transactionId);
            Assert.Equal(10, Convert.ToInt32(Site.Scalar("select payPath from Order_Order where id=@id", "@id", int.Parse(paidIds))));

            // a real paid trade, but naming other orders and signed with another key
            string otherIds = NewOrders(userId, 4.00m, 1);
            // Fee 200 and the trade number match the paid 2.00 trade, but attach names the other
            // orders and Notify signs with the wrong key.
            string reply = Notify(Notification(openId, (string)Trade(js)["out_trade_no"], transactionId, "pay|" + otherIds, 200), false);
            Assert.Contains("<return_code><![CDATA[FAIL]]>", reply);
            Assert.Equal(10, Convert.ToInt32(Site.Scalar("select orderState from Order_Order where id=@id", "@id", int.Parse(otherIds))));
        }

        [Fact]
        public void TestClient_SavesMiniProgramCodeImage()
        {
            // Starting a second early lets an image written during the GET count even if the clock
            // ticks over between reading the time and the write.
            DateTime start = DateTime.Now.AddSeconds(-1);
            Site.Get("/testClient.aspx");
            var image = new DirectoryInfo(Path.Combine(SrcDir, "image")).GetFiles("*.jpg")
                .Where(f => f.LastWriteTime >= start).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
            Assert.NotNull(image);
            byte[] bytes = File.ReadAllBytes(image.FullName);
            // The first four bytes must be the PNG signature, even though the file was found by
            // the .jpg pattern.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4).ToArray());
        }

        #region helpers
        /// <summary>Orders through Order/CreateOrder on new goods: pairs of (sellPrice, goodsNum); returns "id,id".</summary>
        static string NewOrders(int userId, params object[] priceNum)
        {
            // Each (sellPrice, goodsNum) pair adds a new shelved goods row and one order line;
            // goodsNum is cast with (int), so it must be passed as an int.
            var lines = new JArray();
            for (int i = 0; i < priceNum.Length; i += 2)
            {
                long goodsId = Site.Exec("insert into Goods_Goods(title, goodsType, sellPrice, isShelves, sort) values(@t, 10, @p, 1, 0)",
                    "@t", "wechat-test-" + Guid.NewGuid(), "@p", priceNum[i]);
                lines.Add(new JObject { ["goodsId"] = goodsId, ["goodsNum"] = (int)priceNum[i + 1] });
            }
            JObject answer = Site.Api("Order/CreateOrder", new JObject { ["userId"] = userId, ["goodsOrderList"] = lines });
            Assert.Equal(200, (int)answer["statusCode"]);
            // The body is the order ids as CreateOrder returns them, used unchanged as orderIds
            // and in attach.
            return (string)answer["body"];
        }

        /// <summary>pay.ashx as the mini-program calls it; checks the JS parameters' paySign.</summary>
        static JObject Pay(string act, string openId, string ids)
        {
            // pay.ashx takes act, openId and orderIds on the query string and answers with the JS
            // parameters as JSON.
            JObject js = JObject.Parse(Site.Get("/admin/page/ashx/pay/pay.ashx?act=" + act + "&openId=" + openId + "&orderIds=" + ids));
            Assert.StartsWith("prepay_id=wx", (string)js["package"]);
            Assert.Equal("MD5", (string)js["signType"]);
            // Every property but paySign, sorted by ordinal name, joined as name=value with &;
            // "&key=" and the merchant key are appended before the MD5.
            string text = string.Join("&", js.Properties().Where(p => p.Name != "paySign").OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + (string)p.Value));
            Assert.Equal(Md5(text + "&key=" + PayKey), (string)js["paySign"]);
            return js;
        }

        /// <summary>The trade WeChat Pay was asked for (as the stand-in remembers it), by the JS parameters' prepay_id.</summary>
        static JObject Trade(JObject js)
        {
            // Cuts the "prepay_id=" prefix from package to leave the bare id.
            string prepayId = ((string)js["package"]).Substring("prepay_id=".Length);
            // Single throws unless exactly one recorded trade has this prepay_id.
            return JArray.Parse(Site.Get(Site.WeChatUrl + "/stand-in/orders")).Cast<JObject>().Single(o => (string)o["prepay_id"] == prepayId);
        }

        /// <summary>The test's own payment: the stand-in marks the trade paid and notifies the site; returns the site's reply.</summary>
        static string MarkPaid(JObject js, out string transactionId)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                // An empty POST asks the service to pay the trade; the service notifies the site
                // and passes the site's reply back.
                string reply = web.UploadString(Site.WeChatUrl + "/stand-in/pay?prepay_id=" + ((string)js["package"]).Substring("prepay_id=".Length), "");
                // The new trade's transaction id comes back in a response header, not in the body.
                transactionId = web.ResponseHeaders["X-Transaction-Id"];
                return reply;
            }
        }

        static XElement Notification(string openId, string tradeNo, string transactionId, string attach, int fee)
        {
            // No sign element yet: Notify adds it after signing these fields.
            return new XElement("xml", new XElement("return_code", "SUCCESS"), new XElement("result_code", "SUCCESS"),
                new XElement("appid", "wx0000000000000000"), new XElement("mch_id", "1000000001"), new XElement("nonce_str", Guid.NewGuid().ToString("N")),
                new XElement("openid", openId), new XElement("trade_type", "JSAPI"), new XElement("total_fee", fee), new XElement("cash_fee", fee),
                new XElement("transaction_id", transactionId), new XElement("out_trade_no", tradeNo), new XElement("attach", attach),
                new XElement("time_end", DateTime.Now.ToString("yyyyMMddHHmmss")));
        }

        /// <summary>Posts a notification to the site as WeChat Pay does, signed with the merchant key (or another key).</summary>
        static string Notify(XElement xml, bool rightKey)
        {
            // The sign covers every element present, sorted by ordinal name; Notify adds sign to
            // the element it is given, so each element can be sent once.
            string text = string.Join("&", xml.Elements().OrderBy(e => e.Name.LocalName, StringComparer.Ordinal).Select(e => e.Name.LocalName + "=" + e.Value));
            // The wrong key is 32 '1' characters, the same length as a real key.
            xml.Add(new XElement("sign", Md5(text + "&key=" + (rightKey ? PayKey : new string('1', 32)))));
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "text/xml";
                // Unformatted XML keeps whitespace out of the element values the site reads.
                return web.UploadString(Site.BaseUrl + "/wxPay/ResultNotifyPage.aspx", xml.ToString(SaveOptions.DisableFormatting));
            }
        }

        static string Md5(string text)
        {
            // "X2" gives uppercase hex, the form both paySign and sign are compared in.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        static string FindSrc()
        {
            // Walks up from the test base directory one parent at a time until a folder holds
            // src/Web.config.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "src", "Web.config"))) return Path.Combine(dir.FullName, "src");
            throw new InvalidOperationException("src/Web.config not found above the test directory");
        }
        #endregion
    }
}
