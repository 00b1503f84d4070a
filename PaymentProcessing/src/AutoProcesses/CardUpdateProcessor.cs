/*
 * Fetches the card updates that a merchant's payment processor reports since the last run and
 * writes each one into the stored credit card records, then saves the new run date on the
 * merchant. Run builds its handlers and the processor from the connection string and the merchant
 * info. Any exception is logged and emailed rather than thrown, and a completion entry is logged
 * in every case.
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
    public class CardUpdateProcessor
    {
        private readonly IQualelixConnectionFactory _db;

        public CardUpdateProcessor(IQualelixConnectionFactory db)
        {
            _db = db;
        }

        public void Run(MerchantInfo merchantInfo)
        {
            try
            {
                ServiceLogHelper.Add(_db, "Running Card Update services process......");

                var merchantHandler = new MerchantHandler(_db.ConnectionString);
                var ccHandler = new CreditCardHandler(_db.ConnectionString);
                PaymentProcessor processor = MerchantHandler.CreateProcessor(merchantInfo);

                // Nothing is fetched unless the processor supports the service and the last run is
                // before today, so this runs at most once per calendar day. For example, a last
                // run of yesterday gives a window from yesterday to today.
                if (processor.SupportsCardUpdateService && merchantInfo.UpdateServiceLastRun < DateTime.Today)
                {
                    // Today is read once, so the date saved on the merchant is the same end date
                    // that was sent to the processor, even if the run crosses midnight.
                    var windowEnd = DateTime.Today;
                    var updatedCards = processor.GetUpdatedCards(merchantInfo.UpdateServiceLastRun, windowEnd);
                    foreach (var updated in updatedCards)
                        ccHandler.Update(updated);
                    // The window end is saved only after every card has been updated, so a failure
                    // partway repeats the same window on the next run.
                    merchantInfo.UpdateServiceLastRun = windowEnd;
                    merchantHandler.Update(merchantInfo);
                }
            }
            catch (Exception e)
            {
                const string errorMessage = "Unexpected error in CardUpdateProcess Run() method. ";
                // The exception itself reaches only the emailed report; the service log gets a
                // fixed message with the error flag set.
                ServiceLogHelper.Add(_db, errorMessage, true);

                QualelixEftExceptions.TryEmailError(e);
            }
            finally
            {
                ServiceLogHelper.Add(_db, "Running Card Update services process.....DONE.");
            }
        }
    }
}
