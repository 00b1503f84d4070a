/*
 * Reads customer credit memos through a connection factory, built either from a supplied factory
 * or from a connection string. GetCustCreditMemos runs SEFT_Get_Customer_Credits and maps the rows
 * with CreditMemo.ReadCreditMemos. The single-memo lookup reuses that full list and filters it in
 * memory.
 */
using MelneRex.Data;
using MelneRex.DalroNia;
using PaymentProcessing.Models.Refunds;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PaymentProcessing.Data.Refunds
{
    /// <summary>
    /// Provides the data access to the Refunds functions
    /// </summary>
    public class RefundsHandler
    {
        readonly IQualelixConnectionFactory _db;

        #region constructor(s)

        /// <summary>
        /// A null factory throws rather than leaving _db unset.
        /// </summary>
        public RefundsHandler(IQualelixConnectionFactory db)
        {
            if (db != null)
                _db = db;
            else
                throw new ArgumentNullException("Qualelix Connection Factory parameter is null!");
        }

        /// <summary>
        /// Null or empty strings throw; a whitespace-only string is accepted.
        /// </summary>
        public RefundsHandler(string connectionString)
        {
            if (!string.IsNullOrEmpty(connectionString))
                _db = new QualelixConnectionFactory(connectionString);
            else
                throw new ArgumentNullException("Connection String Parameter is null or empty!");
        }
        #endregion

        #region public methods
        /// <summary>
        /// Gets a list of the customers' credit memos
        /// </summary>
        public IList<CreditMemo> GetCustCreditMemos(string custNumber)
        {
            using (var cmd = _db.CreateQuery("SEFT_Get_Customer_Credits", CommandType.StoredProcedure))
            {
                cmd.AddParameter("@customerNumber", custNumber, DbType.String, ParameterDirection.Input);
                using (var reader = cmd.ExecuteReader())
                {
                    return CreditMemo.ReadCreditMemos(reader);
                }
            }
        }

        /// <summary>
        /// Loads all of the customer's memos and returns the first whose CreditNumber matches, or
        /// null when none does. For example, memos 101 and 102 with creditNumber 102 returns the
        /// second memo.
        /// </summary>
        public CreditMemo GetCustustomerCreditMemo(string custNumber, int creditNumber)
        {
            var resultList = GetCustCreditMemos(custNumber).Where(i => i.CreditNumber == creditNumber).ToList();
            if (resultList.Count() > 0)
                return resultList[0];
            else
                return null;
        }

        #endregion
    }
}
