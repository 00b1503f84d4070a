/*
 * Reads and updates customer data through stored procedures, using a connection factory supplied
 * at construction. Each public method creates a query from the factory, adds input parameters and
 * runs it, then turns the reader rows into model objects, either inline or through a private
 * static reader method. The read methods catch any exception, pass it to TryEmailError and return
 * null, so callers must treat null as a failed lookup. The update method rethrows instead. The
 * factory in _db is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Customers;
using PaymentProcessing.Models.Payments;
using System.Data.SqlClient;
using MelneRex;
using MelneRex.Data;
using MelneRex.DalroNia;
using PaymentProcessing.Processors.Exceptions;

namespace PaymentProcessing.Data.Customers
{
    using PaymentProcessing.Extensions;

    /// <summary>
    /// Customer handler class.
    /// </summary>
    public class CustomerHandler
    {
        /// <summary>
        /// Set once by the constructor and never null afterwards; every method creates its queries
        /// from it.
        /// </summary>
        IQualelixConnectionFactory _db;

        /// <summary>
        /// Initializes the <see cref="CustomerHandler"/> class.
        /// </summary>
        public CustomerHandler(IQualelixConnectionFactory db)
        {
            // A null factory is rejected here, so the methods can use _db without their own null
            // checks.
            if (db == null)
                throw new QualelixEftException("Usage: Passed connection factory was null");
            _db = db;
        }

        /// <summary>
        /// Gets the customer info.
        /// </summary>
        public Customer GetCustomerInfo(string customerNumber)
        {
            try
            {
                // The using blocks dispose of the reader and the query even when the return
                // happens inside them.
                using (IQuery query = _db.CreateQuery("SEFT_Get_CustomerInfo",
                    CommandType.StoredProcedure))
                {
                    query.AddParameter("@CustNumber", customerNumber, DbType.String, ParameterDirection.Input);
                    using (var reader = query.ExecuteReader())
                        return ReadCustomerInfo(reader);
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            // Reached only after a caught exception. ReadCustomerInfo also returns null when no
            // row matches, so null can mean either a failure or a missing customer.
            return null;
        }

        /// <summary>
        /// Gets the customer invoices.
        /// </summary>
        public IList<InvoicePayment> GetCustomerInvoices(string customerNumber)
        {
            try
            {
                using (var query = _db.CreateQuery("SEFT_Get_Customer_Invoices", CommandType.StoredProcedure))
                {
                    query.AddParameter("CustNumber", customerNumber, DbType.String, ParameterDirection.Input);
                    using (var reader = query.ExecuteReader())
                        return InvoicePayment.ReadCustomerInvoices(reader);
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            // Reached only when the query or the row mapping threw. Whatever ReadCustomerInvoices
            // returns is passed through unchanged.
            return null;
        }

        /// <summary>
        /// Gets the invoices for transaction.
        /// </summary>
        /// <param name="achId">The ACH identifier.</param>
        /// <returns></returns>
        public IList<InvoicePayment> GetInvoicesForTransaction(int achId)
        {
            // Created before the query runs, so a transaction with no invoice rows returns an
            // empty list rather than null.
            var result = new List<InvoicePayment>();
            try
            {
                using (var query = _db.CreateQuery("SEFT_Get_InvoicesForTransaction", CommandType.StoredProcedure))
                {
                    query.AddParameter("achId", achId, DbType.Int32, ParameterDirection.Input);
                    using (var reader = query.ExecuteReader())
                        while (reader.Read())
                        {
                            InvoicePayment item = new InvoicePayment();
                            // A null from ReadInt becomes 0, so a row without an id or number
                            // still yields an item with 0 in those fields.
                            item.Id = reader.ReadInt("Invoice_Id") ?? 0;
                            item.InvoiceNumber = reader.ReadInt("Invoice_Number") ?? 0;
                            // A missing date becomes DateTime.MinValue rather than leaving the
                            // item without a date.
                            item.InvoiceDate = reader.ReadDate("Invoice_Date") ?? default(DateTime);
                            // Math.Round defaults to banker's rounding at two places, so 12.345
                            // becomes 12.34 and 12.355 becomes 12.36.
                            item.NetDue = Math.Round(reader.ReadDecimal("Net_Due") ?? 0, 2);
                            item.InvoiceDescription = reader.ReadString("Description", string.Empty);
                            item.InvoiceAmount = Math.Round(reader.ReadDecimal("Amount") ?? 0, 2);
                            result.Add(item);
                        }
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
                // Any rows already read are discarded, so the caller gets null rather than a
                // partial list.
                return null;
            }
            return result;
        }

        #region Private Methods

        /// <summary>
        /// Maps only the first row; any further rows in the result are ignored.
        /// </summary>
        static Customer ReadCustomerInfo(IDataReader reader)
        {
            // Returns null when the procedure yields no rows, for example an unknown customer
            // number.
            if (!reader.Read())
                return null;

            // Missing string columns become empty strings, so callers can use these fields without
            // null checks. A missing Country_Id becomes 0.
            Customer item = new Customer
            {
                BusinessName = reader.ReadString("Business_Name", string.Empty),
                Address1 = reader.ReadString("Address_1", string.Empty),
                Address2 = reader.ReadString("Address_2", string.Empty),
                Ge1Description = reader.ReadString("GE1_Description", string.Empty),
                Ge2Short = reader.ReadString("GE2_Short", string.Empty),
                Ge3Description = reader.ReadString("GE3_Description", string.Empty),
                CountryId = reader.ReadInt("Country_Id") ?? 0,
                Phone1 = reader.ReadString("Phone_1", string.Empty),
                PrintCycleInvoices = reader.ReadString("Print_Cycle_Invoices", string.Empty),
            };
            return item;
        }

        /// <summary>
        /// Gets the customer billing addresses.
        /// </summary>
        public IList<BillingAddress> GetBillingAddresses(string customerNumber)
        {
            try
            {
                using (IQuery query = _db.CreateQuery("SEFT_CustBillingAddr",
                    CommandType.StoredProcedure))
                {
                    query.AddParameter("@CustNum ", customerNumber, DbType.String, ParameterDirection.Input);
                    using (IDataReader reader = query.ExecuteReader())
                        return ReadBillingAddresses(reader);
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            return null;
        }

        /// <summary>
        /// Reads the Billing Address.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private static IList<BillingAddress> ReadBillingAddresses(IDataReader reader)
        {
            // Stays empty when the reader has no rows, so an empty list means no addresses, while
            // null from GetBillingAddresses means an error.
            IList<BillingAddress> result = new List<BillingAddress>();
            while (reader.Read())
            {
                var item = new BillingAddress
                {
                    BillingAddressId = reader.ReadInt("Customer_Bill_Id") ?? 0,
                    BusinessName = reader.ReadString("Business_Name", string.Empty),
                    Address1 = reader.ReadString("Address_1", string.Empty),
                    Address2 = reader.ReadString("Address_2", string.Empty),
                    Ge1Description = reader.ReadString("GE1_Description", string.Empty),
                    Ge2Short = reader.ReadString("GE2_Short", string.Empty),
                    Ge3Description = reader.ReadString("GE3_Description", string.Empty),
                };
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Updates the customer print cycle invoice.
        /// </summary>
        public void UpdateCustomerPrintCycleInvoice(string customerNumber, bool printCycleInvoice)
        {
            try
            {
                using (IQuery query = _db.CreateQuery("SEFT_Customer_UpdatePrintCycleInvoice",
                    CommandType.StoredProcedure))
                {
                    query.AddParameter("@CustNumber", customerNumber, DbType.String, ParameterDirection.Input);
                    // The flag is stored as "Y" or "N", the same text that ReadCustomerInfo reads
                    // back into PrintCycleInvoices.
                    query.AddParameter("@Print_Cycle_Invoices", printCycleInvoice ? "Y" : "N", DbType.String, ParameterDirection.Input);
                    query.ExecuteVoid();
                }
            }
            catch (Exception ex)
            {
                // The error is mailed and then passed on, so the caller knows the flag was not saved.
                QualelixEftExceptions.TryEmailError(ex);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        #endregion

    } // end class
} // end namespace
