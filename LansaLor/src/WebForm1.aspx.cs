/*
 * Signs the current user out on any request to this page and leaves the redirect to the
 * authentication service.
 */
using System;
using System.Web.UI;
using LansaLor.SWSCore;
using StructureMap;

namespace LansaLor
{
    public partial class WebForm1 : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ObjectFactory.GetInstance<IAppAuthentication>().SignOutAndRedirect();
        }
    }
}
