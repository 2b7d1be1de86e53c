/*
 * Drives the admin back office end to end against the running site. Each test logs in through
 * AdminSession, then either fills WebForms pages by postback or calls the list pages' .ashx
 * handlers. It checks the outcome both in the returned HTML or JSON and directly in the database
 * through Site. The helpers at the top build forms from name/value pairs, bring the handlers'
 * getList answers into one shape, read input values out of HTML and create fixture admins, uploads
 * and shoppers. Most tests tag their rows with a fresh prefix from U, so they count only their own
 * rows in a shared database.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// Admin back office and order housekeeping (autoConfirm), driven as the browser drives them: WebForms
    /// postbacks and the list pages' handler calls (with the list page as referrer, as the handlers log it).
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// Root of every admin page and handler path; the relative paths in the tests are appended
        /// to it.
        /// </summary>
        private const string P = "/admin/page/";
        /// <summary>
        /// Image bytes that Upload posts as p.png; the upload and goods tests compare downloaded
        /// files against these bytes to show the original was stored unchanged.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAECAIAAAA8r+mnAAAAEUlEQVR4nGM4ISeHFTFQTwIAbv4ggUBHKgEAAAAASUVORK5CYII=");

        /// <summary>
        /// A 12-character tag: "t-" plus the first 10 hex digits of a new GUID. Names built from it
        /// are unique per run and can be found again with like 'tag%'.
        /// </summary>
        private static string U() { return "t-" + Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>
        /// Builds a form from alternating name and value arguments, converting each value with
        /// Convert.ToString. For example, F("a", 1, "b", null) gives a=1 and b="". A trailing name
        /// without a value is dropped by the i + 1 &lt; kv.Length bound. A repeated name keeps the
        /// last value, because the indexer replaces the earlier one.
        /// </summary>
        private static NameValueCollection F(params object[] kv)
        {
            var f = new NameValueCollection();
            for (int i = 0; i + 1 < kv.Length; i += 2) f[(string)kv[i]] = Convert.ToString(kv[i + 1]);
            return f;
        }

        /// <summary>
        /// Goes through AdminSession.Handler, so the list page is sent as referrer; returns the raw
        /// answer text (JSON or a plain word such as "success").
        /// </summary>
        private static string Call(AdminSession s, string handler, params object[] kv) { return s.Handler(handler, F(kv)); }

        /// <summary>act=getList with the first page; answers {total, rows}.</summary>
        private static JObject List(AdminSession s, string handler, params object[] kv)
        {
            // Puts the first-page paging fields (50 rows, no sort) ahead of the caller's filters.
            // A caller field with the same name comes later and so overrides the default in F.
            var all = new object[] { "act", "getList", "pageNumber", 1, "pageSize", 50, "sortName", "", "sortOrder", "" }.Concat(kv).ToArray();
            JToken answer = JToken.Parse(Call(s, handler, all));
            // Some handlers answer a bare JSON array and others an object with total and rows. An
            // array is wrapped, so callers can always read total and rows. For example, [a,b]
            // becomes {total:2, rows:[a,b]}. Any other answer fails the JObject cast.
            return answer is JArray ? new JObject { ["total"] = ((JArray)answer).Count, ["rows"] = answer } : (JObject)answer;
        }

        /// <summary>
        /// Reads statusCode from a handler's JSON answer; an answer that is not a JSON object makes
        /// JObject.Parse throw.
        /// </summary>
        private static int Code(string answer) { return (int)JObject.Parse(answer)["statusCode"]; }

        /// <summary>The value a page shows in its input with this name.</summary>
        private static string Input(string html, string name)
        {
            // Matches the first input whose name attribute equals name. The name goes into the
            // pattern unescaped, so it must not contain regex metacharacters. When no tag or no
            // value matches, the failed group's empty value makes the result "".
            Match tag = Regex.Match(html, "<input[^>]*name=\"" + name + "\"[^>]*>");
            return HttpUtility.HtmlDecode(Regex.Match(tag.Value, "value=\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value);
        }
        private static object Cell(string sql, params object[] p) { return Site.Scalar(sql, p); }

        /// <summary>The hidden state fields of a page the server just answered, for a second postback.</summary>
        private static NameValueCollection Hidden(string html, NameValueCollection fields)
        {
            // Copies the hidden inputs of the page the server just answered, so the next post
            // carries that answer's WebForms state rather than the first GET's. A field the caller
            // already set is kept, because a hidden field is added only when its name is absent.
            foreach (Match m in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                string name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                // The value is HTML-decoded, since the page writes it encoded inside the
                // attribute.
                if (fields[name] == null) fields[name] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            return fields;
        }

        /// <summary>
        /// Creates an admin through the edit page's postback, then looks up its id by name. The
        /// page refuses a name that already exists (see Admins_AddSearchEditDeleteOneAndSeveral),
        /// so callers pass a tagged, fresh name.
        /// </summary>
        private static int NewAdmin(AdminSession s, string name, string password, int roleId)
        {
            s.PostBack(P + "admin/admin_edit.aspx", F("txtAdminName", name, "ddlRoleId", roleId, "txtPassword", password, "btnSubmit", "保存"));
            return Convert.ToInt32(Cell("select id from Sys_Admin where adminName=@n", "@n", name));
        }

        /// <summary>
        /// Posts a hand-built multipart body to upload.ashx: a name field plus the Png bytes as
        /// file p.png. act, dic and maxWidth go in the query string. Returns the stored id when
        /// result is "success", otherwise null. The upload test changes only the name field (to
        /// p.aspx) and expects null.
        /// </summary>
        private static string Upload(string act, string dic, int maxWidth = 0, string name = "p.png")
        {
            // A random boundary makes it unlikely that the delimiter appears inside the image
            // bytes.
            string boundary = "----t" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\n" + name + "\r\n--" + boundary +
                "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"p.png\"\r\nContent-Type: image/png\r\n\r\n");
            // The leading CRLF ends the file part; the boundary followed by two hyphens closes the
            // multipart body.
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length); body.Write(Png, 0, Png.Length); body.Write(tail, 0, tail.Length);
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                // Sent with a plain WebClient, so no admin session cookies go with the upload.
                byte[] answer = web.UploadData(Site.BaseUrl + P + "ashx/common/upload.ashx?act=" + act + "&dic=" + dic + "&maxWidth=" + maxWidth, body.ToArray());
                JObject json = JObject.Parse(Encoding.UTF8.GetString(answer));
                return (string)json["result"] == "success" ? (string)json["id"] : null;
            }
        }

        /// <summary>A mini-program user (nickname = tag) with two addresses and two orders (one per goods line).</summary>
        private class Shopper
        {
            /// <summary>
            /// Id and OpenId identify the user, Goods is the goods row both order lines buy, and
            /// Orders holds the ids CreateOrder returned.
            /// </summary>
            public int Id, Goods; public string OpenId; public int[] Orders;
            public Shopper(string tag)
            {
                // NewUser returns the user id and hands back, through the out parameter, the
                // openId that the later API calls use.
                Id = Site.NewUser(out OpenId);
                // Sets the nickname to the tag, which the admin lists below search by.
                Site.Api("GetOpenId/Authorization", new { openId = OpenId, nickName = tag, phone = "13800000000" });
                Site.Api("Address/AddAddress", new { userId = Id, name = "A", phone = "1", address = "road 1", isDefault = 1 });
                Site.Api("Address/AddAddress", new { userId = Id, name = "B", phone = "2", address = "road 2", isDefault = 0 });
                // min(id) picks one of the two addresses for the order; Orders_ListViewShip
                // expects the order view to show "road 1".
                int address = Convert.ToInt32(Cell("select min(id) from User_DeliveryAddress where userId=@u", "@u", Id));
                // The value Exec returns is kept as the new goods id. goodsType 80 is the value
                // the order view's type list shows selected.
                Goods = (int)Site.Exec("insert into Goods_Goods(title,goodsType,saleType,sellPrice,num,isShelves,sort,postage,isDistribution) values(@t,80,10,9.9,100,10,0,'0',1)", "@t", tag);
                // Two order lines of the same goods. The body comes back as comma-separated order
                // ids, e.g. "41,42", which become Orders, one per line.
                string ids = (string)Site.Api("Order/CreateOrder", new { userId = Id, deliveryAddressId = address, payPath = 10,
                    goodsOrderList = new[] { new { goodsId = Goods, goodsNum = 1 }, new { goodsId = Goods, goodsNum = 2 } } })["body"];
                Orders = ids.Split(',').Select(int.Parse).ToArray();
            }
        }

        /// <summary>
        /// Covers a failed login, login with remember-me, index and welcome, then logging out.
        /// </summary>
        [Fact]
        public void Login_RememberMe_Index_Welcome_LogOut()
        {
            // A fresh session with no cookies, so nothing from another login can hide the error
            // text.
            Assert.Contains("用户名或密码错误", new AdminSession().PostBack(P + "login.aspx", F("txtName", "admin", "txtPassword", "wrong", "btnSubmit", "登录")));
            var s = AdminSession.Login(rememberMe: true);
            string url;
            // The index page links to the admin list; the final URL shows the request was not
            // redirected to login.
            Assert.Contains("admin/admin_list.aspx", s.Get(P + "index.aspx", out url));
            Assert.EndsWith("index.aspx", url);
            // The remember-me cookie is read from the container; if it were missing, the next line
            // would throw on the null cookie.
            Cookie remembered = s.Cookies.GetCookies(new Uri(Site.BaseUrl))["userInfo"];
            Assert.DoesNotContain("password", remembered.Value);
            string login = s.Get(P + "login.aspx");
            // After remember-me, the login page refills the name but, per the next assertion,
            // never the password.
            Assert.Equal("admin", Input(login, "txtName"));
            Assert.DoesNotContain("admin123", login);
            Assert.Contains("欢迎", s.Get(P + "welcome.aspx"));
            // loginOut answers the plain word "success", not JSON.
            Assert.Equal("success", Call(s, "admin/admin.ashx", "act", "loginOut"));
            s.Get(P + "admin/admin_list.aspx", out url);
            // After logout, a protected page redirects, and the followed request ends on
            // login.aspx.
            Assert.EndsWith("login.aspx", url);
        }

        [Fact]
        public void Admins_AddSearchEditDeleteOneAndSeveral()
        {
            var s = AdminSession.Login();
            string u = U();
            // Three admins under one tag, all in role 1.
            int a = NewAdmin(s, u + "a", "p1", 1), b = NewAdmin(s, u + "b", "p1", 1), c = NewAdmin(s, u + "c", "p1", 1);
            // Reusing a name on the edit page shows 名称已存在 instead of saving.
            Assert.Contains("名称已存在", s.PostBack(P + "admin/admin_edit.aspx", F("txtAdminName", u + "a", "ddlRoleId", 1, "txtPassword", "x", "btnSubmit", "保存")));
            // Filters by the tag and role 1; 50 rows per page is enough for all three.
            JObject list = List(s, "admin/admin.ashx", "adminName", u, "roleId", "1");
            Assert.Equal(3, (int)list["total"]);
            Assert.Equal("超级管理员", (string)list["rows"][0]["roleName"]);

            // The edit page must not show the stored password back in its field.
            Assert.DoesNotContain("p1", Input(s.Get(P + "admin/admin_edit.aspx?editId=" + a), "txtPassword"));
            // An empty password on edit keeps the old one: the row renamed to u+"d" still holds
            // p1's hash.
            s.PostBack(P + "admin/admin_edit.aspx?editId=" + a, F("txtAdminName", u + "d", "txtPassword", "", "btnSubmit", "保存"));
            // Compared with EncryPassword.Encrypt, the same function used to store the hash.
            Assert.Equal(EncryPassword.Encrypt("p1"), Cell("select password from Sys_Admin where id=@id and adminName=@n", "@id", a, "@n", u + "d"));
            s.PostBack(P + "admin/admin_edit.aspx?editId=" + a, F("txtAdminName", u + "e", "txtPassword", "p2", "btnSubmit", "保存"));
            Assert.Equal(EncryPassword.Encrypt("p2"), Cell("select password from Sys_Admin where id=@id and adminName=@n", "@id", a, "@n", u + "e"));
            // The handler's edit refuses a name another admin has (statusCode 1001), here the one
            // a was just given; a fresh name answers 200.
            Assert.Equal(1001, Code(Call(s, "admin/admin.ashx", "act", "edit", "id", b, "adminName", u + "e")));
            Assert.Equal(200, Code(Call(s, "admin/admin.ashx", "act", "edit", "id", b, "adminName", u + "f")));
            Assert.Equal(u + "f", Cell("select adminName from Sys_Admin where id=@id", "@id", b));

            Assert.Equal(200, Code(Call(s, "admin/admin.ashx", "act", "del", "id", a)));
            // delRange takes comma-separated ids in data, e.g. "12,13".
            Assert.Equal(200, Code(Call(s, "admin/admin.ashx", "act", "delRange", "data", b + "," + c)));
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Cell("select count(*) from Sys_Admin where adminName like @n", "@n", u + "%"));
        }

        /// <summary>
        /// Changes the password of the admin who is logged in and leaves every other row alone.
        /// </summary>
        [Fact]
        public void ModifyPassword_ChangesTheLoggedInAdministratorsOwn()
        {
            string u = U();
            // The super administrator's hash is read first, so the end can show it did not change.
            object superPassword = Cell("select password from Sys_Admin where id=1");
            int id = NewAdmin(AdminSession.Login(), u, "old1", 1);
            var me = AdminSession.Login(u, "old1");
            string mp = P + "admin/modify_password.aspx";
            Assert.Contains("旧密码错误", me.PostBack(mp, F("txtPassword", "wrong", "txtNewPassword", "n1", "txtNewPasswordConfirm", "n1", "btnSubmit", "保存")));
            // On success the page's text points back to login.aspx.
            Assert.Contains("login.aspx", me.PostBack(mp, F("txtPassword", "old1", "txtNewPassword", "n1", "txtNewPasswordConfirm", "n1", "btnSubmit", "保存")));
            Assert.Equal(EncryPassword.Encrypt("n1"), Cell("select password from Sys_Admin where id=@id", "@id", id));
            Assert.Equal(superPassword, Cell("select password from Sys_Admin where id=1"));
        }

        /// <summary>
        /// Builds a role with only some buttons and checks that its admin is turned away from other
        /// pages and handler acts, then widens the role.
        /// </summary>
        [Fact]
        public void Role_WithFewerButtons_RefusesPagesAndActs()
        {
            var s = AdminSession.Login();
            // view is the permission tree posted in the hidden field hf: one menu group holding
            // one page whose buttonIds is "10".
            string u = U(), view = "[{\"menuSn\":\"menu-sys\",\"menuList\":[{\"menuSn\":\"menu-admin\",\"buttonIds\":\"10\"}]}]";
            s.PostBack(P + "role/role_edit.aspx", F("txtRoleName", u, "txaDescription", "t", "hf", view, "btnSubmit", "保存"));
            int role = Convert.ToInt32(Cell("select id from Sys_Role where roleName=@n", "@n", u));
            Assert.Equal("10", Cell("select buttonIds from Sys_Permission where roleId=@r and menuSn='menu-admin'", "@r", role));
            // Saving writes two Sys_Permission rows for the two menus in the tree.
            Assert.Equal(2L, Cell("select count(*) from Sys_Permission where roleId=@r", "@r", role));
            Assert.Contains(u, s.PostBack(P + "role/role_list.aspx", F("txtRoleName", u)));
            string url;
            // A second role with the same name is refused with 权限名称已存在, and the request stays on
            // role_edit.aspx.
            Assert.Contains("权限名称已存在", s.PostBack(P + "role/role_edit.aspx", F("txtRoleName", u, "txaDescription", "t", "hf", view, "btnSubmit", "保存"), out url));
            Assert.Contains("role_edit.aspx", url);
            int limited = NewAdmin(s, u, "p", role);

            // A page counts as refused when the followed request ends on the login page.
            Func<AdminSession, string, bool> refused = (session, page) => { session.Get(P + page, out url); return url.EndsWith("/admin/page/login.aspx"); };
            var lim = AdminSession.Login(u, "p");
            // With only button 10, the admin list opens but the edit page does not, and a menu
            // outside the tree is refused. After 30 is added below, the edit page opens.
            Assert.False(refused(lim, "admin/admin_list.aspx"));
            Assert.True(refused(lim, "admin/admin_edit.aspx"));
            Assert.True(refused(lim, "banner/banner_list.aspx"));
            // Handlers answer statusCode 1003 when a call is refused, whether the session lacks
            // the right or has no login at all.
            Assert.Equal(1003, Code(Call(lim, "banner/banner.ashx", "act", "getList", "pageNumber", 1, "pageSize", 10, "title", "", "type", "")));
            Assert.Equal(1003, Code(Call(new AdminSession(), "order/user.ashx", "act", "getList", "pageNumber", 1, "pageSize", 10, "state", "", "userId", "")));
            Assert.Equal(1003, Code(Call(new AdminSession(), "admin/admin.ashx", "act", "loginOut")));
            Assert.Equal(1003, Code(Call(lim, "admin/admin.ashx", "act", "del", "id", limited)));
            Assert.Equal(1003, Code(Call(lim, "admin/admin.ashx", "act", "delRange", "data", limited)));
            Assert.Equal(1003, Code(Call(lim, "admin/admin.ashx", "act", "edit", "id", limited, "adminName", u + "x")));
            // The limited admin's row is unchanged after the refused acts.
            Assert.Equal(1L, Cell("select count(*) from Sys_Admin where id=@id and adminName=@n", "@id", limited, "@n", u));

            string edit = view.Replace("\"10\"", "\"10,30\"");
            // Editing by editId replaces the tree with the one whose page buttons are "10,30".
            s.PostBack(P + "role/role_edit.aspx?editId=" + role, F("txtRoleName", u, "hf", edit, "btnSubmit", "保存"));
            Assert.Equal("10,30", Cell("select buttonIds from Sys_Permission where roleId=@r and menuSn='menu-admin'", "@r", role));
            Assert.False(refused(lim, "admin/admin_edit.aspx"));
        }

        /// <summary>
        /// Adds a top menu and a child menu, edits them, lists them and deletes both.
        /// </summary>
        [Fact]
        public void Menus_AddEditKeepsTheMenuSnListDelete()
        {
            var s = AdminSession.Login();
            string u = U(), edit = P + "menu/menu_edit.aspx";
            // ddlParentSn 0 makes a top-level menu.
            s.PostBack(edit, F("ddlParentSn", "0", "txtMenuName", u + "p", "txtMenuUrl", "", "txtSort", "90", "btnSubmit", "保存"));
            var parent = Site.Rows("select id, menuSn from Sys_Menu where menuName=@n", "@n", u + "p").Single();
            // The child is placed under the parent's menuSn; its buttons come from the hidden
            // field hidButton.
            s.PostBack(edit, F("ddlParentSn", parent["menuSn"], "txtMenuName", u + "c", "hidButton", "10,40", "txtMenuUrl", u + "/" + u + "_list.aspx", "txtSort", "91", "btnSubmit", "保存"));
            var child = Site.Rows("select id, parentSn, buttonIds from Sys_Menu where menuName=@n", "@n", u + "c").Single();
            Assert.Equal(parent["menuSn"], child["parentSn"]);
            Assert.Equal("10,40", child["buttonIds"]);

            // Renaming the parent must keep its menuSn, the value the child's parentSn refers to.
            s.PostBack(edit + "?editId=" + parent["id"], F("txtMenuName", u + "q", "btnSubmit", "保存"));
            Assert.Equal(parent["menuSn"], Cell("select menuSn from Sys_Menu where id=@id and menuName=@n", "@id", parent["id"], "@n", u + "q"));

            // Gives the child a buttonIds with a trailing comma directly in the database, so that
            // the list and edit below run on such a value.
            Site.Exec("update Sys_Menu set buttonIds='10,' where id=@id", "@id", child["id"]);
            JObject list = List(s, "menu/menu.ashx", "menuName", u);
            // Both the parent and the child contain the tag, hence 2.
            Assert.Equal(2, (int)list["total"]);
            Assert.Equal(200, Code(Call(s, "menu/menu.ashx", "act", "edit", "id", child["id"], "sort", "92")));
            Assert.Equal(92, Cell("select sort from Sys_Menu where id=@id", "@id", child["id"]));
            // The child is deleted first, then the parent.
            foreach (var id in new[] { child["id"], parent["id"] })
                Assert.Equal(200, Code(Call(s, "menu/menu.ashx", "act", "del", "id", id)));
            Assert.Equal(0L, Cell("select count(*) from Sys_Menu where menuName like @n", "@n", u + "%"));
        }

        /// <summary>
        /// Adds two banners pointing at a goods row, edits one, and deletes both.
        /// </summary>
        [Fact]
        public void Banners_AddWithPictureAndGoods_EditKeepsTheGoods_DeleteSeveral()
        {
            var s = AdminSession.Login();
            string u = U(), edit = P + "banner/banner_edit.aspx";
            // Exec's return value is kept as the new goods id; its title is the tag, so the banner
            // list's goodName can be checked.
            long goods = Site.Exec("insert into Goods_Goods(title,goodsType,sellPrice,num,isShelves,sort) values(@t,60,1,1,10,0)", "@t", u);
            foreach (string n in new[] { "a", "b" })
            {
                // the goods list is empty until the type's auto postback (a browser then posts no ddlOid)
                string typed = s.Post(edit, Hidden(s.Get(edit), F("__EVENTTARGET", "ddlType", "ddlType", "10", "txtTitle", "", "txtSort", "")));
                Assert.Contains("value=\"" + goods + "\"", typed);
                // The save carries the state of the answer that listed the goods, with
                // __EVENTTARGET cleared so the button is handled. Each banner gets its own
                // uploaded picture.
                s.Post(edit, Hidden(typed, F("__EVENTTARGET", "", "ddlType", "10", "ddlOid", goods, "txtTitle", u + n, "txtSort", "1",
                    "hfPic", Upload("upload", "banner"), "btnSubmit", "保存")));
            }
            var a = Site.Rows("select * from Sys_Banner where title=@t", "@t", u + "a").Single();
            Assert.Equal(10, a["type"]);
            Assert.Equal((int)goods, a["oId"]);
            // The stored picture id is served under /upload/banner/.
            Assert.True(Site.Get("/upload/banner/" + a["pic"]).Length > 0);

            // Editing only the title keeps the chosen goods in oId.
            s.PostBack(edit + "?editId=" + a["id"], F("txtTitle", u + "c", "btnSubmit", "保存"));
            Assert.Equal((int)goods, Cell("select oId from Sys_Banner where id=@id and title=@t", "@id", a["id"], "@t", u + "c"));
            JObject list = List(s, "banner/banner.ashx", "title", u, "type", "10");
            Assert.Equal(2, (int)list["total"]);
            Assert.Equal(u, (string)list["rows"][0]["goodName"]);
            // The ids of both listed banners, comma-joined for delRange.
            string ids = string.Join(",", list["rows"].Select(r => (int)r["id"]));
            Assert.Equal(200, Code(Call(s, "banner/banner.ashx", "act", "delRange", "data", ids)));
            Assert.Equal(0L, Cell("select count(*) from Sys_Banner where title like @t", "@t", u + "%"));
        }

        /// <summary>
        /// Adds three goods with a main picture and two detail pictures, then edits, lists and
        /// deletes them.
        /// </summary>
        [Fact]
        public void Goods_AddWithPictures_EditListDelete()
        {
            var s = AdminSession.Login();
            // first is uploaded with act uploadm and maxWidth 4, which gives an m-prefixed
            // thumbnail id (see the upload test); d1 and d2 are plain detail pictures.
            string u = U(), edit = P + "goods/goods_edit.aspx", first = Upload("uploadm", "goods", 4), d1 = Upload("upload", "goods"), d2 = Upload("upload", "goods");
            foreach (string n in new[] { "x", "y", "z" })
                s.PostBack(edit, F("txtTitle", u + n, "txtSellPrice", "12.5", "ddlGoodsType", "80", "ddlSaleType", "10", "ddlIsShelves", "10", "txtOriginalPrice", "20",
                    "txtNum", "5", "txtPostage", "0", "txtSort", "1", "hfPic", first, "hfPicThree", d1 + "|" + d2, "btnSubmit", "保存"));
            // A second goods with an existing title is refused with 商品已存在.
            Assert.Contains("商品已存在", s.PostBack(edit, F("txtTitle", u + "x", "txtSellPrice", "1", "btnSubmit", "保存")));
            var x = Site.Rows("select * from Goods_Goods where title=@t", "@t", u + "x").Single();
            Assert.Equal(first, x["firstPic"]);
            // The detail pictures are stored as their ids joined with "|".
            Assert.Equal(d1 + "|" + d2, x["goodsDetail"]);
            Assert.Equal(12.5m, x["sellPrice"]);

            string page = s.Get(edit + "?editId=" + x["id"]);
            Assert.Contains(d1, page);
            Assert.Contains(d2, page);
            // Changing only the price keeps goodsDetail as it was.
            s.PostBack(edit + "?editId=" + x["id"], F("txtSellPrice", "11", "btnSubmit", "保存"));
            Assert.Equal(11m, Cell("select sellPrice from Goods_Goods where id=@id and goodsDetail=@d", "@id", x["id"], "@d", d1 + "|" + d2));
            // Posting the detail pictures as full /upload/goods/ paths still stores the bare ids.
            s.PostBack(edit + "?editId=" + x["id"], F("hfPicThree", "/upload/goods/" + d1 + "|/upload/goods/" + d2, "btnSubmit", "保存"));
            Assert.Equal(d1 + "|" + d2, Cell("select goodsDetail from Goods_Goods where id=@id", "@id", x["id"]));

            JObject list = List(s, "goods/goods.ashx", "title", u, "goodsType", "80", "isShelves", "");
            Assert.Equal(3, (int)list["total"]);
            Assert.Equal(200, Code(Call(s, "goods/goods.ashx", "act", "edit", "id", x["id"], "title", u + "x", "num", "77")));
            Assert.Equal(77, Cell("select num from Goods_Goods where id=@id", "@id", x["id"]));
            Assert.Equal(200, Code(Call(s, "goods/goods.ashx", "act", "del", "id", x["id"])));
            // The two goods still left under the tag, comma-joined for delRange.
            string rest = string.Join(",", Site.Rows("select id from Goods_Goods where title like @t", "@t", u + "%").Select(r => r["id"]));
            Assert.Equal(200, Code(Call(s, "goods/goods.ashx", "act", "delRange", "data", rest)));
            Assert.Equal(0L, Cell("select count(*) from Goods_Goods where title like @t", "@t", u + "%"));
        }

        /// <summary>
        /// The settings page shows the first Sys_BaseSet row, and saving it unchanged leaves that
        /// row as it was.
        /// </summary>
        [Fact]
        public void BaseSettings_ShowTheRowAndSaveIt()
        {
            var s = AdminSession.Login();
            // The first row by id (MySQL limit 1), the one the page is checked against.
            var before = Site.Rows("select * from Sys_BaseSet order by id limit 1").Single();
            string page = s.Get(P + "baseSet/baseSet_edit.aspx");
            Assert.Equal(Convert.ToString(before["maxCodeCount"]), Input(page, "txtMaxCodeCount"));
            Assert.Equal(before["withMinPrice"], Convert.ToDecimal(Input(page, "txtWithMinPrice")));
            // Posting back the page's own values reports 更新成功.
            Assert.Contains("更新成功", s.PostBack(P + "baseSet/baseSet_edit.aspx", F("btnSubmit", "保存")));
            var after = Site.Rows("select * from Sys_BaseSet order by id limit 1").Single();
            // Every column but pic must come through the save unchanged; pic is left out of the
            // comparison.
            foreach (string column in before.Keys.Where(k => k != "pic")) Assert.Equal(before[column], after[column]);
        }

        /// <summary>
        /// Lists a shopper's orders, views one, ships it, and views it again after its goods row is
        /// gone.
        /// </summary>
        [Fact]
        public void Orders_ListViewShip()
        {
            var s = AdminSession.Login();
            string u = U();
            var shopper = new Shopper(u);
            // Only the title filter (the tag) is set, so both of the shopper's orders are listed.
            JObject list = List(s, "order/order.ashx", "title", u, "goodsOrderNO", "", "orderState", "", "orderType", "", "payPath", "", "start", "", "end", "");
            Assert.Equal(2, (int)list["total"]);
            Assert.Equal(u, (string)list["rows"][0]["nickName"]);
            int id = shopper.Orders[0];
            string view = s.Get(P + "order/order_edit.aspx?editId=" + id);
            Assert.Contains((string)Cell("select goodsOrderNO from Order_Order where id=@id", "@id", id), view);
            Assert.Contains("<option selected=\"selected\" value=\"80\">首页热门新机</option>", view);   // the order type by name

            // The expressCompany act records the carrier and tracking number.
            Assert.Equal("success", Call(s, "order/order.ashx", "act", "expressCompany", "id", id, "expressCompany", "顺丰", "expressNumber", "SF" + u));
            var row = Site.Rows("select * from Order_Order where id=@id", "@id", id).Single();
            // Shipping moves the order to state 30 and sets deliverDateTime.
            Assert.Equal(30, row["orderState"]);
            Assert.Equal("SF" + u, row["expressNumber"]);
            Assert.NotNull(row["deliverDateTime"]);
            Assert.Equal(1, (int)List(s, "order/order.ashx", "title", u, "goodsOrderNO", "", "orderState", "30", "orderType", "", "payPath", "", "start", "", "end", "")["total"]);
            Assert.Equal(u, (string)List(s, "order/user.ashx", "userId", shopper.Id, "state", "")["rows"][0]["nickName"]);
            Assert.Equal(0, (int)List(s, "order/user.ashx", "userId", shopper.Id, "state", "20")["total"]);   // registered (10)

            // The goods row is deleted, yet the order view must still render and still show the
            // delivery address.
            Site.Exec("delete from Goods_Goods where id=@id", "@id", shopper.Goods);
            view = s.Get(P + "order/order_edit.aspx?editId=" + id);
            Assert.DoesNotContain("页面初始化失败", view);
            Assert.Equal("road 1", Input(view, "txtAddress"));
        }

        /// <summary>A shopper (nickname u) who referred u+"r1" and u+"r2" (type 10; u+"r1" also type 20, level 20) and asked to withdraw 20 of 100.</summary>
        private static Shopper Referrer(string u)
        {
            // The referrer is a Shopper like any other, so it also has two orders and two
            // addresses.
            var shopper = new Shopper(u);
            var referred = new[] { new Shopper(u + "r1"), new Shopper(u + "r2") };
            // Each referred user gets a type 10, level 10 relation to the referrer's openId.
            foreach (var r in referred)
                Site.Exec("insert into User_Rela(openId,pOpenId,type,level) values(@o,@p,10,10)", "@o", r.OpenId, "@p", shopper.OpenId);
            // r1 also gets a type 20, level 20 relation, so the referrer has three relation rows.
            Site.Exec("insert into User_Rela(openId,pOpenId,type,level) values(@o,@p,20,20)", "@o", referred[0].OpenId, "@p", shopper.OpenId);
            // The balance is set to 100 directly before the withdrawal of 20 is requested.
            Site.Exec("update Sys_Users set balance=100 where id=@id", "@id", shopper.Id);
            Site.Api("MyCenter/CreateWithdraw", new { userId = shopper.Id, amt = 20m, remark = "r", withDrawWay = 1 });
            return shopper;
        }

        /// <summary>
        /// Checks a user's list entry, edit page, orders, ledger and referrals as the admin sees
        /// them.
        /// </summary>
        [Fact]
        public void Users_TheirOrdersLedgerReferrals()
        {
            var s = AdminSession.Login();
            string u = U();
            var shopper = Referrer(u);
            // The referrer and both referred users have nicknames containing the tag, hence 3.
            JObject users = List(s, "users/users.ashx", "nickName", u, "userGrade", "", "start", "", "end", "");
            Assert.Equal(3, (int)users["total"]);
            // The edit page's text must equal the stored insDateTime, so that column has to read
            // back as the same string.
            Assert.Equal(Cell("select insDateTime from Sys_Users where id=@id", "@id", shopper.Id), Input(s.Get(P + "users/users_edit.aspx?editId=" + shopper.Id), "txtInsDateTime"));
            object[] orderFilter = { "orderState", "", "orderType", "", "payPath", "", "goodsOrderNO", "", "title", "", "start", "", "end", "" };
            Assert.Equal(2, (int)List(s, "users/userOrder.ashx", new object[] { "userId", shopper.Id }.Concat(orderFilter).ToArray())["total"]);
            int order = shopper.Orders[1];
            // Shipping from the user's order list also moves the order to state 30.
            Assert.Equal("success", Call(s, "users/userOrder.ashx", "act", "expressCompany", "id", order, "expressCompany", "中通", "expressNumber", "ZT" + u));
            Assert.Equal(30, Cell("select orderState from Order_Order where id=@id", "@id", order));
            Assert.Contains("ZT" + u, s.Get(P + "users/userOrder_edit.aspx?editId=" + order));
            JObject ledger = List(s, "users/userInOutDetail.ashx", "userId", shopper.Id, "tranType", "", "payPath", "", "start", "", "end", "");
            // The user's only ledger row is the withdrawal request, at -20.
            Assert.Equal(-20m, (decimal)ledger["rows"].Single()["amount"]);
            JObject mine = List(s, "users/userRela.ashx", "userId", shopper.Id, "type", "10", "level", "");
            // The type 10 relations are r1 and r2, compared without regard to order.
            Assert.Equal(new[] { u + "r1", u + "r2" }, mine["rows"].Select(r => (string)r["nickName"]).OrderBy(n => n));
            // With no userId, this handler lists nothing.
            Assert.Equal(0, (int)List(s, "users/userRela.ashx", "userId", "", "type", "", "level", "")["total"]);
        }

        [Fact]
        public void Referrals_AllOrAReferrersByTypeAndLevel()
        {
            var s = AdminSession.Login();
            string u = U();
            var shopper = Referrer(u);
            // With no user chosen, all relations are listed, at least this test's three.
            Assert.True((int)List(s, "userRela/userRela.ashx", "userId", "", "type", "", "level", "")["total"] >= 3);
            JObject rela = List(s, "userRela/userRela.ashx", "userId", shopper.Id, "type", "", "level", "");
            // Two type 10 rows plus r1's type 20 row.
            Assert.Equal(3, (int)rela["total"]);
            Assert.Equal(u + "r1", (string)List(s, "userRela/userRela.ashx", "userId", shopper.Id, "type", "20", "level", "20")["rows"].Single()["nickName"]);
        }

        [Fact]
        public void Ledger_OfAllUsersByNickname()
        {
            string u = U();
            Referrer(u);
            JObject all = List(AdminSession.Login(), "inOutDetail/inOutDetail.ashx", "nickName", u, "tranType", "", "payPath", "", "start", "", "end", "");
            // Only one ledger row matches the tag, and it carries the referrer's nickname.
            Assert.Equal(u, (string)all["rows"].Single()["nickName"]);
        }

        [Fact]
        public void DeliveryAddresses_OfAUser()
        {
            var shopper = new Shopper(U());
            JObject addresses = List(AdminSession.Login(), "deliveryAddress/deliveryAddress.ashx", "userId", shopper.Id);
            // Both addresses are listed, compared without regard to order.
            Assert.Equal(new[] { "road 1", "road 2" }, addresses["rows"].Select(r => (string)r["address"]).OrderBy(a => a));
        }

        /// <summary>
        /// An add on the edit page and an edit through the handler each write an operation log with
        /// a detail row, and both can be listed.
        /// </summary>
        [Fact]
        public void AdminChanges_WriteTheOperationLog_ListedWithDetail()
        {
            var s = AdminSession.Login();
            string u = U();
            int id = NewAdmin(s, u, "p", 1);
            Call(s, "admin/admin.ashx", "act", "edit", "id", id, "adminName", u + "e");
            // Log rows joined to their details, found by the tag in newJson, oldest first.
            var logs = Site.Rows("select l.*, d.oldJson, d.newJson from Sys_OperLog l join Sys_OperLogDtl d on d.operLogId=l.id where d.newJson like @n order by l.id", "@n", "%" + u + "%");
            Assert.Equal(2, logs.Count);
            // The add is logged as type 20 on Sys_Admin from admin_edit.aspx by operator 1, the
            // admin that Login uses.
            Assert.Equal(new object[] { 1, "admin_edit.aspx", "Sys_Admin", 20 }, new[] { logs[0]["operatorId"], logs[0]["page"], logs[0]["tableName"], logs[0]["type"] });
            // The handler edit is logged as type 30 under the referrer page, admin_list.aspx.
            Assert.Equal(new object[] { "admin_list.aspx", 30 }, new[] { logs[1]["page"], logs[1]["type"] });
            // oldJson holds the old name quoted, showing the state before the edit.
            Assert.Contains("\"" + u + "\"", (string)logs[1]["oldJson"]);
            Assert.Contains(u + "e", (string)logs[1]["newJson"]);

            // Filters by the edit page's logged name, type 20 and operator 1.
            JObject list = List(s, "operLog/operLog.ashx", "pageName", "管理员编辑页面", "type", "20", "operatorId", "1", "start", "", "end", "");
            Assert.Contains(list["rows"], r => (int)r["id"] == (int)logs[0]["id"]);
            // The same filter without the end field must still find the log.
            Assert.Contains(List(s, "operLog/operLog.ashx", "pageName", "管理员编辑页面", "type", "20", "operatorId", "1", "start", "")["rows"], r => (int)r["id"] == (int)logs[0]["id"]);
            JObject detail = List(s, "operLog/operLogDtl.ashx", "operLogId", logs[1]["id"]);
            Assert.Contains(u + "e", (string)detail["rows"].Single()["newJson"]);
        }

        /// <summary>
        /// Approves one withdrawal request, decides the other with finish, and checks that a
        /// decided request cannot be decided again.
        /// </summary>
        [Fact]
        public void Withdrawals_ListApproveReject()
        {
            var s = AdminSession.Login();
            var shopper = new Shopper(U());
            Site.Exec("update Sys_Users set balance=100 where id=@id", "@id", shopper.Id);
            // Two requests, 20 and 25, against a balance of 100.
            foreach (decimal amt in new[] { 20m, 25m }) Site.Api("MyCenter/CreateWithdraw", new { userId = shopper.Id, amt, withDrawWay = 1 });
            var w = Site.Rows("select id, amt, payOrderNO from Pay_With where userId=@u order by id", "@u", shopper.Id);
            // State 10 lists undecided requests, including the first one.
            JObject list = List(s, "with/with.ashx", "state", "10", "start", "", "end", "");
            Assert.Contains(list["rows"], r => (int)r["id"] == (int)w[0]["id"]);

            // success sets the first request to state 20, and finish sets the second to 30; both
            // record the checker "admin".
            Assert.Equal("success", Call(s, "with/with.ashx", "act", "success", "id", w[0]["id"]));
            Assert.Equal("success", Call(s, "with/with.ashx", "act", "finish", "id", w[1]["id"]));
            var states = Site.Rows("select state, checkUserId from Pay_With where userId=@u order by id", "@u", shopper.Id);
            Assert.Equal(new object[] { 20, "admin", 30, "admin" }, new[] { states[0]["state"], states[0]["checkUserId"], states[1]["state"], states[1]["checkUserId"] });
            // After both decisions the balance is 80 (100 - 20). The first request's ledger row is
            // -20, and the second's is +25.
            Assert.Equal(100m - 20m, Cell("select balance from Sys_Users where id=@id", "@id", shopper.Id));
            Assert.Equal(-20m, Cell("select amount from Pay_InOutDetail where payOrderNO=@n", "@n", w[0]["payOrderNO"]));
            Assert.Equal(25m, Cell("select amount from Pay_InOutDetail where payOrderNO=@n", "@n", w[1]["payOrderNO"]));

            // a decided request stays as it is
            Assert.NotEqual("success", Call(s, "with/with.ashx", "act", "finish", "id", w[1]["id"]));
            // Neither act changes an already decided request, so the balance and the states stay
            // the same.
            Assert.NotEqual("success", Call(s, "with/with.ashx", "act", "finish", "id", w[0]["id"]));
            Assert.NotEqual("success", Call(s, "with/with.ashx", "act", "success", "id", w[1]["id"]));
            Assert.Equal(100m - 20m, Cell("select balance from Sys_Users where id=@id", "@id", shopper.Id));
            Assert.Equal(new object[] { 20, 30 }, Site.Rows("select state from Pay_With where userId=@u order by id", "@u", shopper.Id).Select(r => r["state"]));
        }

        /// <summary>
        /// Checks that upload stores the original, that uploadm adds a GIF thumbnail of maxWidth,
        /// and that a name ending in .aspx is refused.
        /// </summary>
        [Fact]
        public void Upload_SavesThePictureAndAThumbnailOfMaxWidth_PicturesOnly()
        {
            string id = Upload("upload", "goods");
            Assert.EndsWith(".png", id);
            foreach (string act in new[] { "upload", "uploadm" })
                Assert.Null(Upload(act, "goods", 4, "p.aspx"));
            // No .aspx file may appear in the site's goods upload folder, found by going five
            // levels up from the test binaries to src/upload/goods.
            Assert.Empty(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/upload/goods"), "*.aspx"));
            using (var web = new WebClient())
            {
                Assert.Equal(Png, web.DownloadData(Site.BaseUrl + "/upload/goods/" + id));
                string thumb = Upload("uploadm", "goods", 4);
                // The uploadm id is the thumbnail's, prefixed with m.
                Assert.StartsWith("m", thumb);
                byte[] gif = web.DownloadData(Site.BaseUrl + "/upload/goods/" + thumb);
                // A GIF file starts with the ASCII signature "GIF8".
                Assert.Equal("GIF8", Encoding.ASCII.GetString(gif, 0, 4));
                // Bytes 6 and 7 of a GIF header hold the logical screen width, little-endian; it
                // must equal maxWidth 4.
                Assert.Equal(4, gif[6] | gif[7] << 8);
                // Dropping the m prefix gives the original, unchanged.
                Assert.Equal(Png, web.DownloadData(Site.BaseUrl + "/upload/goods/" + thumb.Substring(1)));
            }
        }

        /// <summary>
        /// Runs the two housekeeping acts on orders placed just over and just under their time
        /// limits.
        /// </summary>
        [Fact]
        public void AutoConfirm_FinishesOrdersShippedOver7DaysAndCancelsUnpaidOver30Minutes()
        {
            // Inserts a bare order in state st, with the named date column set to now minus the
            // given minutes. The date is stored as text in MySQL's yyyy-mm-dd hh:mi:ss form.
            // Returns the new id.
            Func<int, string, int, long> order = (st, column, minutes) => Site.Exec("insert into Order_Order(goodsOrderNO,orderState," + column +
                ") values(@n,@s,date_format(now() - interval @m minute,'%Y-%m-%d %H:%i:%s'))", "@n", "t-auto", "@s", st, "@m", minutes);
            // Two shipped orders, two minutes either side of 7 days (10080 minutes): 10082 and
            // 10078.
            long old = order(30, "deliverDateTime", 7 * 1440 + 2), recent = order(30, "deliverDateTime", 7 * 1440 - 2);
            // Two unpaid orders, one minute either side of 30 minutes: 31 and 29.
            long stale = order(10, "insDateTime", 31), fresh = order(10, "insDateTime", 29);
            // The autoConfirm page refers to the handler that does the work.
            Assert.Contains("confirmReceipt.ashx", Site.Get("/autoConfirm.aspx"));
            Assert.Equal("success", Site.Get(P + "ashx/auto/confirmReceipt.ashx?act=autoConfirmReceipt"));
            Assert.Equal("success", Site.Get(P + "ashx/auto/confirmReceipt.ashx?act=autoCancelOrder"));
            Func<long, object> state = id => Cell("select orderState from Order_Order where id=@id", "@id", id);
            // Only the orders past their limit change: the old shipped one becomes 50 and the
            // stale unpaid one becomes 40, while the others keep 30 and 10.
            Assert.Equal(new object[] { 50, 30, 40, 10 }, new[] { state(old), state(recent), state(stale), state(fresh) });
            string signed = (string)Cell("select signDateTime from Order_Order where id=@id", "@id", old);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", signed);
            // The sign time must fall between two minutes before and one minute after now, which
            // allows for the time between the handler call and this check.
            Assert.InRange(DateTime.Parse(signed), DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
        }
    }
}
