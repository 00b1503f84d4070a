using System.Web.UI;
using StructureMap;
using Authentication;
using LansaLor.SWSCore;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Abstract base class for application pages
    /// </summary>
    public abstract class AppPageBase : Page
    {
        // The AppUser property is protected to allow derived classes to access it.
        protected IAppUser AppUser { get; set; }

        protected override void OnInit(System.EventArgs e)
        {
            try
            {
                // Anything other than an authenticated AppPrincipal is signed out and redirected,
                // so AppUser is null on that path.
                var user = User as AppPrincipal;
                if (user == null || !user.IsAuthenticated)
                {
                    ObjectFactory.GetInstance<IFormsAuthenticationService>().ForciblySignOutAndRedirect(true);
                    return;
                }

                AppUser = user;
            }
            finally
            {
                // Call the base class init code, wrapping it in a try/finally block to ensure it is executed
                base.OnInit(e);
            }
        }

        public void RequireMaster()
        {
            bool isMasterAccount = false;
            // Master status needs a Customer_ID above 1 as well as the flag; a null user also
            // counts as not master.
            if (AppUser != null && AppUser.Customer_ID > 1 && AppUser.Is_Master_Account)
            {
                isMasterAccount = true;
            }

            if (!isMasterAccount)
            {
                RedirectToDefault();
            }
        }

        protected void RedirectToDefault(bool endResponse = true)
        {
            Response.Redirect("~/home/default.aspx", endResponse);
        }

        protected void RedirectToLoginPage(bool endResponse = true)
        {
            Response.Redirect("~/login.aspx", endResponse);
        }
    }
}
