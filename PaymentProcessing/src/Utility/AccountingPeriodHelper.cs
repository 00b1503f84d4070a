/*
 * Checks whether the accounting period covering the current local time is open for a user, through
 * GeneralDataService. Separately, it shows a warning dialog for the closed case.
 */
using MelneRex.DalroNia;
using PaymentProcessing.DataServices;
using PaymentProcessing.Properties;
using System;
using System.Windows.Forms;

namespace PaymentProcessing.Utility
{
    public static class AccountingPeriodHelper
    {
        public static bool IsAccountingPeriodOpen(IQualelixConnectionFactory db, int userId)
        {
            var gds = new GeneralDataService(db);
            var result = gds.IsAccountingPeriodOpen(DateTime.Now, userId);
            return result;
        }

        public static void ShowAccountingPeriodClosedMessage()
        {
            // The OK-only dialog blocks until the user dismisses it. Its text and caption come
            // from the project resources.
            MessageBox.Show(Resources.AccountingPeriodClosedMessage, Resources.AccountingPeriodClosedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
