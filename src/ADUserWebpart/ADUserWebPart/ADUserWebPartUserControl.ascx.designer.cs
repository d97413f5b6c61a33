namespace ADUserWebpart.ADUserWebPart
{
    public partial class ADUserWebPartUserControl
    {
        protected global::System.Web.UI.WebControls.Table Table1;
        protected global::System.Web.UI.WebControls.TableRow TableRow1;
        protected global::System.Web.UI.WebControls.TableCell TableCell1;
        protected global::System.Web.UI.WebControls.TableCell TableCell2;
        protected global::System.Web.UI.WebControls.TextBox m_kADPath;
        protected global::System.Web.UI.WebControls.TextBox m_kADAccessAccount;
        protected global::System.Web.UI.WebControls.TextBox m_kADAccessPassword;
        protected global::System.Web.UI.WebControls.TextBox m_kConfirmPass;
        protected global::System.Web.UI.WebControls.Button m_kApplyCredentials;
        protected global::System.Web.UI.WebControls.CompareValidator m_kPasswordValidator;
        protected global::System.Web.UI.WebControls.Table m_kBottomTable;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected global::System.Web.UI.WebControls.Table m_kUserTable;
        protected global::System.Web.UI.WebControls.Table Table2;
        protected global::System.Web.UI.WebControls.TextBox m_kNewUsername;
        protected global::System.Web.UI.WebControls.TextBox m_kNewName;
        protected global::System.Web.UI.WebControls.TextBox m_kNewEmail;
        protected global::System.Web.UI.WebControls.TextBox m_kNewPass;
        protected global::System.Web.UI.WebControls.TextBox m_kNewPassConfirm;
        protected global::System.Web.UI.WebControls.Button m_kAdd;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;
    }
}
