/*
 * Drives VerificationCodeController on the running site over HTTP and checks what each call leaves
 * in the database and in the SMS outbox file the site appends to. Each test starts from its own
 * new user from Site.NewUser, so earlier rows and phones don't interfere, and reads codes back
 * from Sys_VerificationCode by the highest id. The checking test sleeps just over a second between
 * sends, because a code sent in the same second as the one before it would not be told apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>SMS verification code, pay password set and change (VerificationCodeController).</summary>
    public class SmsTests
    {
        /// <summary>
        /// The outbox path climbs five directory levels up from the folder of the test assembly to
        /// reach src/App_Data.
        /// </summary>
        static readonly string Outbox = Path.Combine(Path.GetDirectoryName(typeof(SmsTests).Assembly.Location), "../../../../../src/App_Data/sms-outbox.txt");

        /// <summary>
        /// Posts the user id and phone to SendVerificationCode and returns the whole answer, whose
        /// statusCode the tests read.
        /// </summary>
        static JObject Send(int userId, string phone)
        {
            return Site.Api("VerificationCode/SendVerificationCode", new { userId, phone });
        }

        /// <summary>
        /// Highest id wins, so this is the code from the latest send; it is null when the user has
        /// no code row.
        /// </summary>
        static string LastCode(int userId)
        {
            return (string)Site.Scalar("select code from Sys_VerificationCode where userId=@u order by id desc limit 1", "@u", userId);
        }

        [Fact]
        public void SendVerificationCode_WritesFourDigitCodeToOutboxAndRow()
        {
            int userId = Site.NewUser();
            // The user id keeps numbers distinct across users: id 42 gives "13900000042", eleven
            // digits.
            string phone = "139" + (userId % 100000000).ToString("D8");
            Assert.Equal(200, (int)Send(userId, phone)["statusCode"]);
            string code = LastCode(userId);
            Assert.Matches("^[0-9]{4}$", code);
            // Outbox lines carry the phone between tabs; Last picks the newest line for that
            // phone.
            string line = File.ReadAllLines(Outbox).Last(l => l.Contains("\t" + phone + "\t"));
            Assert.Contains("{\"code\":\"" + code + "\"}", line);

            // a user with a phone gets the code on that phone, whatever number the request names
            Site.Exec("update Sys_Users set phone=@p where id=@u", "@p", phone, "@u", userId);
            string other = "137" + (userId % 100000000).ToString("D8");
            Assert.Equal(200, (int)Send(userId, other)["statusCode"]);
            Assert.Contains("{\"code\":\"" + LastCode(userId) + "\"}", File.ReadAllLines(Outbox).Last(l => l.Contains("\t" + phone + "\t")));
            // The number named in the request was never written anywhere in the outbox.
            Assert.DoesNotContain(File.ReadAllLines(Outbox), l => l.Contains("\t" + other + "\t"));
        }

        [Fact]
        public void VerificationCode_RightCodeSetsPayPasswordAndPhone_EachCodeChecksOnce()
        {
            int userId = Site.NewUser();
            // Posts a code, the fixed pay password "111111" and a phone, and returns only the
            // statusCode.
            Func<string, string, int> check = (c, phone) => (int)Site.Api("VerificationCode/VerificationCode", new { userId, code = c, payPassword = "111111", phone })["statusCode"];
            Send(userId, "13700000001");
            string first = LastCode(userId);
            // Adding one modulo 10000 always gives a different four-digit code: "0420" becomes
            // "0421" and "9999" becomes "0000".
            string wrong = ((int.Parse(first) + 1) % 10000).ToString("D4");

            Assert.Equal(1014, check(wrong, "13700000001"));
            Assert.Null(Site.Scalar("select payPassword from Sys_Users where id=@u", "@u", userId));
            Assert.Equal(1014, check(first, "13700000001"));      // a wrong guess used the code up

            Thread.Sleep(1100);   // the newest code is found by its time, in whole seconds
            Send(userId, "13700000001");
            string code = LastCode(userId);
            Assert.Equal(200, check(code, "13700000001"));
            var user = Site.Rows("select payPassword, phone, state from Sys_Users where id=@u", "@u", userId).Single();
            Assert.Equal("111111", EncryPassword.Decrypt((string)user["payPassword"]));
            Assert.Equal("13700000001", user["phone"]);
            Assert.Equal(10, Convert.ToInt32(user["state"]));
            Assert.Equal(1014, check(code, "13700000001"));       // and so did a right one

            // without a phone the stored one stays
            Thread.Sleep(1100);
            Send(userId, "");
            // A null phone is sent here, after a send that named an empty one.
            Assert.Equal(200, check(LastCode(userId), null));
            Assert.Equal("13700000001", Site.Scalar("select phone from Sys_Users where id=@u", "@u", userId));
        }

        [Fact]
        public void UpdatePassWord_ChangesPayPassword_WrongOldOneRefused()
        {
            int userId = Site.NewUser();
            // Neither an old password is given nor one stored, and the call is refused with 1018.
            Assert.Equal(1018, (int)Site.Api("VerificationCode/UpdatePassWord", new { userId, newPassword = "333333" })["statusCode"]);   // none set yet
            // The stored value is encrypted the same way the site's own writes are, so the site
            // can compare it.
            Site.Exec("update Sys_Users set payPassword=@p where id=@u", "@p", EncryPassword.Encrypt("222222"), "@u", userId);

            JObject refused = Site.Api("VerificationCode/UpdatePassWord", new { userId, payPassword = "999999", newPassword = "333333" });
            Assert.Equal(1018, (int)refused["statusCode"]);

            JObject ok = Site.Api("VerificationCode/UpdatePassWord", new { userId, payPassword = "222222", newPassword = "333333" });
            Assert.Equal(200, (int)ok["statusCode"]);
            Assert.Equal("333333", EncryPassword.Decrypt((string)Site.Scalar("select payPassword from Sys_Users where id=@u", "@u", userId)));
        }

        [Fact]
        public void SendVerificationCode_RefusedOnceTodaysCountReachesMaxCodeCount()
        {
            int userId = Site.NewUser();
            // The limit comes from the first Sys_BaseSet row by id.
            int max = Convert.ToInt32(Site.Scalar("select maxCodeCount from Sys_BaseSet order by id limit 1"));
            // Rows are dated now, so all count as today's: with a limit of 5, four rows are
            // inserted, the fifth send passes and the sixth is refused.
            for (int i = 0; i < max - 1; i++)
                Site.Exec("insert into Sys_VerificationCode (userId, code, codeTime) values (@u, '0000', @t)", "@u", userId, "@t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            Assert.Equal(200, (int)Send(userId, "13600000001")["statusCode"]);   // count == max - 1: still allowed
            Assert.Equal(1016, (int)Send(userId, "13600000001")["statusCode"]);  // count == max: refused
            // The refused send added no row, so exactly max rows remain.
            Assert.Equal((long)max, Convert.ToInt64(Site.Scalar("select count(*) from Sys_VerificationCode where userId=@u", "@u", userId)));
        }
    }
}
