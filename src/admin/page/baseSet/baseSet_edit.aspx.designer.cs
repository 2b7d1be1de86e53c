namespace syvitia.admin.page.baseSet
{
    public partial class baseSet_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm baseSetForm;
        protected global::System.Web.UI.WebControls.TextBox txtWithMinPrice;
        protected global::System.Web.UI.WebControls.TextBox txtWithServiceCharge;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendHighChannelFirst;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendChannelFirst;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendChannel;
        protected global::System.Web.UI.WebControls.TextBox txtToBeRecommendChannelOrEnter;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendChannelCommission;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendChannelCommissionRepeat;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendOfficeFirst;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendOffice;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendOfficeRepeat;
        protected global::System.Web.UI.WebControls.TextBox txtRecommendGoods;
        protected global::System.Web.UI.WebControls.Repeater rpPic;
        protected global::System.Web.UI.WebControls.HiddenField hfPic;
        protected global::System.Web.UI.WebControls.TextBox txtMaxCodeCount;
        protected global::System.Web.UI.WebControls.TextBox txtNotice;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
