/*
 * Handles WeChat Pay result notifications: each page load passes this page to a ResultNotify
 * instance, which processes the notification.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using WxPayAPI;

namespace syvitia.wxPay
{
    public partial class ResultNotifyPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ResultNotify resultNotify = new ResultNotify(this);
            resultNotify.ProcessNotify();
        }
    }
}
