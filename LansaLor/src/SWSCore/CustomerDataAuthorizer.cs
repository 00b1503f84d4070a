using System.Data;
using System.Linq;
using MelneRex.Data;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Decides whose invoices and tickets a web account may see: those of the customer the account
    /// is signed in as and, when that customer is a master account, those of every customer under
    /// that master account.
    /// </summary>
    public class CustomerDataAuthorizer : ICustomerDataAuthorizer
    {
        private readonly ILansaLorDbConnectionFactory _Db;

        public CustomerDataAuthorizer(ILansaLorDbConnectionFactory db)
        {
            _Db = db;
        }

        /// <summary>
        /// The customer itself and, for a master account's customer, the customers under it
        /// (Customer_Id, Customer_Number).
        /// </summary>
        public DataTable GetAssociatedAccounts(int customerId)
        {
            using (var q = _Db.CreateQuery(_queryAssociatedAccounts))
            {
                q.AddParameter("customerId", customerId, DbType.Int32);
                return q.ExecuteTable().Table;
            }
        }

        public bool CanViewTicket(int accountId, int ticketNumber)
        {
            return _CanView(accountId, "SELECT Customer_Id FROM SV_Service_Ticket WHERE Ticket_Number = @number", ticketNumber);
        }

        public bool CanViewInvoice(int accountId, int invoiceNumber)
        {
            return _CanView(accountId, "SELECT Customer_Id FROM AR_Invoice WHERE Invoice_Number = @number", invoiceNumber);
        }

        private bool _CanView(int accountId, string ownerQuery, int number)
        {
            object owner, accountCustomer;
            using (var q = _Db.CreateQuery(ownerQuery))
            {
                q.AddParameter("number", number, DbType.Int32);
                owner = q.ExecuteScalar().Result;
            }
            using (var q = _Db.CreateQuery("SELECT Customer_Id FROM WS_Account WHERE Account_Id = @accountId"))
            {
                q.AddParameter("accountId", accountId, DbType.Int32);
                accountCustomer = q.ExecuteScalar().Result;
            }
            if (owner == null || owner == System.DBNull.Value || accountCustomer == null || accountCustomer == System.DBNull.Value)
                return false;

            return GetAssociatedAccounts((int)accountCustomer).Rows.Cast<DataRow>()
                .Any(r => r.Field<int>("Customer_Id") == (int)owner);
        }

        const string _queryAssociatedAccounts = @"SELECT cu.Customer_Id, cu.Customer_Number FROM AR_Customer cu WHERE cu.Customer_Id = @customerId
UNION
SELECT cu.Customer_Id, cu.Customer_Number FROM AR_Customer cu INNER JOIN AR_Master_Account ma ON ma.Master_Account_Id = cu.Master_Account_Id
WHERE ma.Customer_Id = @customerId AND ma.Master_Account_Id <> 1";
    }
}
