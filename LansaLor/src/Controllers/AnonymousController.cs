using LansaLor.SWSCore;
using StructureMap;
using System;
using System.Web.Mvc;
using Crypto = MelneRex.Cryptography;

namespace LansaLor.Controllers {
    [System.Web.Http.AllowAnonymous]
    public class AnonymousController : Controller {
        /// <summary>
        /// To Verify that this web service is running
        /// </summary>
        public ActionResult GetVersion() {
            return Content(WebSettings.Version);
        }

        /// <summary>
        /// Returns the input encrypted when SmtpEncryptCredentials is on,
        /// or the setting itself when no input is given
        /// </summary>
        public ActionResult Encrypt(string input = "") {
            // A missing setting reads as false, so encryption is off unless configured.
            bool doEnc = ObjectFactory.GetInstance<IAppSettings>().GetBool("SmtpEncryptCredentials", false);
            // An empty input returns the setting itself as "True" or "False".
            if (string.IsNullOrEmpty(input)) {
                return Content(doEnc.ToString());
            }
            // The encryptor is fetched by the setting name. When the setting is off, the input is
            // echoed back, so anonymous/e/abc returns "abc".
            var encrypted = (doEnc) ? ObjectFactory.GetInstance<Func<string, Crypto.IEncryptable>>()("SmtpEncryptCredentials").Encrypt(input) : input;
            return Content(encrypted);
        }
    }
}
