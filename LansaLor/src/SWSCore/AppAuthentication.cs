/*
 * Signs a user in through the authentication data service and redirects the response, or signs the
 * user out. SignInAndRedirect checks the name and password, blanks the password and issues the
 * forms sign-in. It then redirects to the return URL when that URL is local; otherwise it chooses
 * a landing page from a linked-account count read directly from the main database.
 */
using Authentication;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using MelneRex.Data;

namespace LansaLor.SWSCore
{
    public class AppAuthentication : IAppAuthentication
    {
        private readonly IAuthenticationDataService _AuthenticationData;
        private readonly IFormsAuthenticationService _FormsAuthentication;
        private readonly HttpResponseBase _Response;

        public AppAuthentication(IAuthenticationDataService authenticationData, IFormsAuthenticationService formsAuthentication, HttpResponseBase response)
        {
            _AuthenticationData = authenticationData;
            _FormsAuthentication = formsAuthentication;
            _Response = response;
        }

        public bool SignInAndRedirect(string userName, string password, string returnUrl)
        {
            try
            {
                var user = new AppUser {Account_Name = userName, Account_PWD = password};

                bool isAuthenticated = _AuthenticationData.Authenticate(user);
                if (!isAuthenticated)
                {
                    return false;
                }

                // The password is cleared after authentication, so the user object passed to the
                // forms sign-in no longer carries it.
                user.Account_PWD = String.Empty;
                _FormsAuthentication.SignIn(user, false);

                if (_IsLocalUrl(returnUrl))
                {
                    _Response.Redirect(returnUrl);
                    return true;
                }

                // If we didn't get a requested return URL, redirect Primary User to Customer Management if they have linked accounts.
                string defaultPageUrl = _GetNumberOfLinkedAccounts(user) > 1
                    ? "~/home/customer_manage.aspx"
                    : "~/home/default.aspx";

                _Response.Redirect(defaultPageUrl);
                return true;
            }
            catch (System.Threading.ThreadAbortException)
            {
                return true;
            }
        }

        private static bool _IsLocalUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }

            if (url[0] == '/')
            {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }

            if (url.Length > 1 && url[0] == '~' && url[1] == '/')
            {
                return url.Length == 2 || (url[2] != '/' && url[2] != '\\');
            }

            return false;
        }

        private static int _GetNumberOfLinkedAccounts(AppUser user)
        {
            int numLinked = 0;

            const string cmdText = "SELECT COUNT(Account_id) FROM WS_CustomerList WHERE Account_Id = @Account_Id";
            var cmdParams = new []
            {
                Database.SetParam("@Account_Id", user.Account_ID, ParameterDirection.Input, 0),
            };
            // The scalar is cast directly to int, which matches the int result of COUNT; a count
            // above one selects the customer management page.
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, cmdParams,
                cmd =>
                {
                    cmd.CommandText = cmdText;
                    numLinked = (int)cmd.ExecuteScalar();
                }
            );

            return numLinked;
        }

        public bool SignOutAndRedirect()
        {
            _FormsAuthentication.ForciblySignOutAndRedirect(false);
            return true;
        }
    }
}
