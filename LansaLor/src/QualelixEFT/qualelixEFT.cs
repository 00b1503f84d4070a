/*
 * Tokenizes a customer's credit card or bank account through the IntegraPay or Forte processor
 * chosen when the object is built, and reads a setup flag for the EFT API. A caller first fills
 * the shared card or bank field with a Build method, then calls the matching Tokenize method. That
 * method checks the required fields and dispatches on the processor type to a private method. The
 * private method loads merchant credentials through buildProcessorInfo, which also sets the
 * test-or-production flag, and copies the fields into a new payment object for the processor's
 * TokenizeAccount. Errors inside these methods go to AppErrors.HandleError and come back to the
 * caller as an empty string.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Processors;
using PaymentProcessing.IntegraPay;
using PaymentProcessing.Forte;
using PaymentProcessing.Models.Processors;
using LansaLor.SWSCore;
using PaymentProcessing.Data.Processors;
using MelneRex.Data;

namespace LansaLor.QualelixEFT
{
    /// <summary>
    /// Holds at most one card and one bank account at a time; each Build call replaces the earlier
    /// one, and the Tokenize methods read whatever was built last.
    /// </summary>
    public class ManagePaymentMethods
    {
        /// <summary>
        /// Starts false and is changed only by buildProcessorInfo, from the merchant's TestService
        /// flag. The private tokenize methods read it only after that lookup has succeeded.
        /// </summary>
        private bool _useProdEnv;
        /// <summary>
        /// Fixed for the object's lifetime; it picks the private tokenize method in both public
        /// Tokenize methods and the set of required merchant fields in buildProcessorInfo.
        /// </summary>
        private readonly ProcessorType _paymentProcType;
        private CreditCardInfo _creditCardInfo;
        private BankPaymentInfo _bankPaymentInfo;

        public ManagePaymentMethods(ProcessorType paymentProcType)
        {
            // Points at the test server until a merchant record says otherwise.
            _useProdEnv = false;

            _paymentProcType = paymentProcType;
        }

        /// <summary>
        /// Build bank account data into an instance of the BankPaymentInfo PaymentInfo object
        /// </summary>
        /// <param name="custNumber">Customer number</param>
        /// <param name="acctName">Account holder name</param>
        /// <param name="encryptedCCNumber">Encrypted bank account number</param>
        /// <param name="routingNumber">Bank routing number</param>
        /// <param name="savingsOrChecking">Savings or checking account type</param>
        public void BuildBankPaymentInfo(string custNumber, string acctName, string encryptedCCNumber, string routingNumber, string savingsOrChecking)
        {
            // A new object on each call, so no field from an earlier build is carried over.
            _bankPaymentInfo = new BankPaymentInfo();

            _bankPaymentInfo.CustomerNumber = custNumber;
            _bankPaymentInfo.AccountName = acctName;
            _bankPaymentInfo.EncryptedNumber = encryptedCCNumber;
            _bankPaymentInfo.RoutingNumber = routingNumber;
            _bankPaymentInfo.SavingsOrChecking = savingsOrChecking;
        }


        /// <summary>
        /// Tokenizes the account from the last BuildBankPaymentInfo call. It returns the token, or
        /// an empty string when a field is missing, the processor type is neither IntegraPay nor
        /// Forte, or tokenizing fails.
        /// </summary>
        public string TokenizeCustomerBankAccount()
        {
            try
            {
                // CustomerNumber is not checked here; an empty one is rejected later by
                // buildProcessorInfo.
                if (_bankPaymentInfo == null ||
                    string.IsNullOrEmpty(_bankPaymentInfo.AccountName) ||
                    string.IsNullOrEmpty(_bankPaymentInfo.EncryptedNumber) ||
                    string.IsNullOrEmpty(_bankPaymentInfo.RoutingNumber) ||
                    string.IsNullOrEmpty(_bankPaymentInfo.SavingsOrChecking))
                {
                    // Caught by this method's own catch block; the customer number reads "Unknown"
                    // when nothing was built.
                    throw new Exception(string.Format("Missing required bank account details for tokenization! Customer # {0}", _bankPaymentInfo != null ? _bankPaymentInfo.CustomerNumber : "Unknown"));
                }

                //********IntegraPay.Net**********
                if (_paymentProcType == ProcessorType.IntegraPay)
                {
                    return bankAccountTokenizationIntegraPay(_bankPaymentInfo);
                }

                // Any other processor type falls through to the empty-string return without
                // reporting an error.
                if (_paymentProcType == ProcessorType.Forte)
                {
                    return bankAccountTokenizationForte(_bankPaymentInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown, so the caller sees only the empty return
                // value.
                AppErrors.HandleError(ex);
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Build credit card data into an instance of the CreditCardInfo PaymentInfo object
        /// </summary>
        /// <param name="custNumber">Customer number</param>
        /// <param name="acctName">Account holder name</param>
        /// <param name="expMonth">Card expiration month</param>
        /// <param name="expYear">Card expiration year</param>
        /// <param name="encryptedCCNumber">Encrypted card number</param>
        /// <param name="cardTypeCode">Card type</param>
        public void BuildCreditCardInfo(string custNumber, string acctName, string expMonth, string expYear, string encryptedCCNumber, string cardTypeCode, string billingAddr, string billingZipCode)
        {
            // Card type is stored here but is not one of the fields that TokenizeCustomerCC
            // requires.
            _creditCardInfo = new CreditCardInfo();

            _creditCardInfo.CustomerNumber = custNumber;
            _creditCardInfo.AccountName = acctName;

            _creditCardInfo.ExpirationMonth = expMonth;
            _creditCardInfo.ExpirationYear = expYear;
            _creditCardInfo.EncryptedNumber = encryptedCCNumber;
            _creditCardInfo.CardType = cardTypeCode;
            _creditCardInfo.Address = billingAddr;
            _creditCardInfo.PostalCode = billingZipCode;
        }       

        /// <summary>
        /// After you call the BuildCreditCardInfo() function
        /// you can call this tokenization function to tokenize the credit card data
        /// </summary>
        /// <returns>The credit card token for the encrypted card number if success else empty string</returns>
        public string TokenizeCustomerCC()
        {
            try
            {
                // Unlike the bank check, this requires the billing address and postal code but not
                // the customer number or card type.
                if (_creditCardInfo == null ||
                string.IsNullOrEmpty(_creditCardInfo.AccountName) ||
                string.IsNullOrEmpty(_creditCardInfo.ExpirationMonth) ||
                string.IsNullOrEmpty(_creditCardInfo.ExpirationYear) ||
                string.IsNullOrEmpty(_creditCardInfo.EncryptedNumber) ||
                string.IsNullOrEmpty(_creditCardInfo.Address) ||
                string.IsNullOrEmpty(_creditCardInfo.PostalCode))
                {
                    throw new Exception(string.Format("Missing required credit card details for tokenization! Customer # {0}", _creditCardInfo != null ? _creditCardInfo.CustomerNumber : "Unknown"));
                }

                if (_paymentProcType == ProcessorType.IntegraPay)
                {
                    return creditCardTokenizationIntegraPay(_creditCardInfo);
                }

                if (_paymentProcType == ProcessorType.Forte)
                {
                    return creditCardTokenizationForte(_creditCardInfo);
                }
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
            }
            return string.Empty;
        }

        #region - Private procedures and functions -

        /// <summary>
        /// Build the processor data required for tokenizing the credit card information provided
        /// </summary>
        /// <param name="customerNumber">The customer number</param>
        /// <returns>ProcessorInfo if success else null</returns>
        private ProcessorInfo buildProcessorInfo(string customerNumber)
        {
            // Stays null on any failure, so a null return is the only failure signal for callers.
            // The MerchantInfo found is returned as a ProcessorInfo.
            MerchantInfo mInfo = null;

            try
            {
                if(!string.IsNullOrEmpty(customerNumber))
                {
                    // Looks up the merchant record for this customer in the main database.
                    mInfo = new MerchantHandler(Database.GetConnStrMain()).FetchMerchantInfoForCustomer(customerNumber);
                }
                else { throw new Exception("Missing customer number!"); }

                // Forte needs Login, MerchantId, OrganizationId and SecureKey. Every other
                // processor type needs only Login and SecureKey.
                if (_paymentProcType == ProcessorType.Forte)
                {
                    if (mInfo == null ||
                       string.IsNullOrEmpty(mInfo.Login) ||
                       string.IsNullOrEmpty(mInfo.MerchantId) ||
                       string.IsNullOrEmpty(mInfo.OrganizationId) ||
                       string.IsNullOrEmpty(mInfo.SecureKey))
                    {
                        // Cleared so that an incomplete record is not returned after the catch
                        // block.
                        mInfo = null;
                        throw new Exception(string.Format("Required merchant information not found for the customer number {0}", customerNumber));
                    }
                }
                else
                {
                    if (mInfo == null ||
                       string.IsNullOrEmpty(mInfo.Login) ||
                       string.IsNullOrEmpty(mInfo.SecureKey))
                    {
                        mInfo = null;
                        throw new Exception(string.Format("Required merchant information not found for the customer number {0}", customerNumber));
                    }
                }  
            }
            catch (Exception ex)
            {
                // Logged and swallowed; callers go on to test the result for null.
                AppErrors.HandleError(ex);
            }

            // Set only after a successful lookup, for example TestService true gives _useProdEnv
            // false, which later becomes UseTestServer true.
            if (mInfo != null)
            {
                _useProdEnv = !mInfo.TestService;
            }
            return mInfo;
        }

       

        #region - integraPay -
        private string creditCardTokenizationIntegraPay(CreditCardInfo cc)
        {
            try
            {
                // This has to run before UseTestServer is assigned, because it is what sets
                // _useProdEnv for this merchant.
                ProcessorInfo mInfo = buildProcessorInfo(cc.CustomerNumber);

                if (mInfo == null)
                {
                    throw new Exception(string.Format("Unable to get payment company credentials for customer # {0}!", cc.CustomerNumber));
                }

                // Only these fields go to IntegraPay; customer number and card type are not
                // copied. Address and postal code are joined with a space, so "X" and "Y" become
                // "X Y".
                IPaymentInfo ccInfo = new CreditCardInfo();
                ccInfo.AccountName = cc.AccountName;
                ccInfo.ExpirationMonth = cc.ExpirationMonth;                              
                ccInfo.ExpirationYear = cc.ExpirationYear;
                ccInfo.EncryptedNumber = cc.EncryptedNumber;
                ccInfo.Address = cc.Address + " " + cc.PostalCode;

                IntegraPayProcessor ip = new IntegraPayProcessor();
                ip.ProcessorInfo = mInfo;
                ip.UseTestServer = !_useProdEnv;
                TokenizeResult tknResult = ip.TokenizeAccount(ccInfo);

                // A null result falls through to the empty-string return without any error being
                // reported.
                if (tknResult != null)
                {
                    if (tknResult.IsSuccess)
                    {
                        return tknResult.Paymethod_Token;
                    }
                    else
                    {
                        // Caught by this method's own catch block; the message carries the
                        // encrypted number, the customer number and the processor's message.
                        throw new Exception(string.Format("Failed to tokenize card number {0} for customer # {1}! Response message => {2}", cc.EncryptedNumber, cc.CustomerNumber, tknResult.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
            }

            return string.Empty;
        }

        private string bankAccountTokenizationIntegraPay(BankPaymentInfo bankAcct)
        {
            try
            {
                ProcessorInfo mInfo = buildProcessorInfo(bankAcct.CustomerNumber);

                if (mInfo == null)
                {
                    throw new Exception(string.Format("Unable to get payment company credentials for customer # {0}!", bankAcct.CustomerNumber));
                }

                // Customer number is not copied into the object sent to the processor.
                IPaymentInfo bankInfo = new BankPaymentInfo();
                bankInfo.AccountName = bankAcct.AccountName;
                bankInfo.EncryptedNumber = bankAcct.EncryptedNumber;
                bankInfo.RoutingNumber = bankAcct.RoutingNumber;
                bankInfo.SavingsOrChecking = bankAcct.SavingsOrChecking;

                IntegraPayProcessor ip = new IntegraPayProcessor();
                ip.ProcessorInfo = mInfo;
                ip.UseTestServer = !_useProdEnv;
                TokenizeResult tknResult = ip.TokenizeAccount(bankInfo);

                if (tknResult != null)
                {
                    if (tknResult.IsSuccess)
                    {
                        return tknResult.Paymethod_Token;
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to tokenize bank account {0} for customer # {1}! Response message => {2}", bankAcct.EncryptedNumber, bankAcct.CustomerNumber, tknResult.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
            }

            return string.Empty;
        }

        #endregion //End of integraPay region

        #region - Forte -
        /// <summary>
        /// Follows the same path as the IntegraPay card method, but builds a ForteProcessor
        /// instead.
        /// </summary>
        private string creditCardTokenizationForte(CreditCardInfo cc)
        {

            try
            {
                ProcessorInfo mInfo = buildProcessorInfo(cc.CustomerNumber);

                if (mInfo == null)
                {
                    throw new Exception(string.Format("Unable to get payment company credentials for customer # {0}!", cc.CustomerNumber));
                }

                // Unlike the IntegraPay copy, this one also passes the card type.
                IPaymentInfo ccInfo = new CreditCardInfo();
                ccInfo.CardType = cc.CardType;
                ccInfo.AccountName = cc.AccountName;
                ccInfo.ExpirationMonth = cc.ExpirationMonth;
                ccInfo.ExpirationYear = cc.ExpirationYear;
                ccInfo.EncryptedNumber = cc.EncryptedNumber;
                ccInfo.Address = cc.Address + " " + cc.PostalCode;

                // Unlike the IntegraPay processor, Forte is given the main database connection
                // string.
                ForteProcessor fp = new ForteProcessor(Database.GetConnStrMain());
                fp.ProcessorInfo = mInfo;
                fp.UseTestServer = !_useProdEnv;
                TokenizeResult tknResult = fp.TokenizeAccount(ccInfo);

                if (tknResult != null)
                {
                    if (tknResult.IsSuccess)
                    {
                        return tknResult.Paymethod_Token;
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to tokenize card number {0} for customer # {1}! Response message => {2}", cc.EncryptedNumber, cc.CustomerNumber, tknResult.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
            }

            return string.Empty;
        }


        /// <summary>
        /// Follows the same path as the IntegraPay bank method, but builds a ForteProcessor
        /// instead.
        /// </summary>
        private string bankAccountTokenizationForte(BankPaymentInfo bankAcct)
        {
            try
            {
                ProcessorInfo mInfo = buildProcessorInfo(bankAcct.CustomerNumber);

                if (mInfo == null)
                {
                    throw new Exception(string.Format("Unable to get payment company credentials for customer # {0}!", bankAcct.CustomerNumber));
                }

                IPaymentInfo bankInfo = new BankPaymentInfo();
                bankInfo.AccountName = bankAcct.AccountName;
                bankInfo.EncryptedNumber = bankAcct.EncryptedNumber;
                bankInfo.RoutingNumber = bankAcct.RoutingNumber;
                bankInfo.SavingsOrChecking = bankAcct.SavingsOrChecking;

                ForteProcessor fp = new ForteProcessor(Database.GetConnStrMain());
                fp.ProcessorInfo = mInfo;
                fp.UseTestServer = !_useProdEnv;
                TokenizeResult tknResult = fp.TokenizeAccount(bankInfo);

                if (tknResult != null)
                {
                    if (tknResult.IsSuccess)
                    {
                        return tknResult.Paymethod_Token;
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to tokenize bank account {0} for customer # {1}! Response message => {2}", bankAcct.EncryptedNumber, bankAcct.CustomerNumber, tknResult.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
            }

            return string.Empty;
        }

        #endregion //End of forte region

        #endregion
    }

    public static class QualelixEFTCommon
    {
        /// <summary>
        /// Returns true only when the trimmed, upper-cased Use_EFT_API value is "Y", so " y " gives
        /// true and "N" or "YES" give false. TOP 1 has no ORDER BY, so with several rows any one of
        /// them may be read. An empty table throws, and this method does not catch it.
        /// </summary>
        public static bool CheckCompanyUsingNewEFTAPI()
        {
            bool usingNewEFTAPI = false;

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, (SqlCommand cmd) =>
            {
                cmd.CommandText = "SELECT TOP 1 Use_EFT_API FROM SS_Setup_Modules";
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new Exception("Missing Use_EFT_API information in SS_Setup_Modules! Please contact your system administrator!");
                    }

                    // A DBNull value in the column makes the string cast throw
                    // InvalidCastException.
                    usingNewEFTAPI = ((string)reader["Use_EFT_API"]).Trim().ToUpper() == "Y";
                }
            });

            return usingNewEFTAPI;
        }
    }
}
