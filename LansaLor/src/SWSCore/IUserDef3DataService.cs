/*
 * Lists user-defined field 3 values, says whether its dropdown shows, and reads or changes the
 * value on a ticket.
 */
using System.Collections.Generic;

namespace LansaLor.SWSCore {
    public interface IUserDef3DataService {
        IEnumerable<NameIdDescriptionModel> GetValues();
        bool ShowUserDef3Dropdown();
        bool ChangeUserDef3(int ticketId, int table3Id);
        string GetUserDef3(int ticketId);
    }
}
