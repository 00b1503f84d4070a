/*
 * Application lifecycle handlers. Startup wires the StructureMap container and routes, copies
 * settings into the static WebSettings, and runs account password initialization, storing any
 * exception instead of throwing it. Application_Error reports that stored exception, or else the
 * request's last error, and redirects to the error page, which checks the same stored value. After
 * authentication, each request's principal is passed back to the principal source.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using Authentication;
using MelneRex;
using LansaLor.App_Start;
using LansaLor.SWSCore;
using StructureMap.Attributes;
using StructureMap;

namespace LansaLor
{
    public class Global : HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            try
            {
                // The container has to start first, because every later line resolves services
                // through ObjectFactory.
                StructuremapMvc.Start();
                MvcRouteConfig.Initialize(RouteTable.Routes);

                IAppSettings settings = ObjectFactory.GetInstance<IAppSettings>();
    			WebSettings.ShowPerennialCustomizations = settings.GetBool("ShowUserDef3Dropdown");

                WebSettings.Version = ObjectFactory.GetInstance<IVersionSettings>().Version;

                IInitializeWsAccountPassword initializer = ObjectFactory.GetInstance<IInitializeWsAccountPassword>();

                // Both flags default to true when unset.
                initializer.Initialize(settings.GetBool("InactivateAccountsWithEmptyPasswords", true),
                                       settings.GetBool("ClearOldPasswords", true));
            }
            catch (Exception error)
            {
                error.AddData("ATTN", "Starting the application threw an exception. This is bad, Egon. Tell him about the Twinkie.");
                // Storing the exception keeps the application running; Application_Error and the
                // error page read it on later requests.
                WebSettings.StartupException = error;
            }
        }


        protected void Application_Error(object sender, EventArgs e)
        {
            HttpContextBase http = ObjectFactory.GetInstance<HttpContextBase>();
            // A stored startup exception takes precedence, so while it is set, every error is
            // reported as that startup failure.
            Exception error = WebSettings.StartupException ?? http.Server.GetLastError();

            if (error == null)
                return;

            try
            {
                // Clearing the error stops the default error response, and the finally block still
                // redirects even if HandleError throws.
                http.ClearError();
                AppErrors.HandleError(error);
            }
            finally
            {
                _RedirectToErrorPage(http);
            }
        }

        private static void _RedirectToErrorPage(HttpContextBase http)
        {
            // A 404 response, or a response already being redirected, is left as it is, so no
            // second redirect is issued.
            if (http.Response.StatusCode == 404 || http.Response.IsRequestBeingRedirected)
                return;

            http.Response.Redirect("~/ErrorPage.aspx", true);
        }

        protected void Application_PostAuthenticateRequest(object sender, EventArgs args)
        {
            IPrincipalSource source = ObjectFactory.GetInstance<IPrincipalSource>();
            IPrincipal appPrincipal = source.CurrentAppUser;

            source.UpdatePostAuthenticationPrincipal(appPrincipal);
        }
    }
}
