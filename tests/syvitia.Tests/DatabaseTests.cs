/*
 * Runs server-side SQL paths end to end. Each test seeds rows straight into the database with
 * Site.Exec, drives an admin list handler, a maintenance handler, a page postback or an API over
 * HTTP, then reads the tables back with Site.Scalar or Site.Rows to check what the query did. Rows
 * are kept apart by a fresh user id or a random name suffix, and nothing is deleted afterwards.
 * Times are written as local-time strings from Now, so the server's date arithmetic is checked
 * against this machine's clock.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// Issue 3: the program's own T-SQL forms run on the SQL Server stand-in (stubs/SqlServerStandIn), each through
    /// the code that sends it.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Formats local time shifted by addMinutes, which is negative for the past, in the text
        /// form the tables store. For example, Now(-1440) is this moment one day earlier.
        /// </summary>
        static string Now(double addMinutes = 0)
        {
            return DateTime.Now.AddMinutes(addMinutes).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Posts a list handler's form as its list page does (the handler logs the page named by the referrer).</summary>
        static JObject HandlerList(AdminSession admin, string handler, string listPage, NameValueCollection form)
        {
            // Needs a logged-in admin's cookies, because the handlers sit under the admin area.
            var request = (HttpWebRequest)WebRequest.Create(Site.BaseUrl + "/admin/page/ashx/" + handler);
            request.CookieContainer = admin.Cookies;
            request.Method = "POST";
            request.Referer = Site.BaseUrl + "/admin/page/" + listPage;
            request.ContentType = "application/x-www-form-urlencoded";
            // Builds the url-encoded body by hand. Only the values are encoded, so keys must stay
            // plain ASCII names. An empty value still sends "key=".
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(form[k]))));
            using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        [Fact]
        public void TopRowNumberStarPaging_UserLedgerPage2()
        {
            // A fresh user id means the total below counts only this test's three rows.
            int userId = SmsTests.NewUserId();
            // Inserts amounts 1, 2 and 3, dated 1, 2 and 3 minutes ago, so amount 3 is the oldest.
            for (int i = 1; i <= 3; i++)
                Site.Exec("insert into Pay_InOutDetail (userId, amount, tranType, payPath, tranDateTime, description) values (@u, @a, 10, 10, @t, 'db-test')",
                    "@u", userId, "@a", i, "@t", Now(-i));
            // The filters are sent empty on purpose; with only userId set, the handler must still
            // page correctly.
            var form = new NameValueCollection { { "act", "getList" }, { "pageNumber", "2" }, { "pageSize", "2" }, { "userId", userId.ToString() },
                { "tranType", "" }, { "payPath", "" }, { "start", "" }, { "end", "" } };

            JObject page = HandlerList(AdminSession.Login(), "users/userInOutDetail.ashx", "users/userInOutDetail_list.aspx", form);

            // Size 2 over 3 rows: page 1 holds amounts 1 and 2, page 2 holds only amount 3, while
            // total still reports all 3.
            Assert.Equal(3, (int)page["total"]);
            var row = ((JArray)page["rows"]).Single();                 // newest first: page 2 holds only the oldest
            Assert.Equal(3m, (decimal)row["amount"]);
            Assert.Equal(userId, (int)row["userId"]);
        }

        [Fact]
        public void LikeConcatParameter_AdminNameSearchWithPaging()
        {
            // "db" plus 10 hex characters gives a 12-character token that no other test's admin
            // name contains.
            string token = "db" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Three names contain the token at the start, end and middle. The fourth is the
            // token's first 9 characters, which must not match a contains-search for the whole
            // token.
            foreach (string name in new[] { "a" + token, token + "b", "x" + token + "y", token.Substring(0, 9) })
                Site.Exec("insert into Sys_Admin (adminName, password, roleId) values (@n, '', 1)", "@n", name);
            var form = new NameValueCollection { { "act", "getList" }, { "pageNumber", "2" }, { "pageSize", "2" }, { "sortName", "" }, { "sortOrder", "" },
                { "adminName", token }, { "roleId", "" } };

            JObject page = HandlerList(AdminSession.Login(), "admin/admin.ashx", "admin/admin_list.aspx", form);

            // Three matches at page size 2 leave one row for page 2.
            Assert.Equal(3, (int)page["total"]);
            // With sortName empty, the test expects the third-inserted match on page 2, so the
            // default order follows insertion.
            Assert.Equal("x" + token + "y", (string)((JArray)page["rows"]).Single()["adminName"]);
        }

        [Fact]
        public void DateDiffDay_YesterdaysCodesNeitherCountNorVerify()
        {
            int userId = SmsTests.NewUserId();
            // Reads the daily send limit from the first settings row, so the test fits whatever
            // limit is configured.
            int max = Convert.ToInt32(Site.Scalar("select maxCodeCount from Sys_BaseSet order by id limit 1"));
            // Seeds max + 1 codes dated exactly 24 hours ago, one more than the limit. If the day
            // check counted them, the send below would be refused.
            for (int i = 0; i <= max; i++)
                Site.Exec("insert into Sys_VerificationCode (userId, code, codeTime) values (@u, '0000', @t)", "@u", userId, "@t", Now(-24 * 60));

            // The send must succeed, which proves that yesterday's codes are outside today's
            // count.
            Assert.Equal(200, (int)Site.Api("VerificationCode/SendVerificationCode", new { userId, phone = "13500000001" })["statusCode"]);
            // Takes the code just sent, the newest row for this user.
            string code = (string)Site.Scalar("select code from Sys_VerificationCode where userId=@u order by id desc limit 1", "@u", userId);
            // Backdates every code of the user, the fresh one included, by a day, so the correct
            // code is now yesterday's.
            Site.Exec("update Sys_VerificationCode set codeTime=@t where userId=@u", "@t", Now(-24 * 60), "@u", userId);

            JObject expired = Site.Api("VerificationCode/VerificationCode", new { userId, code, payPassword = "123456", phone = "13500000001" });
            // The correct code, now dated yesterday, must be rejected with 1014.
            Assert.Equal(1014, (int)expired["statusCode"]);
        }

        [Fact]
        public void ConvertDateDiffMinuteDateAdd_AutoConfirmAndAutoCancel()
        {
            int userId = SmsTests.NewUserId();
            // Inserts an order and returns its new id. deliver may be null for an order that has
            // not shipped.
            Func<int, string, string, long> order = (orderState, ins, deliver) => Site.Exec(
                "insert into Order_Order (goodsId, usersId, goodsNum, totalPrice, orderState, deliveryAddressId, insDateTime, deliverDateTime) values (0, @u, 1, 1, @s, 0, @i, @d)",
                "@u", userId, "@s", orderState, "@i", ins, "@d", deliver);
            // The auto-confirm line is 7 days (10080 minutes). One order shipped 2 minutes past
            // it, the other 2 minutes short of it, so the day/minute arithmetic is tested at the
            // edge.
            long shippedLongAgo = order(30, Now(-9 * 1440), Now(-(7 * 1440 + 2)));
            long shippedRecently = order(30, Now(-7 * 1440), Now(-(7 * 1440 - 2)));
            // The auto-cancel line is 30 minutes after insert. One order is 31 minutes old, the
            // other 29.
            long unpaidLongAgo = order(10, Now(-31), null);
            long unpaidRecently = order(10, Now(-29), null);

            // Confirmation runs before cancellation, and each touches only its own orders, as the
            // four separate assertions check.
            Site.Get("/admin/page/ashx/auto/confirmReceipt.ashx?act=autoConfirmReceipt");
            Site.Get("/admin/page/ashx/auto/confirmReceipt.ashx?act=autoCancelOrder");

            Func<long, int> state = id => Convert.ToInt32(Site.Scalar("select orderState from Order_Order where id=@id", "@id", id));
            // Only the orders across each line change: 30 becomes 50 and 10 becomes 40. The recent
            // ones keep their states.
            Assert.Equal(50, state(shippedLongAgo));
            Assert.Equal(30, state(shippedRecently));
            Assert.Equal(40, state(unpaidLongAgo));
            Assert.Equal(10, state(unpaidRecently));
            string signed = (string)Site.Scalar("select signDateTime from Order_Order where id=@id", "@id", shippedLongAgo);
            // signDateTime must come back in the same yyyy-MM-dd HH:mm:ss text form the tests
            // write, not in another date format.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", signed);
            // The window of 2 minutes before to 1 minute after allows for the time between the
            // handler call and this read.
            Assert.InRange(DateTime.Parse(signed), DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
        }

        static NameValueCollection RoleForm(string roleName, string hf)
        {
            // The posted field names are the page's control names. btnSubmit carries a value so
            // the postback is taken as the save button.
            return new NameValueCollection { { "txtRoleName", roleName }, { "txaDescription", "db-test" }, { "hf", hf }, { "btnSubmit", "保存" } };
        }

        [Fact]
        public void TransactionScope_RoleEditCommitsBothContexts_FailureAfterFirstWriteRollsBack()
        {
            var admin = AdminSession.Login();
            string name = "db-role-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Holds one top menu with one nested menu, so a save writes two permission rows, one
            // per level, as asserted below.
            string hf = "[{\"menuSn\":\"menu-sys\",\"menuList\":[{\"menuSn\":\"menu-admin\",\"buttonIds\":\"1,2\"}]}]";
            admin.PostBack("/admin/page/role/role_edit.aspx", RoleForm(name, hf));

            // inserted role (its new id read back into the entity) and its permission rows, committed together
            long roleId = Convert.ToInt64(Site.Scalar("select id from Sys_Role where roleName=@n", "@n", name));
            var perms = Site.Rows("select menuSn, buttonIds from Sys_Permission where roleId=@r order by id", "@r", roleId);
            // The order by id shows that the parent row is written before its child.
            Assert.Equal(new[] { "menu-sys", "menu-admin" }, perms.Select(p => (string)p["menuSn"]));

            // edit: the role is updated and its permissions deleted, then reading the (empty) menu list fails: both undone
            admin.PostBack("/admin/page/role/role_edit.aspx?editId=" + roleId, RoleForm(name + "-x", ""));
            // The failed edit must leave the old name, so the role update was undone together with
            // the permission delete.
            Assert.Equal(name, Site.Scalar("select roleName from Sys_Role where id=@r", "@r", roleId));
            // Both permission rows are back, so the delete that ran before the failure was rolled
            // back too.
            Assert.Equal(2L, Convert.ToInt64(Site.Scalar("select count(*) from Sys_Permission where roleId=@r", "@r", roleId)));

            // new role failing after its insert: no row left
            admin.PostBack("/admin/page/role/role_edit.aspx", RoleForm(name + "-y", ""));
            // A new role whose save fails after the insert leaves no role row behind.
            Assert.Null(Site.Scalar("select id from Sys_Role where roleName=@n", "@n", name + "-y"));
        }
    }
}
