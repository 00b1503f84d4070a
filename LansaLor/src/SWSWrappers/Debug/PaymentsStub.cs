/*
 * Stands in for the payments service when debugging. Only FetchAccounts and GetCardTypes return
 * anything. FetchAccounts builds an in-memory table of eight fake accounts, and GetCardTypes
 * forwards to the Payments type obtained from the StructureMap container. Adding cards, making
 * payments and FetchView all throw NotImplementedException, so any caller exercising those paths
 * needs the real implementation.
 */
using Authentication;
using LansaLor.SWSBill;
using StructureMap;
using System;
using System.Collections;
using System.Data;

namespace LansaLor.SWSWrappers.Debug
{
    public class PaymentsStub : IPayments
    {
        /// <summary>
        /// Throws for every input; no card is stored and no trace or id is returned.
        /// </summary>
        public string AddCreditCard(string traceCode, string cardNumber, string cardType, string accountName,
            string expMonth, string expYear, string billAdress, string billPostal, bool autoUse,
            string customerNumber, string userTrace, string usercode, int customerId)
        {
            throw new NotImplementedException();
        }
        public PaymentResult MakePaymentCard(int cardId, InvoiceItem[] invoiceItems,
            decimal totalAmount, bool autoProcess, IAppUser u)
        {
            throw new NotImplementedException();
        }
        public PaymentResult MakePaymentBank(int bankId, InvoiceItem[] invoiceItems,
            decimal totalAmount, bool autoProcess, IAppUser u)
        {
            throw new NotImplementedException();
        }
        public DataTable FetchAccounts(string viewName, string customerNumber = "", string orderBy = "", string filter = "", bool showDisableType = false)
        {
            // Only CustomerCreditCards and CustomerBanks return data, and both return the same
            // table. Any other name, compared case-sensitively, returns null, so callers must
            // check for null. The customer number, ordering, filter and disable flag are ignored.
            if (viewName == "CustomerCreditCards" || viewName == "CustomerBanks")
            {
                var dataTable = new DataTable();

                // The columns are added without a type, so each holds strings. The integer ids in
                // the rows below are therefore stored as text.
                dataTable.Columns.Add("Card_Description");
                dataTable.Columns.Add("Card_Number");
                dataTable.Columns.Add("Card_Id");
                dataTable.Columns.Add("Bank_Description");
                dataTable.Columns.Add("Account_Number");
                dataTable.Columns.Add("Bank_Id");
                dataTable.Columns.Add("Bank_Code");
                dataTable.Columns.Add("Checking_Or_Savings");
                dataTable.Columns.Add("Card_Type");
                dataTable.Columns.Add("Last_Four");
                dataTable.Columns.Add("Expiration_Month");
                dataTable.Columns.Add("Expiration_Year");
                dataTable.Columns.Add("UsedForAutoProcess");

                // With no primary key, each LoadDataRow call adds a new row in the Unchanged
                // state, giving eight rows. Each row fills both card and bank columns, so either
                // view name sees card ids 1 to 8, and every row is marked Y for auto process.
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0123", 1, "Some Bank", "xxx456", 9, "Code", "C", "Visa", "0123", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0124", 2, "Some Bank", "xxx457", 10, "Code", "C", "Visa", "0124", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0125", 3, "Some Bank", "xxx458", 11, "Code", "C", "Visa", "0125", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0126", 4, "Some Bank", "xxx459", 12, "Code", "C", "Visa", "0126", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0127", 5, "Some Bank", "xxx450", 13, "Code", "C", "Visa", "0127", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0128", 6, "Some Bank", "xxx461", 14, "Code", "C", "Visa", "0128", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0129", 7, "Some Bank", "xxx462", 15, "Code", "C", "Visa", "0129", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                dataTable.LoadDataRow(new object[] { "Some Card", "xxx0120", 8, "Some Bank", "xxx463", 216, "Code", "C", "Visa", "0120", "11", "2013", "Y" }, LoadOption.OverwriteChanges);
                return dataTable;
            }

            return null;
        }

        public ArrayList GetCardTypes()
        {
            // Resolves Payments from ObjectFactory on every call, so card types come from whatever
            // implementation the container is configured with.
            return ObjectFactory.GetInstance<Payments>().GetCardTypes();
        }

        public System.Data.SqlClient.SqlDataReader FetchView(string viewName, string customerNumber = "", string orderBy = "", string filter = "")
        {
            throw new NotImplementedException();
        }
    }
}
