/*
 * Signs an administrator in. On first load, the admin name is pre-filled from the "userInfo"
 * cookie when that cookie has subkeys. On submit, the entered password is encrypted and matched
 * with the name against Sys_Admin. A match stores the admin id in Session, then either writes a
 * long-lived remember cookie or expires the existing one, and redirects to index.aspx.
 */
using Common;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace syvitia.admin.page
{
    public partial class login : System.Web.UI.Page
    {
        /// <summary>
        /// Data context created per page instance and used only for the Sys_Admin lookup.
        /// </summary>
        syvitiaEntities db = new syvitiaEntities();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Bind();
            }
        }
        private void Bind()
        {
            try
            {
                //获取认证票据，解析并展示到文本框等控件

                HttpCookie cookie = Request.Cookies["userInfo"];
                //判断cookie是否为空，并且有值
                if (cookie != null && cookie.HasKeys)
                {
                    // Reverses the UTF-8 URL encoding applied when the cookie is written, so
                    // non-ASCII names come back intact.
                    txtName.Text = HttpUtility.UrlDecode(cookie["adminName"], System.Text.Encoding.GetEncoding("UTF-8"));

                    chkRememberMe.Checked = true;

                    // Marks the remember option as on for the submit handler, which reads
                    // "rememberMe" from the request.
                    rememberMe.Value = "1";
                }
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(), ex);
                Common.Define.PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                var userName = txtName.Text.Trim(); 
                // The stored password is compared in encrypted form, so stored values must come
                // from this same Encrypt call.
                var userPassword = Common.Define.EncryPassword.Encrypt(txtPassword.Text.Trim());

                // Both the name and the encrypted password must match; otherwise user is null.
                var user = db.Sys_Admin.FirstOrDefault(a => a.adminName == userName && a.password == userPassword);

                if (user != null)
                {
                    //设置此次登录会话的标识
                    Session["id"]=user.id;

                    // The Request indexer looks up the key across the query string, form, cookies
                    // and server variables.
                    if (Request["rememberMe"] == "1")
                    {
                       
                        //获取Cookie 
                        HttpCookie cookie = new HttpCookie("userInfo");

                        //设置Cookie的值
                        cookie["id"] = user.id.ToString();
                        // URL-encoded so characters that are not allowed in a cookie value
                        // survive.
                        cookie["adminName"] = HttpUtility.UrlEncode(user.adminName, System.Text.Encoding.GetEncoding("UTF-8"));

                        //设置Cookie的过期时间 
                        cookie.Expires = DateTime.MaxValue;

                        //保存Cookie到客户端 
                        Response.Cookies.Add(cookie);
                    }
                    else
                    {
                        // Sending the cookie back with a past expiry makes the browser delete it.
                        var cookie = Request.Cookies["userInfo"];
                        if (cookie != null)
                        {
                            //把服务器上的Cookie立即过期,如果不立即过期的话那么服务器会在一段时间后过期
                            cookie.Expires = DateTime.Now.AddDays(-1);
                            Response.Cookies.Add(cookie);

                            chkRememberMe.Checked = false;
                        }
                    }

                    //跳转页面
                    Response.Redirect("index.aspx", false);
                }
                else
                {
                    // The same message is shown whether the name or the password failed to match.
                    Common.Define.PageHelper.Alert("错误！", "用户名或密码错误，请重试！");
                }
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(), ex);
                Common.Define.PageHelper.Alert("错误！", "登录失败，请重试！");
            }
        }
    }
}
