using System;
using System.IO;
using System.Linq;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>Job A20: SMS verification code, pay password set and change (VerificationCodeController).</summary>
    public class SmsTests
    {
        static readonly string Outbox = Path.Combine(Path.GetDirectoryName(typeof(SmsTests).Assembly.Location), "../../../../../src/App_Data/sms-outbox.txt");

        static JObject Send(int userId, string phone)
        {
            return Site.Api("VerificationCode/SendVerificationCode", new { userId, phone });
        }

        static string LastCode(int userId)
        {
            return (string)Site.Scalar("select code from Sys_VerificationCode where userId=@u order by id desc limit 1", "@u", userId);
        }

        [Fact]
        public void SendVerificationCode_WritesFourDigitCodeToOutboxAndRow()
        {
            int userId = Site.NewUser();
            string phone = "139" + (userId % 100000000).ToString("D8");
            Assert.Equal(200, (int)Send(userId, phone)["statusCode"]);
            string code = LastCode(userId);
            Assert.Matches("^[0-9]{4}$", code);
            string line = File.ReadAllLines(Outbox).Last(l => l.Contains("\t" + phone + "\t"));
            Assert.Contains("{\"code\":\"" + code + "\"}", line);
        }

        [Fact]
        public void VerificationCode_RightCodeSetsPayPasswordAndPhone_WrongCodeRefused()
        {
            int userId = Site.NewUser();
            Send(userId, "13700000001");
            string code = LastCode(userId);
            string wrong = ((int.Parse(code) + 1) % 10000).ToString("D4");

            JObject refused = Site.Api("VerificationCode/VerificationCode", new { userId, code = wrong, payPassword = "111111", phone = "13700000001" });
            Assert.Equal(1014, (int)refused["statusCode"]);
            Assert.Null(Site.Scalar("select payPassword from Sys_Users where id=@u", "@u", userId));

            JObject ok = Site.Api("VerificationCode/VerificationCode", new { userId, code, payPassword = "111111", phone = "13700000001" });
            Assert.Equal(200, (int)ok["statusCode"]);
            var user = Site.Rows("select payPassword, phone, state from Sys_Users where id=@u", "@u", userId).Single();
            Assert.Equal("111111", EncryPassword.Decrypt((string)user["payPassword"]));
            Assert.Equal("13700000001", user["phone"]);
            Assert.Equal(10, Convert.ToInt32(user["state"]));
        }

        [Fact]
        public void UpdatePassWord_ChangesPayPassword_WrongOldOneRefused()
        {
            int userId = Site.NewUser();
            Assert.Equal(1018, (int)Site.Api("VerificationCode/UpdatePassWord", new { userId, newPassword = "333333" })["statusCode"]);   // none set yet
            Site.Exec("update Sys_Users set payPassword=@p where id=@u", "@p", EncryPassword.Encrypt("222222"), "@u", userId);

            JObject refused = Site.Api("VerificationCode/UpdatePassWord", new { userId, payPassword = "999999", newPassword = "333333" });
            Assert.Equal(1018, (int)refused["statusCode"]);

            JObject ok = Site.Api("VerificationCode/UpdatePassWord", new { userId, payPassword = "222222", newPassword = "333333" });
            Assert.Equal(200, (int)ok["statusCode"]);
            Assert.Equal("333333", EncryPassword.Decrypt((string)Site.Scalar("select payPassword from Sys_Users where id=@u", "@u", userId)));
        }

        [Fact]
        public void SendVerificationCode_RefusedOnceTodaysCountPassesMaxCodeCount()
        {
            int userId = Site.NewUser();
            int max = Convert.ToInt32(Site.Scalar("select maxCodeCount from Sys_BaseSet order by id limit 1"));
            for (int i = 0; i < max; i++)
                Site.Exec("insert into Sys_VerificationCode (userId, code, codeTime) values (@u, '0000', @t)", "@u", userId, "@t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            Assert.Equal(200, (int)Send(userId, "13600000001")["statusCode"]);   // count == max: still allowed
            Assert.Equal(1016, (int)Send(userId, "13600000001")["statusCode"]);  // count == max + 1: refused
            Assert.Equal(max + 1L, Convert.ToInt64(Site.Scalar("select count(*) from Sys_VerificationCode where userId=@u", "@u", userId)));
        }
    }
}
