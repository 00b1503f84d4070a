using System;
using System.Data;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSCore;
using StructureMap;

namespace LansaLor
{
    /// <summary>
    /// The page the new-login e-mail (NewUser) links to: activates the web account whose id the link carries
    /// (Encrypt.Scramble), unless a user of the customer has set that account inactive since.
    /// </summary>
    public class EmailVerify : Page
    {
        protected Label lblVerified;
        protected Label lblError;

        protected void Page_Load(object sender, EventArgs e)
        {
            var activated = false;
            try
            {
                if (int.TryParse(Encrypt.Decrypt64(Request.QueryString["id"] ?? ""), out var accountId))
                    using (var query = ObjectFactory.GetInstance<ILansaLorDbConnectionFactory>().CreateQuery(
                        "UPDATE WS_Account SET Inactive = 'N' WHERE Account_Id = @AccountId AND Inactivated_By_Account_Id IS NULL"))
                    {
                        query.AddParameter("AccountId", accountId, DbType.Int32, ParameterDirection.Input, null);
                        activated = (int)query.ExecuteVoid().Result > 0;
                    }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // the id was changed on the way: not a link the portal made
            }

            lblVerified.Visible = activated;
            lblError.Visible = !activated;
        }
    }
}
