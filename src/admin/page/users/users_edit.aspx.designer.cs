namespace syvitia.admin.page.users {
    public partial class users_edit {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm cardForm;
        protected global::System.Web.UI.WebControls.TextBox txtNickName;
        protected global::System.Web.UI.WebControls.TextBox txtBalance;
        protected global::System.Web.UI.WebControls.TextBox txtAlipayAccount;
        protected global::System.Web.UI.WebControls.TextBox txtOpeningBank;
        protected global::System.Web.UI.WebControls.TextBox txtBankCardNo;
        protected global::System.Web.UI.WebControls.TextBox txtInsDateTime;
    }
}
