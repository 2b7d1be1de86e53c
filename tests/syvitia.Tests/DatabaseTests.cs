/*
 * Runs the program's T-SQL forms through the code that sends them: the admin ledger handler's
 * paged query, the day comparisons behind verification codes, and the role editor's transaction.
 * Rows are seeded with Site.Exec using times from Now, and the admin tests log in through
 * AdminSession before posting forms.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// The program's own T-SQL forms run on the SQL Server stand-in (stubs/SqlServerStandIn), each through
    /// the code that sends it.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Formats local time shifted by the given minutes in the yyyy-MM-dd HH:mm:ss form the
        /// inserts use.
        /// </summary>
        static string Now(double addMinutes = 0)
        {
            return DateTime.Now.AddMinutes(addMinutes).ToString("yyyy-MM-dd HH:mm:ss");
        }

        [Fact]
        public void TopRowNumberStarPaging_UserLedgerPage2()
        {
            int userId = Site.NewUser();
            // Amounts 1, 2 and 3 are dated 1, 2 and 3 minutes back, so newest first gives 1, 2, 3.
            for (int i = 1; i <= 3; i++)
                Site.Exec("insert into Pay_InOutDetail (userId, amount, tranType, payPath, tranDateTime, description) values (@u, @a, 10, 10, @t, 'db-test')",
                    "@u", userId, "@a", i, "@t", Now(-i));
            // Page 2 of size 2 starts at the third row; the empty filters are sent as blanks.
            var form = new NameValueCollection { { "act", "getList" }, { "pageNumber", "2" }, { "pageSize", "2" }, { "userId", userId.ToString() },
                { "tranType", "" }, { "payPath", "" }, { "start", "" }, { "end", "" } };

            JObject page = JObject.Parse(AdminSession.Login().Handler("users/userInOutDetail.ashx", form));

            // total counts all three rows, not only those on the page.
            Assert.Equal(3, (int)page["total"]);
            var row = ((JArray)page["rows"]).Single();                 // newest first: page 2 holds only the oldest
            Assert.Equal(3m, (decimal)row["amount"]);
            Assert.Equal(userId, (int)row["userId"]);
        }

        [Fact]
        public void DateDiffDay_YesterdaysCodesNeitherCountNorVerify()
        {
            int userId = Site.NewUser();
            int max = Convert.ToInt32(Site.Scalar("select maxCodeCount from Sys_BaseSet order by id limit 1"));
            // max + 1 codes dated a day back: if the day comparison counted them, the send limit
            // would already be passed.
            for (int i = 0; i <= max; i++)
                Site.Exec("insert into Sys_VerificationCode (userId, code, codeTime) values (@u, '0000', @t)", "@u", userId, "@t", Now(-24 * 60));

            Assert.Equal(200, (int)Site.Api("VerificationCode/SendVerificationCode", new { userId, phone = "13500000001" })["statusCode"]);
            string code = (string)Site.Scalar("select code from Sys_VerificationCode where userId=@u order by id desc limit 1", "@u", userId);
            // Moving the new code a day back too makes it stale before it is checked.
            Site.Exec("update Sys_VerificationCode set codeTime=@t where userId=@u", "@t", Now(-24 * 60), "@u", userId);

            JObject expired = Site.Api("VerificationCode/VerificationCode", new { userId, code, payPassword = "123456", phone = "13500000001" });
            // A code from a previous day is refused with 1014.
            Assert.Equal(1014, (int)expired["statusCode"]);
        }

        static NameValueCollection RoleForm(string roleName, string hf)
        {
            // Posts the role editor's fields, with hf carrying the permission tree as JSON.
            return new NameValueCollection { { "txtRoleName", roleName }, { "txaDescription", "db-test" }, { "hf", hf }, { "btnSubmit", "保存" } };
        }

        [Fact]
        public void TransactionScope_RoleEditCommitsBothContexts_FailureAfterFirstWriteRollsBack()
        {
            var admin = AdminSession.Login();
            string name = "db-role-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // One top menu with one child menu that has two buttons, which becomes two permission
            // rows.
            string hf = "[{\"menuSn\":\"menu-sys\",\"menuList\":[{\"menuSn\":\"menu-admin\",\"buttonIds\":\"1,2\"}]}]";
            admin.PostBack("/admin/page/role/role_edit.aspx", RoleForm(name, hf));

            // inserted role (its new id read back into the entity) and its permission rows, committed together
            long roleId = Convert.ToInt64(Site.Scalar("select id from Sys_Role where roleName=@n", "@n", name));
            var perms = Site.Rows("select menuSn, buttonIds from Sys_Permission where roleId=@r order by id", "@r", roleId);
            // The parent menu's row is written before the child's.
            Assert.Equal(new[] { "menu-sys", "menu-admin" }, perms.Select(p => (string)p["menuSn"]));

            // edit: the role is updated and its permissions deleted, then reading the (empty) menu list fails: both undone
            admin.PostBack("/admin/page/role/role_edit.aspx?editId=" + roleId, RoleForm(name + "-x", ""));
            // The failed edit leaves the old name, so the role update was rolled back.
            Assert.Equal(name, Site.Scalar("select roleName from Sys_Role where id=@r", "@r", roleId));
            // Both permission rows are back, so their deletion was rolled back as well.
            Assert.Equal(2L, Convert.ToInt64(Site.Scalar("select count(*) from Sys_Permission where roleId=@r", "@r", roleId)));

            // new role failing after its insert: no row left
            admin.PostBack("/admin/page/role/role_edit.aspx", RoleForm(name + "-y", ""));
            // A new role whose menu list fails after the insert leaves no role row behind.
            Assert.Null(Site.Scalar("select id from Sys_Role where roleName=@n", "@n", name + "-y"));
        }
    }
}
