/*
 * Saves a new password for the signed-in account once the page validators pass and both boxes
 * match, then shows a success label.
 */
using LansaLor.SWSCore;
using System.Web.UI.WebControls;
using Platform = StructureMap.ObjectFactory;

namespace LansaLor.home
{
    public class change_password : AppPageBase
    {
        protected Label lblPassword;
        protected TextBox tbNewPassword;
        protected RequiredFieldValidator rfvPassword1;
        protected RegularExpressionValidator revPassword1;
        protected RegularExpressionValidator revPassword2;
        protected Label lblConfirmPass;
        protected TextBox tbVerifyPassword;
        protected CompareValidator cvVerifyPassword;
        protected Button bUpdate;
        protected Label lblSuccess;

        protected void bUpdate_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            this.Page.Validate();
            if (!this.Page.IsValid) return;
            // Checks the match in code as well as through the compare validator; a mismatch
            // returns without any message.
            if (this.tbNewPassword.Text != this.tbVerifyPassword.Text) return;

            var newPass = this.tbNewPassword.Text;

            var ws = Platform.GetInstance<IWsAccount>();
            // Passes mustBeActive as false, which is the same as its default.
            ws.AddPassword(AppUser.Account_ID, newPass, false);
            lblSuccess.Visible = true;
        }
    }
}
