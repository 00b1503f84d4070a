using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelneRex;
using MelneRex.Data;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// The third user-defined lookup of a service ticket (SV_Ticket_Userdef.Table3_Id), whose
    /// choices are the rows of SV_Ticket_Userdef_Table3. Customers may change it on the ticket
    /// page when the ShowUserDef3Dropdown setting is on.
    /// </summary>
    public class UserDef3DataService : IUserDef3DataService
    {
        private readonly ILansaLorDbConnectionFactory _Db;
        private readonly IAppSettings _Settings;

        public UserDef3DataService(ILansaLorDbConnectionFactory db, IAppSettings settings)
        {
            _Db = db;
            _Settings = settings;
        }

        public IEnumerable<NameIdDescriptionModel> GetValues()
        {
            using (var q = _Db.CreateQuery("SELECT Table3_Id, Code, Description FROM SV_Ticket_Userdef_Table3 ORDER BY Description"))
            {
                return q.ExecuteTable().Table.Rows.Cast<DataRow>().Select(r => new NameIdDescriptionModel
                {
                    Id = r.Field<int>("Table3_Id"),
                    Name = r.Field<string>("Code"),
                    Description = r.Field<string>("Description")
                }).ToList();
            }
        }

        public bool ShowUserDef3Dropdown()
        {
            return _Settings.GetBool("ShowUserDef3Dropdown");
        }

        public bool ChangeUserDef3(int ticketId, int table3Id)
        {
            using (var q = _Db.CreateQuery("UPDATE SV_Ticket_Userdef SET Table3_Id = @table3Id WHERE Service_Ticket_Id = @ticketId"))
            {
                q.AddParameter("table3Id", table3Id, DbType.Int32);
                q.AddParameter("ticketId", ticketId, DbType.Int32);
                return (int)q.ExecuteVoid().Result == 1;
            }
        }

        /// <summary>The ticket's Table3_Id as text, or "" when it has no user-defined row.</summary>
        public string GetUserDef3(int ticketId)
        {
            using (var q = _Db.CreateQuery("SELECT Table3_Id FROM SV_Ticket_Userdef WHERE Service_Ticket_Id = @ticketId"))
            {
                q.AddParameter("ticketId", ticketId, DbType.Int32);
                return q.ExecuteScalar().Result.ToStringOrDefault("");
            }
        }
    }
}
