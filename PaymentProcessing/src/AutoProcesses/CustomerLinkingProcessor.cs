/*
 * For processors that hold customer records, handles one unlinked customer at a time for the
 * merchant and token scope. Each customer is created at the processor from its primary billing
 * address, the returned token is stored, and each of the customer's stored payment tokens is
 * linked to it. The loop ends when the handler returns no more customers or a creation fails.
 * Errors are logged and emailed rather than thrown, and a completion entry is logged either way.
 */
using System;
using MelneRex.DalroNia;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Utility.Logging;

namespace PaymentProcessing.AutoProcesses
{
    public class CustomerLinkingProcessor
    {
        private readonly IQualelixConnectionFactory _db;

        public CustomerLinkingProcessor(IQualelixConnectionFactory db)
        {
            _db = db;
        }

        public void Run(MerchantInfo merchantInfo)
        {
            try
            {
                ServiceLogHelper.Add(_db, "Running Customer/paymethod linking process......");

                var merchantHandler = new MerchantHandler(_db.ConnectionString);
                PaymentProcessor processor = MerchantHandler.CreateProcessor(merchantInfo);

                if (processor.SupportsCustomer)
                {
                    var customerHandler = new CustomerBillingHandler(_db.ConnectionString);

                    // The cursor is not a position in a list: each pass asks the handler again.
                    // The loop only moves on because storing the token changes what the next
                    // lookup returns.
                    string custnoCursor = null;
                    do
                    {
                        custnoCursor = customerHandler.GetUnlinkedCustomer(processor.ProcessorInfo.MerchantId, processor.CustomerTokenScope);
                        if (custnoCursor == null)
                            break;
                        IBillingAddress billing = customerHandler.GetPrimaryBilling(custnoCursor);
                        // A failed customer creation leaves the customer unlinked and ends the
                        // pass, since the lookup would return that same customer again.
                        TokenizeResult result = processor.CreateCustomer(custnoCursor, billing);

                        string paymethodToken = result.Paymethod_Token;
                        if (result.IsSuccess)
                        {
                            // The customer token is saved before any payment token is linked. If a
                            // link call throws, control jumps to the catch and the whole run ends
                            // with that token already saved.
                            customerHandler.SetCustomerToken(custnoCursor, processor.CustomerTokenScope, paymethodToken);
                            foreach (string tokenId in customerHandler.GetPaymentTokens(custnoCursor, processor.CustomerTokenScope))
                            {
                                processor.LinkCustomerAccount(paymethodToken, tokenId);
                            }
                        }
                        else break;

                    } while (custnoCursor != null);


                }
            }
            catch (Exception e)
            {
                const string errorMessage = "Unexpected error in CustomerLinkingProcessor Run() method. ";
                ServiceLogHelper.Add(_db, errorMessage, true);

                QualelixEftExceptions.TryEmailError(e);
            }
            finally
            {
                ServiceLogHelper.Add(_db, "Running Customer/paymethod linking process.....DONE.");
            }
        }
    }
}
