/*
 * Exposes one JSON action, limited to the Customer role, that sets a login account's inactive flag
 * through the injected account data service, passing along the current app user.
 */
using Authentication;
using LansaLor.SWSCore;
using System.Web.Mvc;

namespace LansaLor.Controllers {

    [Authorize(Roles = "Customer")]
    public class UserAccountController : Controller {
        private readonly IPrincipalSource _PrincipalSource;
        private readonly IWsAccountDataService _Data;

        public UserAccountController(IWsAccountDataService data, IPrincipalSource principalSource) {
            _Data = data;
            _PrincipalSource = principalSource;
        }

        public ActionResult SetInactive(int accountId, bool inactive) {
            var result = _Data.SetInactive(accountId, _PrincipalSource.CurrentAppUser, inactive);
            return Json(result);
        }
    }
}
