/*
 * Declares general lookups: application settings, a new-processing flag, accounting-period
 * openness per date and user, and user access rights.
 */
using PaymentProcessing.Models.Miscellaneous;
using System;

namespace PaymentProcessing.DataServices
{
    public interface IGeneralDataService
    {
        ApplicationSettings GetApplicationSettings();

        bool UseNewPaymentProcessing();

        bool IsAccountingPeriodOpen(DateTime date, int userId);

        bool GetUserAccessRight(int userId, int userAccessRightIndex);
    }
}
