/*
 * Reads general ledger accounts and category codes through stored procedures run on queries from
 * the injected connection factory. Each method maps reader rows into model objects. On any
 * exception it hands the error to QualelixEftExceptions.TryEmailError and returns null, so callers
 * must tell null (failure) apart from an empty list (no rows).
 */
using System;
using System.Collections.Generic;
using System.Data;
using PaymentProcessing.Models;
using PaymentProcessing.Models.GeneralLedger;
using System.Data.SqlClient;
using MelneRex.Data;
using MelneRex.DalroNia;
using PaymentProcessing.Processors.Exceptions;

namespace PaymentProcessing.Data.GeneralLedger
{
    /// <summary>
    /// Handles all account processing methods.
    /// </summary>
    public class AccountHandler
    {
        /// <summary>
        /// This is the connection factory supplied by the caller, and each method creates and
        /// disposes one query from it.
        /// </summary>
        IQualelixConnectionFactory _db;

        /// <summary>
        /// Initializes the <see cref="AccountHandler"/> class.
        /// </summary>
        public AccountHandler(IQualelixConnectionFactory db)
        {
            _db = db;
        }


        /// <summary>
        /// Gets the gl accounts.
        /// </summary>
        /// <returns></returns>
        public IList<Account> GetGLAccounts()
        {
            try
            {
                using (IQuery query = _db.CreateQuery("SEFT_Get_GLAccounts",
                       CommandType.StoredProcedure))
                {
                    // The reader and the query are disposed only after ReadGLAccounts has consumed
                    // every row.
                    using (var reader = query.ExecuteReader())
                        return ReadGLAccounts(reader);
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the category codes.
        /// </summary>
        /// <param name="includeInactive">if set to <c>true</c> [include inactive].</param>
        /// <returns></returns>
        public IList<LookupItem> GetCategoryCodes(bool includeInactive = false)
        {
            try
            {
                using (IQuery query = _db.CreateQuery("SEFT_Get_CategoryCodes",
                       CommandType.StoredProcedure))
                {
                    // The boolean is turned into a string by AsNorY and sent as a string parameter
                    // named IncludeInactive.
                    query.AddParameter("IncludeInactive", includeInactive.AsNorY(), DbType.String, ParameterDirection.Input);
                    using (var reader = query.ExecuteReader())
                    {
                        var result = new List<LookupItem>();
                        while (reader.Read())
                        {
                            LookupItem item = new LookupItem();
                            // A null category id becomes 1, whereas a null account id in
                            // ReadGLAccounts becomes 0.
                            item.Id = reader.ReadInt("Category_Id") ?? 1;
                            // Null code or description values are replaced with empty strings.
                            item.Code = reader.ReadString("Category_Code", string.Empty);
                            item.Description = reader.ReadString("Description", string.Empty);
                            result.Add(item);
                        }
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            return null;
        }


        /// <summary>
        /// Walks the reader to its end, building one Account per row, so an empty result set gives
        /// an empty list, not null.
        /// </summary>
        static IList<Account> ReadGLAccounts(IDataReader reader)
        {
            IList<Account> result = new List<Account>();
            while (reader.Read())
            {
                var item = new Models.GeneralLedger.Account();
                item.Id = reader.ReadInt("Account_Id") ?? 0;
                item.Code = reader.ReadString("Account_Code", string.Empty);
                item.Description = reader.ReadString("Description", string.Empty);
                // The account type is kept as the raw type code string.
                item.AccountType = reader.ReadString("Account_Type_Code", string.Empty);
                result.Add(item);
            }
            return result;
        }


    } // end class
} // end namespace
