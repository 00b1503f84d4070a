/*
 * Reads ACH reference data (response codes, banks and payment methods) from stored procedures
 * through the injected connection factory, and can insert a new bank. Each read opens a query,
 * walks the reader row by row into model objects, and disposes reader and query through nested
 * using blocks. The three public read methods catch every exception and hand it to TryEmailError.
 * After that, GetResponseCodes returns its list, while GetBankList and GetPaymentMethods return
 * null. AddBankToList has no catch, so its errors reach the caller.
 */
namespace PaymentProcessing.Data.ACHMetaData
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using MelneRex.Data;
    using MelneRex.DalroNia;
    using Models.ACHMetaData;
    using Models.Processors;
    using PaymentProcessing.Processors;
    using PaymentProcessing.Processors.Exceptions;

    public class ACHMetadataHandler
    {
        /// <summary>
        /// Set once by the constructor without a null check; every query in this class is created
        /// from it.
        /// </summary>
        private readonly IQualelixConnectionFactory _db;

        public ACHMetadataHandler(IQualelixConnectionFactory db)
        {
            _db = db;
        }

        /// <summary>
        /// Each known processor type has its own stored procedure, and any other value throws a
        /// usage exception. That throw happens inside the try, so it is caught below and the caller
        /// gets an empty list instead of an error.
        /// </summary>
        public IList<ResponseCode> GetResponseCodes(ProcessorType type)
        {
            // Declared before the try so that after a failure the method returns an empty list, or
            // whatever rows were read before the failure.
            var codes = new List<ResponseCode>();
            try
            {
                string procedure;
                switch (type)
                {
                    case ProcessorType.Ach:
                        procedure = "SEFT_Get_ACH_ResponseCodes";
                        break;
                    case ProcessorType.IntegraPay:
                        procedure = "SEFT_Get_ACH_IntegraPay_ResponseCodes";
                        break;
                    default:
                        throw new QualelixEftException("Usage: Unknown Processor Type " + type);
                }
                using (var query = _db.CreateQuery(procedure, CommandType.StoredProcedure))
                {
                    using (var reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var code = new ResponseCode
                            {
                                Code = reader.ReadString("Code"),
                                Name = reader.ReadString("Name"),
                                Description = reader.ReadString("Description"),
                            };
                            codes.Add(code);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed; control falls through to return codes
                // as it stands.
                QualelixEftExceptions.TryEmailError(ex);
            }
            return codes;
        }

        /// <summary>
        /// Reads every row from Bank_Get and then filters in memory. Unless includeNonCustBanks is
        /// true, only banks whose Customer_Bank is exactly "Y" are kept, so "y" or null is dropped.
        /// For example, rows flagged Y, N, Y give two banks by default and three when the flag is
        /// true.
        /// </summary>
        public IList<Bank> GetBankList(bool includeNonCustBanks = false)
        {
            try
            {
                using (var query = _db.CreateQuery("Bank_Get", CommandType.StoredProcedure))
                {
                    using (var reader = query.ExecuteReader())
                    {
                        var banks = new List<Bank>();
                        while (reader.Read())
                        {
                            var item = new Bank
                            {
                                BankId = reader.ReadInt("Bank_Id") ?? 0,
                                Code = reader.ReadString("Code"),
                                Description = reader.ReadString("Description"),
                                RoutingNumber = reader.ReadString("Routing_Number"),
                                CustomerBank = reader.ReadString("Customer_Bank"),
                            };
                            banks.Add(item);
                        }
                        // A successful read returns here even with zero rows, giving an empty
                        // list.
                        return includeNonCustBanks ? banks : banks.Where(x => x.CustomerBank == "Y").ToList();
                    }
                }
            }
            catch (Exception e)
            {
                QualelixEftExceptions.TryEmailError(e);
            }
            // Reached only after a caught exception.
            return null;
        }

        /// <summary>
        /// Sends fixed values for account code, check form and base currency ("1") and next check
        /// (0); only code, description, routing number and customer-bank flag come from newBank. A
        /// null newBank throws when its properties are read, and no exception is caught here.
        /// </summary>
        public int AddBankToList(Bank newBank)
        {
            using (IQuery query = _db.CreateQuery("Bank_Add", CommandType.StoredProcedure))
            {
                query.AddParameter("bank_code", newBank.Code, DbType.String);
                query.AddParameter("description", newBank.Description, DbType.String);
                query.AddParameter("routing_number", newBank.RoutingNumber, DbType.String);
                query.AddParameter("account_code", "1", DbType.String);
                query.AddParameter("next_check", 0, DbType.Int32);
                query.AddParameter("customerbank", newBank.CustomerBank, DbType.String);
                query.AddParameter("check_form", "1", DbType.String);
                query.AddParameter("base_currency", "1", DbType.String);
                // The procedure fills this output parameter; its value is readable only after
                // ExecuteVoid returns.
                query.AddParameter("bank_id", 0, DbType.Int32, ParameterDirection.Output);
                {
                    query.ExecuteVoid();
                    // The cast requires the query's parameters to be SqlClient parameters,
                    // otherwise it throws; Convert.ToInt32 then turns the returned object into the
                    // new id.
                    return Convert.ToInt32(((System.Data.SqlClient.SqlParameter)query.Parameters["bank_id"]).Value);
                }
            }
        }

        /// <summary>
        /// includeInactive goes to the procedure as a string produced by AsNorY. Row mapping is
        /// delegated to ReadPaymentMethods, and null is returned only on a caught exception.
        /// </summary>
        public IList<PaymentMethod> GetPaymentMethods(bool includeInactive = false)
        {
            try
            {
                using (var query = _db.CreateQuery("SEFT_Get_PaytmentMethods", CommandType.StoredProcedure))
                {
                    query.AddParameter("IncludeInactive", includeInactive.AsNorY(), DbType.String);
                    using (var reader = query.ExecuteReader())
                    {
                        return ReadPaymentMethods(reader);
                    }
                }
            }
            catch (Exception e)
            {
                QualelixEftExceptions.TryEmailError(e);
            }
            return null;
        }

        /// <summary>
        /// Maps Code, Name and Description into response codes, reading the reader to its end; the
        /// caller keeps ownership of the reader.
        /// </summary>
        private static IList<ResponseCode> ReadACHResponseCodes(IDataReader reader)
        {
            var list = new List<ResponseCode>();
            while (reader.Read())
            {
                var code = new ResponseCode
                {
                    Code = reader.ReadString("Code"),
                    Name = reader.ReadString("Name"),
                    Description = reader.ReadString("Description"),
                };
                list.Add(code);
            }
            return list;
        }

        /// <summary>
        /// Reads to the end of the reader without disposing it; a null Payment_Method_Id becomes 0.
        /// </summary>
        private static IList<PaymentMethod> ReadPaymentMethods(IDataReader reader)
        {
            IList<PaymentMethod> methods = new List<PaymentMethod>();
            while (reader.Read())
            {
                var code = new PaymentMethod
                {
                    PaymentMethodId = reader.ReadInt("Payment_Method_Id") ?? 0,
                    PaymentMethodCode = reader.ReadString("Payment_Method_Code"),
                    Description = reader.ReadString("Description"),
                };
                methods.Add(code);
            }
            return methods;
        }
    }
}
