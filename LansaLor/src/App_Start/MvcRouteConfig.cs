/*
 * Registers the site's URL routes, and the first route that matches a request wins. Requests for
 * .axd and .aspx resources with extra path info are left to their own handlers. A few friendly
 * URLs map to Web Forms pages, and the rest map to MVC controllers.
 */
using LansaLor.Controllers;
using System.Web.Mvc;
using System.Web.Routing;

namespace LansaLor.App_Start {
    public static class MvcRouteConfig {
        public static void Initialize(RouteCollection routes) {
            // MVC way to die a 404 instead of homepage
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.aspx/{*pathInfo}");

            routes.MapPageRoute("Tkt", "Tkt/{ticket_number}", "~/service_tickets/service.aspx");
            routes.MapPageRoute("EmptyRoute", "", "~/home/default.aspx");
            routes.MapPageRoute("DefaultAspxRoute", "default.aspx", "~/home/default.aspx");

            // Because input defaults to empty, a bare anonymous/e also lands on this route rather
            // than the generic one below. In that case Encrypt returns the setting's value instead
            // of ciphertext.
            routes.MapRoute("Encrypt",
                   "anonymous/e/{input}", new { controller = "Anonymous", action = "Encrypt", input = "" });
            routes.MapRoute("Anonymous",
                   "anonymous/{action}", new { controller = "Anonymous", action = "GetVersion" });

            routes.MapRoute("UserDef",
                "UserDef/{action}", new { controller = "UserDef", action = "ChangeUserDef3" });
            routes.MapRoute("UserAccountInactive",
                "UserAccount/SetInactive", new { controller = "UserAccount", action = "SetInactive" });
        }
    }
}
