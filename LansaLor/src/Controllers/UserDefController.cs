/*
 * Lets Customer-role users set a ticket's user-defined field 3 to a chosen table entry, returning
 * the data service's bool result as JSON.
 */
using LansaLor.SWSCore;
using System.Web.Mvc;

namespace LansaLor.Controllers {
    [Authorize(Roles = "Customer")]
    public class UserDefController : Controller {
        private readonly IUserDef3DataService _Data;

        public UserDefController(IUserDef3DataService data) {
            _Data = data;
        }

        #region UserDef 3 Update

        public ActionResult ChangeUserDef3(int ticketId, int table3Id) {
            var result = _Data.ChangeUserDef3(ticketId, table3Id);
            return Json(result);
        }

        #endregion UserDef 3 Update
    }
}
