/*
 * Page code-behind with an empty Page_Load, so a request gets only the page's default processing.
 */
namespace syvitia
{
    using Common;
    using Common.API;
    using Common.Define;
    using Model;
    using Models.QueryModel;
    using Models.ResultModel;
    using System;
    using System.Web.UI;

    public partial class autoConfirm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
