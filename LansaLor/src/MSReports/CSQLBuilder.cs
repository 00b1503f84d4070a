/*
 * Builds SQL query text for customer reports, keyed by customer number. Each public method places
 * the number inside a quoted string literal after EscapeLiteral doubles any single quotes, then
 * returns the text for the caller to execute; nothing here opens a connection. CustomerSQL returns
 * billing details, statuses and aging balances. ContactSQL returns the contacts tied to the
 * customer's sites or bill records, and CustomerBillSQL returns one row per bill record.
 */
namespace LansaLor.MSReports
{
    public class CSQLBuilder
    {
        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted literal, e.g. O'Neil becomes
        /// O''Neil. A null input returns null, which string concatenation treats as empty, so the
        /// query then matches Customer_Number = ''.
        /// </summary>
        static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Lookups in the select list fall back to defaults when nothing matches. Master_Account is
        /// '' unless another customer sharing the Master_Account_Id has a primary bill, and
        /// Auto_ACH and Auto_CC are 'N' unless a bank or card row is flagged 'Y'. Total_RMR is 0
        /// without active recurring rows, and LastPayment_Amount is 0 without deposits. Cancel_Date
        /// and LastPayment_Date come from the newest cancel queue row and the newest deposit.
        /// </summary>
        public static string CustomerSQL(string id)
        {
            // Every join is INNER, so a customer that lacks an aging, bill, collection status,
            // customer status, type, salesperson or branch row returns no row, and a customer with
            // several bill rows returns one row per bill. Total_Due adds Bal_Current and buckets 1
            // to 5, the credit columns are their balances times -1, and Net_Due is Total_Due minus
            // the raw credit sum. Example: current 100, bucket 1 at 50 and unapplied cash 30 give
            // Total_Due 150, Unapplied_Cash -30, Total_Credits -30 and Net_Due 120.
            return "" +
                   "SELECT cu.Customer_Id, " +
                   "cu.Customer_Number,  " +
                   "Bill_Name = cb.Business_Name,  " +
                   "Bill_Address1 = cb.Address_1,  " +
                   "Bill_Address2 = cb.Address_2,  " +
                   "Bill_City = ge1_Description,  " +
                   "Bill_State = ge2_Short,  " +
                   "Bill_ZipCode = ge3_Description, " +
                   "Bill_ZIP4 = cb.Zip_Code_Plus4, " +
                   "Bill_Phone1 = cb.Phone_1, " +
                   "Bill_Phone2 = cb.Phone_2,  " +
                   "cs.Collection_status_code AS Collection_Status, " +
                   "scs.Customer_Status_Code AS Customer_Status,  " +
                   "Master_Account =  " +
                   "ISNULL((SELECT mcb.Business_Name FROM AR_Master_Account ma " +
                   "INNER JOIN AR_Customer_Bill mcb ON ma.customer_Id = mcb.customer_id AND mcb.Is_Primary = 'Y' " +
                   "WHERE ma.Master_Account_Id = cu.Master_Account_Id AND ma.Customer_Id <> cu.Customer_Id AND mcb.IS_Primary = 'Y'),''),  " +
                   "ISNULL((SELECT UsedForAutoProcess FROM AR_Customer_Bank bk " +
                   "     WHERE bk.Customer_Id = cu.Customer_Id AND UsedForAutoProcess = 'Y'),'N') AS Auto_ACH,  " +
                   "ISNULL((SELECT UsedForAutoProcess FROM AR_Customer_CC cc " +
                   "     WHERE cc.Customer_Id = cu.Customer_Id AND UsedForAutoProcess = 'Y'),'N') AS Auto_CC,  " +
                   "cu.Last_Statement_Date, " +
                   "tc.[Description] AS Customer_Type, " +
                   "emp.First_Name + ' ' + emp.Last_Name AS Salesperson,  " +
                   "(SELECT TOP 1 q.Effective_Date FROM AR_Cancel_Queue q " +
                   "     WHERE q.customer_id = cu.customer_id ORDER BY Cancel_Queue_Id DESC) AS Cancel_Date, " +
                   "ag.Bucket_1, " +
                   "ag.Bucket_2, " +
                   "ag.Bucket_3,  " +
                   "ag.Bucket_4,  " +
                   "ag.Bucket_5,  " +
                   "ag.Bal_Current as Current_Due, " +
                   "(ag.Bal_Unap_Credit*-1) AS Unapplied_Credit,  " +
                   "(ag.Bal_Unap_Cash*-1) AS Unapplied_Cash,  " +
                   "(ag.Bal_Advance_Dep*-1) AS Advanced_Deposit,  " +
                   "(ag.Bal_Current+ag.Bucket_1+ag.Bucket_2+ag.Bucket_3+ag.Bucket_4+ag.Bucket_5)AS Total_Due, " +
                   "((Bal_Unap_Credit+ag.Bal_Unap_Cash+ag.Bal_Advance_Dep)*-1)AS Total_Credits,  " +
                   "((ag.Bal_Current+ag.Bucket_1+ag.Bucket_2+ag.Bucket_3+ag.Bucket_4+ag.Bucket_5)- (Bal_Unap_Credit+ag.Bal_Unap_Cash+ag.Bal_Advance_Dep))AS Net_Due,  " +
                   "ISNULL((SELECT SUM(cr.monthly_amount) FROM ar_customer_recurring cr  WHERE (cr.customer_id = cu.customer_id) AND (cycle_start_date <= GETDATE()) AND ((Cycle_End_Date < 0.0) OR (Cycle_End_Date > GETDATE()))),0) AS Total_RMR,  " +
                   "(SELECT TOP 1 dc.Transaction_Date FROM AR_Deposit_Check dc " +
                   "    WHERE dc.Customer_Id = cu.Customer_Id ORDER BY Transaction_Date DESC) AS LastPayment_Date, " +
                   "ISNULL((SELECT TOP 1 dc.Amount FROM AR_Deposit_Check dc " +
                   "    WHERE dc.Customer_Id = cu.Customer_Id ORDER BY Transaction_Date DESC),0) AS LastPayment_Amount, " +
                   "b.Description as CustomerBranch " +
                   "FROM  AR_Customer cu " +
                   "INNER JOIN AR_Customer_Aging ag ON cu.Customer_Id = ag.Customer_Id " +
                   "INNER JOIN AR_Collection_Status cs ON cu.collection_status_id = cs.collection_status_id " +
                   "INNER JOIN SS_Customer_Status scs ON cu.Customer_Status_id = scs.Customer_Status_id " +
                   "INNER JOIN AR_Customer_Bill cb ON cb.Customer_id = cu.Customer_id " +
                   "INNER JOIN AR_Type_Of_Customer tc ON cu.Customer_Type_Id = tc.Type_Id " +
                   "INNER JOIN SY_Employee emp ON emp.employee_ID = cu.salesperson_id " +
                   "INNER JOIN AR_Branch b ON cu.Branch_Id = b.Branch_Id " +
                   "WHERE " +
                   "(cu.Customer_Number = '" + EscapeLiteral(id) + "')  ";
        }

        public static string ContactSQL(string id)
        {
            return "" +
                   "DECLARE @CustID AS INT " +
                   "SET @CustID = (SELECT Customer_Id FROM AR_Customer WHERE Customer_Number ='" + EscapeLiteral(id) + "') " +
                   "SELECT c.Customer_Contact_Id, c.Contact_Name, c.Title, c.Phone AS Contact_Phone, " +
                   "c.Extension, c.Fax AS Contact_Fax, c.Pager AS Contact_Pager, c.E_Mail " +
                   "FROM AR_Customer_Contact c " +
                   "WHERE (EXISTS(SELECT * FROM AR_Site_Contact stc  " +
                   "INNER JOIN AR_Customer_Site st ON stc.Site_Id = st.Customer_Site_Id " +
                   "WHERE (stc.Contact_Id = c.Customer_Contact_Id) AND (st.customer_id = @CustID)) " +
                   "OR EXISTS(SELECT * FROM AR_Bill_Contact cbc  " +
                   "INNER JOIN AR_Customer_Bill cb ON cbc.Bill_Id = cb.Customer_Bill_Id " +
                   "WHERE (cbc.Contact_Id = c.Customer_Contact_Id) AND (cb.customer_id = @CustID))) ";

        }

        /// <summary>
        /// Returns bill address rows without the aging and status joins of CustomerSQL, so only a
        /// matching AR_Customer_Bill row is needed; each row also carries the bill id, the full and
        /// short state and the country id.
        /// </summary>
        public static string CustomerBillSQL(string id)
        {
            return "" +
                   "SELECT cu.Customer_Id, " +
                   "cu.Customer_Number,  " +
                   "cb.Customer_Bill_Id,  " +
                   "Bill_Name = cb.Business_Name,  " +
                   "Bill_Address1 = cb.Address_1,  " +
                   "Bill_Address2 = cb.Address_2,  " +
                   "Bill_City = ge1_Description,  " +
                   "Bill_State = ge2_Description,  " +
                   "Bill_State_Short = ge2_Short,  " +
                   "Bill_ZipCode = ge3_Description, " +
                   "Bill_ZIP4 = cb.Zip_Code_Plus4, " +
                   "Bill_Phone1 = cb.Phone_1, " +
                   "Bill_Phone2 = cb.Phone_2, " +
                   "Bill_CountryId = cb.Country_Id " +
                   "FROM  AR_Customer cu " +
                   "INNER JOIN AR_Customer_Bill cb ON cb.Customer_id = cu.Customer_id " +
                   "WHERE cu.Customer_Number = '" + EscapeLiteral(id) + "' ";
        }

    }
}
