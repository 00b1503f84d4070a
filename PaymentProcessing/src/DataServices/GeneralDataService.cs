/*
 * Reads application-wide settings and checks: automation flags, whether the newer payment
 * processing is switched on, and whether an accounting period is open for a user. Failures lean
 * toward "off": settings fall back to a default object and the boolean checks return false. For
 * periods in status "R", IsAccountingPeriodOpen delegates to GetUserAccessRight.
 */
namespace PaymentProcessing.DataServices
{
    using System;
    using System.Data;
    using MelneRex.DalroNia;
    using Extensions;
    using Models.Miscellaneous;
    using Processors.Exceptions;
    using Properties;

    public class GeneralDataService : DataService, IGeneralDataService
    {
        public GeneralDataService(string connectionString) : base(connectionString)
        {
        }

        public GeneralDataService(IQualelixConnectionFactory db) : base(db)
        {
        }

        public GeneralDataService(int companyId, string companyName, string serverName, string databaseName, string documentServerName, string applicationName)
            : base(companyId, companyName, serverName, databaseName, documentServerName, applicationName)
        {
        }

        /// <summary>
        /// Each flag is true only when its column is exactly "Y"; null values fall back to "N" or
        /// empty and so read as false. LastModifiedUserCode falls back to "N".
        /// </summary>
        public ApplicationSettings GetApplicationSettings()
        {
            try
            {
                using (var q = Db.CreateQuery("SEFT_Application_Settings_Get", CommandType.StoredProcedure))
                {
                    using (var reader = q.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new ApplicationSettings
                            {
                                AutomateSubmitTransactions = (reader.ReadString("Automate_Submit_Trans", "N") == "Y"),
                                AutomatePostTransactions = (reader.ReadString("Automate_Post_Trans", "N") == "Y"),
                                AutomatePreviouslyFundedPostTransactions = (reader.ReadString("Automate_Previously_Funded_Post_Trans", "") == "Y"),
                                LastModifiedUserCode = reader.ReadString("LastUpdatedUserCode", "N"),
                            };
                        }

                        // Default to no automation due to not being able to read from database.
                        return new ApplicationSettings();
                    }
                }
            }
            catch (Exception)
            {
                // Default to no automation due to not being able to read from database.
                return new ApplicationSettings();
            }
        }

        /// <summary>
        /// True only when the first row's Use_EFT_API is exactly "Y". No row, any other value or
        /// any exception gives false, and errors here are not reported.
        /// </summary>
        public bool UseNewPaymentProcessing()
        {
            try
            {
                using (var q = Db.CreateQuery("select Use_EFT_API from SS_Setup_Modules", CommandType.Text))
                {
                    using (var reader = q.ExecuteReader())
                    {
                        return reader.Read() && (reader.ReadString("Use_EFT_API", "") == "Y");
                    }
                }
            }
            catch (Exception) {  }
            return false;
        }

        /// <summary>
        /// Finds the period containing the date with the time of day dropped. "O" gives true, "C"
        /// gives false, and a null status is read as "C". "R" defers to the user's right, whose
        /// index is parsed from the UserAccessReopenedPeriod resource. Any other status, no
        /// matching period or an error gives false.
        /// </summary>
        public bool IsAccountingPeriodOpen(DateTime date, int userId)
        {
            try
            {
                using (var query = Db.CreateQuery("select Status from GL_Accounting_Period where Start_Date <= @d and End_Date >= @d", CommandType.Text))
                {
                    query.AddParameter("@d", date.Date, DbType.DateTime);
                    using (var reader = query.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var s = reader.ReadString("Status", "C");
                            switch (s)
                            {
                                case "O":
                                    return true;
                                case "C":
                                    return false;
                                case "R":
                                    // int.Parse throws if the resource is not an integer; that
                                    // exception is caught below and yields false.
                                    return GetUserAccessRight(userId, int.Parse(Resources.UserAccessReopenedPeriod));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
            }
            return false;
        }

        /// <summary>
        /// Grants access only when the procedure's return value equals 1. Any exception is reported
        /// and gives false.
        /// </summary>
        public bool GetUserAccessRight(int userId, int userAccessRightIndex)
        {
            try
            {
                using (var query = Db.CreateQuery("CS_TP_UserAccessRight", CommandType.StoredProcedure))
                {
                    query.AddParameter("@userId", userId, DbType.Int32);
                    query.AddParameter("@accessIndex", userAccessRightIndex, DbType.Int32);
                    query.AddParameter("@hasAccess", false, DbType.Byte, ParameterDirection.Output);

                    query.ExecuteScalar();
                    return query.Result.ReturnValue == 1;
                }
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex);
                return false;
            }
        }
    }
}
