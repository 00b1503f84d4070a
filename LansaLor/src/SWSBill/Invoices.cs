/*
 * Reads invoice records from the main SQL Server database for invoice lists and single-invoice
 * views. FetchInvoices builds a list query from fixed text, numeric filters and an ORDER BY that
 * must pass IsOrderByClause, then fills a DataSet. FetchInvoice copies one invoice's joined header
 * and line columns into the string properties of an Invoices object. The other readers run a query
 * through Database.GetConnMain().ExecuteCommandWhileOpen and pass the open IDataReader to a
 * caller's callback; the callback must finish reading before it returns, because the reader is
 * disposed right after. The master-account readers first turn the invoice number into its
 * Invoice_Id with GetInvoiceId.
 */
using LansaLor.SWSCore;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MelneRex.Data;

namespace LansaLor.SWSBill
{
    /// <summary>
    /// A set of string properties, each a plain get/set over its private field with no parsing or
    /// checks. FetchInvoice is the only method here that creates and fills an instance. The other
    /// static methods return a DataSet, an int, a string or a bool, or hand a reader to a callback.
    /// </summary>
    public class Invoices
    {
        #region Properties
        /// <summary>
        /// FetchInvoice fills this from cu.Customer_Number of the invoice's customer. Like every
        /// field below, it holds the column's ToString result, so a database NULL arrives as an
        /// empty string.
        /// </summary>
        private string _Customer_Number;
        public string CustomerNumber
        {
            get { return _Customer_Number; }
            set { _Customer_Number = value; }
        }

        /// <summary>
        /// Taken from the Print_Customer_Number column, which the query names without a table
        /// alias.
        /// </summary>
        private string _Print_Customer_Number;
        public string PrintCustomerNumber
        {
            get { return _Print_Customer_Number; }
            set { _Print_Customer_Number = value; }
        }

        private string _Type_JSCO;
        public string Type_JSCO
        {
            get { return _Type_JSCO; }
            set { _Type_JSCO = value; }
        }

        /// <summary>
        /// i.Invoice_Number read back as text, even though FetchInvoice looked the invoice up by
        /// its integer value.
        /// </summary>
        private string _Invoice_Number;
        public string InvoiceNumber
        {
            get { return _Invoice_Number; }
            set { _Invoice_Number = value; }
        }

        private string _Invoice_Date;
        public string InvoiceDate
        {
            get { return _Invoice_Date; }
            set { _Invoice_Date = value; }
        }

        /// <summary>
        /// InvoiceAmount, InvoiceCredit, InvoicePayment and InvoiceNetDue map to the Amount,
        /// Credit, Payment and Net_Due columns of AR_Invoice and keep whatever text form the reader
        /// value's ToString gives them.
        /// </summary>
        private string _Invoice_Amount;
        public string InvoiceAmount
        {
            get { return _Invoice_Amount; }
            set { _Invoice_Amount = value; }
        }

        private string _Invoice_Credit;
        public string InvoiceCredit
        {
            get { return _Invoice_Credit; }
            set { _Invoice_Credit = value; }
        }

        private string _Invoice_Payment;
        public string InvoicePayment
        {
            get { return _Invoice_Payment; }
            set { _Invoice_Payment = value; }
        }

        private string _Invoice_Net_Due;
        public string InvoiceNetDue
        {
            get { return _Invoice_Net_Due; }
            set { _Invoice_Net_Due = value; }
        }

        /// <summary>
        /// FetchInvoice fills this from i.Tax_Amount alone. FetchView's Invoice_Tax_Amount column
        /// adds i.GST_Tax_Amount, so the two differ whenever the GST amount is nonzero.
        /// </summary>
        private string _Invoice_Tax_Amount;
        public string InvoiceTaxAmount
        {
            get { return _Invoice_Tax_Amount; }
            set { _Invoice_Tax_Amount = value; }
        }

        private string _PO_Number;
        public string PONumber
        {
            get { return _PO_Number; }
            set { _PO_Number = value; }
        }

        private string _Memo;
        public string Memo
        {
            get { return _Memo; }
            set { _Memo = value; }
        }

        private string _Invoice_Description;
        public string InvoiceDescription
        {
            get { return _Invoice_Description; }
            set { _Invoice_Description = value; }
        }

        /// <summary>
        /// From OE_Job, which FetchInvoice inner-joins, so it has a value whenever a row comes back
        /// at all.
        /// </summary>
        private string _Job_Code;
        public string JobCode
        {
            get { return _Job_Code; }
            set { _Job_Code = value; }
        }

        /// <summary>
        /// From SV_Service_Ticket. FetchView selects no ticket number.
        /// </summary>
        private string _Ticket_Number;
        public string TicketNumber
        {
            get { return _Ticket_Number; }
            set { _Ticket_Number = value; }
        }

        /// <summary>
        /// Days_Net_Due of the invoice's AR_Term row, copied as text.
        /// </summary>
        private string _Days_Net_Due;
        public string DaysNetDue
        {
            get { return _Days_Net_Due; }
            set { _Days_Net_Due = value; }
        }

        /// <summary>
        /// i.Aging_Date. FetchView's due date uses it unchanged when the term's DateType is 0.
        /// </summary>
        private string _Aging_Date;
        public string AgingDate
        {
            get { return _Aging_Date; }
            set { _Aging_Date = value; }
        }

        /// <summary>
        /// tr.DateType, copied as text. FetchView branches on this value when it computes
        /// Invoice_Due_Date.
        /// </summary>
        private string _Date_Type;
        public string DateType
        {
            get { return _Date_Type; }
            set { _Date_Type = value; }
        }

        /// <summary>
        /// The Company fields come from SY_AlternateAddress, reached through the invoice's branch
        /// (AR_Branch.AlternateAddress_Id), not from the customer.
        /// </summary>
        private string _Company_Name;
        public string CompanyName
        {
            get { return _Company_Name; }
            set { _Company_Name = value; }
        }

        private string _Company_Address_1;
        public string CompanyAddress1
        {
            get { return _Company_Address_1; }
            set { _Company_Address_1 = value; }
        }

        private string _Company_Address_2;
        public string CompanyAddress2
        {
            get { return _Company_Address_2; }
            set { _Company_Address_2 = value; }
        }

        private string _Company_Address_3;
        public string CompanyAddress3
        {
            get { return _Company_Address_3; }
            set { _Company_Address_3 = value; }
        }

        /// <summary>
        /// Phone1 and Phone2 of that alternate address. Unlike the Mail and OverView fields, they
        /// are not wrapped in ISNULL in the query.
        /// </summary>
        private string _Company_Phone_1;
        public string CompanyPhone1
        {
            get { return _Company_Phone_1; }
            set { _Company_Phone_1 = value; }
        }

        private string _Company_Phone_2;
        public string CompanyPhone2
        {
            get { return _Company_Phone_2; }
            set { _Company_Phone_2 = value; }
        }

        /// <summary>
        /// The query wraps each Mail field in ISNULL(...,''), so once a row is read these are empty
        /// strings rather than null.
        /// </summary>
        private string _Mail_Company_Name;
        public string MailCompanyName
        {
            get { return _Mail_Company_Name; }
            set { _Mail_Company_Name = value; }
        }

        private string _Mail_Company_Address_1;
        public string MailCompanyAddress1
        {
            get { return _Mail_Company_Address_1; }
            set { _Mail_Company_Address_1 = value; }
        }

        private string _Mail_Company_Address_2;
        public string MailCompanyAddress2
        {
            get { return _Mail_Company_Address_2; }
            set { _Mail_Company_Address_2 = value; }
        }

        private string _Mail_Company_Address_3;
        public string MailCompanyAddress3
        {
            get { return _Mail_Company_Address_3; }
            set { _Mail_Company_Address_3 = value; }
        }

        private string _Mail_Company_Phone_1;
        public string MailCompanyPhone1
        {
            get { return _Mail_Company_Phone_1; }
            set { _Mail_Company_Phone_1 = value; }
        }

        private string _Mail_Company_Phone_2;
        public string MailCompanyPhone2
        {
            get { return _Mail_Company_Phone_2; }
            set { _Mail_Company_Phone_2 = value; }
        }

        /// <summary>
        /// The OverView message, labels and phones also come from the branch's alternate address,
        /// and ISNULL defaults each to ''.
        /// </summary>
        private string _Over_View_Message;
        public string OverViewMessage
        {
            get { return _Over_View_Message; }
            set { _Over_View_Message = value; }
        }

        private string _Over_View_Label_1;
        public string OverViewLabel1
        {
            get { return _Over_View_Label_1; }
            set { _Over_View_Label_1 = value; }
        }

        private string _Over_View_Label_2;
        public string OverViewLabel2
        {
            get { return _Over_View_Label_2; }
            set { _Over_View_Label_2 = value; }
        }

        private string _Over_View_Label_3;
        public string OverViewLabel3
        {
            get { return _Over_View_Label_3; }
            set { _Over_View_Label_3 = value; }
        }

        private string _Over_View_Phone_1;
        public string OverViewPhone1
        {
            get { return _Over_View_Phone_1; }
            set { _Over_View_Phone_1 = value; }
        }

        private string _Over_View_Phone_2;
        public string OverViewPhone2
        {
            get { return _Over_View_Phone_2; }
            set { _Over_View_Phone_2 = value; }
        }

        private string _Over_View_Phone_3;
        public string OverViewPhone3
        {
            get { return _Over_View_Phone_3; }
            set { _Over_View_Phone_3 = value; }
        }

        /// <summary>
        /// Country_Id of the AR_Setup_Defaults row with id 1, the same value for every invoice.
        /// </summary>
        private string _Def_Country;
        public string DefCountry
        {
            get { return _Def_Country; }
            set { _Def_Country = value; }
        }

        /// <summary>
        /// i.Contact, the contact text stored on the invoice itself.
        /// </summary>
        private string _Contact_Name;
        public string ContactName
        {
            get { return _Contact_Name; }
            set { _Contact_Name = value; }
        }

        /// <summary>
        /// The Bill fields come from the AR_Customer_Bill row that i.Customer_Bill_Id points to.
        /// </summary>
        private string _Bill_Name;
        public string BillName
        {
            get { return _Bill_Name; }
            set { _Bill_Name = value; }
        }

        private string _Bill_Address_1;
        public string BillAddress1
        {
            get { return _Bill_Address_1; }
            set { _Bill_Address_1 = value; }
        }

        private string _Bill_Address_2;
        public string BillAddress2
        {
            get { return _Bill_Address_2; }
            set { _Bill_Address_2 = value; }
        }

        private string _Bill_Address_3;
        public string BillAddress3
        {
            get { return _Bill_Address_3; }
            set { _Bill_Address_3 = value; }
        }

        /// <summary>
        /// City, state, ZIP, county and town map to the GE1_Description, GE2_Short,
        /// GE3_Description, GE4_Description and GE5_Description columns of the bill record.
        /// BillStateLong takes GE2_Description.
        /// </summary>
        private string _Bill_City;
        public string BillCity
        {
            get { return _Bill_City; }
            set { _Bill_City = value; }
        }

        private string _Bill_State;
        public string BillState
        {
            get { return _Bill_State; }
            set { _Bill_State = value; }
        }

        private string _Bill_Zip_Code;
        public string BillZipCode
        {
            get { return _Bill_Zip_Code; }
            set { _Bill_Zip_Code = value; }
        }

        private string _Bill_Zip_Code_Plus_4;
        public string BillZipCodePlus4
        {
            get { return _Bill_Zip_Code_Plus_4; }
            set { _Bill_Zip_Code_Plus_4 = value; }
        }

        private string _Bill_Commercial;
        public string BillCommercial
        {
            get { return _Bill_Commercial; }
            set { _Bill_Commercial = value; }
        }

        private string _Bill_Country;
        public string BillCountry
        {
            get { return _Bill_Country; }
            set { _Bill_Country = value; }
        }

        private string _Bill_County;
        public string BillCounty
        {
            get { return _Bill_County; }
            set { _Bill_County = value; }
        }

        private string _Bill_Town;
        public string BillTown
        {
            get { return _Bill_Town; }
            set { _Bill_Town = value; }
        }

        private string _Bill_State_Long;
        public string BillStateLong
        {
            get { return _Bill_State_Long; }
            set { _Bill_State_Long = value; }
        }
        /// <summary>
        /// Print_Sites_On_Bills of the invoice's AR_Customer row.
        /// </summary>
        private string _Print_Sites_On_Bills;
        public string PrintSitesOnBills
        {
            get { return _Print_Sites_On_Bills; }
            set { _Print_Sites_On_Bills = value; }
        }

        /// <summary>
        /// The Site fields come from the AR_Customer_Site of the line on the row read last. When an
        /// invoice spans several sites, they describe the last one in the query's order.
        /// </summary>
        private string _Site_Name;
        public string SiteName
        {
            get { return _Site_Name; }
            set { _Site_Name = value; }
        }

        private string _Site_Address_1;
        public string SiteAddress1
        {
            get { return _Site_Address_1; }
            set { _Site_Address_1 = value; }
        }

        private string _Site_Commercial;
        public string SiteCommercial
        {
            get { return _Site_Commercial; }
            set { _Site_Commercial = value; }
        }

        /// <summary>
        /// st.GE1_Description and st.GE2_Short, the same columns BillCity and BillState take from
        /// the bill record.
        /// </summary>
        private string _Site_GE1;
        public string SiteGE1
        {
            get { return _Site_GE1; }
            set { _Site_GE1 = value; }
        }

        private string _Site_GE2_Short;
        public string SiteGE2Short
        {
            get { return _Site_GE2_Short; }
            set { _Site_GE2_Short = value; }
        }

        /// <summary>
        /// AR_Customer_System is left-joined, so a line with no matching system gives an empty
        /// string here. For rolled-up master-item rows the system id is the fixed value 1, so this
        /// comes from the system row with id 1, if any.
        /// </summary>
        private string _Alarm_Account;
        public string AlarmAccount
        {
            get { return _Alarm_Account; }
            set { _Alarm_Account = value; }
        }

        /// <summary>
        /// Description from SY_System through a further left join, empty when there is no system.
        /// </summary>
        private string _System_Description;
        public string SystemDescription
        {
            get { return _System_Description; }
            set { _System_Description = value; }
        }

        /// <summary>
        /// ii.Customer_Site_Id of the line read last.
        /// </summary>
        private string _Customer_Site_Id;
        public string CustomerSiteID
        {
            get { return _Customer_Site_Id; }
            set { _Customer_Site_Id = value; }
        }

        /// <summary>
        /// For a plain line, this is its own Description, else the catalog AR_Item description,
        /// else ''. For a rolled-up master-item row, it is the master item's description.
        /// </summary>
        private string _Invoice_Item_Description;
        public string InvoiceItemDescription
        {
            get { return _Invoice_Item_Description; }
            set { _Invoice_Item_Description = value; }
        }

        /// <summary>
        /// Quantity of the line. Master-item rows are grouped by quantity, so components with
        /// different quantities form separate rows.
        /// </summary>
        private string _Invoice_Item_Qty;
        public string InvoiceItemQty
        {
            get { return _Invoice_Item_Qty; }
            set { _Invoice_Item_Qty = value; }
        }

        /// <summary>
        /// Rate of the line, or for a rolled-up master-item row the SUM of its component rates;
        /// components at 20.00 and 5.00 give 25.00.
        /// </summary>
        private string _Invoice_Item_Rate;
        public string InvoiceItemRate
        {
            get { return _Invoice_Item_Rate; }
            set { _Invoice_Item_Rate = value; }
        }

        /// <summary>
        /// Amount of the line, summed the same way for rolled-up master-item rows.
        /// </summary>
        private string _Invoice_Item_Amount;
        public string InvoiceItemAmount
        {
            get { return _Invoice_Item_Amount; }
            set { _Invoice_Item_Amount = value; }
        }

        /// <summary>
        /// Start and end of the service period. Master-item rows are grouped on both dates.
        /// </summary>
        private string _Service_Start_Date;
        public string ServiceStartDate
        {
            get { return _Service_Start_Date; }
            set { _Service_Start_Date = value; }
        }

        private string _Service_End_Date;
        public string ServiceEndDate
        {
            get { return _Service_End_Date; }
            set { _Service_End_Date = value; }
        }

        /// <summary>
        /// Both dates formatted with SQL style 101 (mm/dd/yyyy) and joined by a hyphen with no
        /// spaces.
        /// </summary>
        private string _Service_Date_Range;
        public string ServiceDateRange
        {
            get { return _Service_Date_Range; }
            set { _Service_Date_Range = value; }
        }

        /// <summary>
        /// ii.Memo for a plain line. For a rolled-up row, the master item's memo cast to
        /// nvarchar(2000).
        /// </summary>
        private string _Item_Memo;
        public string ItemMemo
        {
            get { return _Item_Memo; }
            set { _Item_Memo = value; }
        }

        /// <summary>
        /// Custom_Text1 of the line. A rolled-up row takes the MAX over its components;
        /// Custom_Text2 works the same way.
        /// </summary>
        private string _Item_Custom_1;
        public string ItemCustom1
        {
            get { return _Item_Custom_1; }
            set { _Item_Custom_1 = value; }
        }

        private string _Item_Custom_2;
        public string ItemCustom2
        {
            get { return _Item_Custom_2; }
            set { _Item_Custom_2 = value; }
        }

        /// <summary>
        /// The line's PO_Number, or the master item's for a rolled-up row. This is separate from
        /// the header PONumber.
        /// </summary>
        private string _Item_PO;
        public string ItemPO
        {
            get { return _Item_PO; }
            set { _Item_PO = value; }
        }

        /// <summary>
        /// Site_Number of the line's site.
        /// </summary>
        private string _Site_Number;
        public string SiteNumber
        {
            get { return _Site_Number; }
            set { _Site_Number = value; }
        }

        /// <summary>
        /// 'RS' when the line's service start date is later than the base date literal in the
        /// query, else ''.
        /// </summary>
        private string _Item_Type_Code;
        public string ItemTypeCode
        {
            get { return _Item_Type_Code; }
            set { _Item_Type_Code = value; }
        }

        /// <summary>
        /// Total of the AR_ACH_Invoice amounts for this invoice whose AR_ACH record is not voided,
        /// not posted and has none of the excluded Response_Type codes; ISNULL makes it 0 when
        /// nothing qualifies. FetchInvoice's filter leaves out the 'X' exclusion that FetchInvoices
        /// and FetchView apply.
        /// </summary>
        private string _Pending_Payment;
        public string PendingPayment
        {
            get { return _Pending_Payment; }
            set { _Pending_Payment = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns a DataSet holding invoice list rows for one customer or for a whole master
        /// account. PaidInvoices true selects Net_Due = 0; false selects open invoices with Net_Due
        /// &gt; 0 and Complete = 'Y'. A MasterAccountID of 1 or more replaces the CustomerID
        /// filter; with both left at 0 the filter is customer_id = 0. A contactID above 0 keeps
        /// only invoices whose bill contact matches.
        /// </summary>
        public static DataSet FetchInvoices(bool PaidInvoices, string sortBy, int CustomerID = 0, int MasterAccountID = 0, int contactID = 0)
        {
            DataSet ds = new DataSet();
            // sortBy must be a whole clause including the ORDER BY keywords, such as "ORDER BY
            // inv.Amount DESC". Anything IsOrderByClause rejects, such as a bare column name,
            // falls back to newest invoices first without any error.
            if (String.IsNullOrEmpty(sortBy) || !IsOrderByClause(sortBy))
            {
                sortBy = " ORDER BY Invoice_Date DESC ";
            }

            StringBuilder sb = new StringBuilder();

            // The columns are the site's commercial flag and name parts, the invoice keys and
            // amounts, the description code, and the sub-site business name from a second join of
            // AR_Customer_Site.
            sb.Append("SELECT csi.Commercial, csi.Business_Name, csi.First_Name + ' ' + csi.Last_Name AS ResName, ");
            sb.Append(" inv.Invoice_Number, inv.Invoice_Date, inv.Amount, ");
            sb.Append(" inv.Net_Due, inv.Invoice_Id, inv.Customer_Site_Id, ds.Inv_Desc_Code, sub.Business_Name AS Sub_business_Name, ");
            // A NULL Payment_Date is replaced by the base date literal, so the column never holds
            // DBNull and callers must test for that date instead.
            sb.Append(" inv.Alarm_Account, ISNULL(inv.Payment_Date, '1899/12/30') AS Payment_Date, ");
            // An ACH row counts toward Pending_Payment only when the ACH is not voided, not
            // posted, and its Response_Type is none of D, E, X, R or Z. Because <> is not true for
            // NULL in SQL, an ACH row with a NULL Voided, Posted or Response_Type is not counted
            // either. No qualifying rows gives 0.
            sb.Append(" ISNULL((SELECT SUM(achinv.Amount) FROM AR_ACH_Invoice achinv INNER JOIN AR_ACH ach ON achinv.ACH_Id = ach.ACH_Id ");
            sb.Append(" WHERE (ach.Voided <> 'Y') AND (ach.Response_Type <> 'D') AND (ach.Response_Type <> 'E') AND (ach.Posted <> 'Y') AND (ach.Response_Type <> 'X') ");
            sb.Append(" AND (ach.Response_Type <> 'R') AND (ach.Response_Type <> 'Z') AND (achinv.Invoice_Id = inv.Invoice_id)),0) AS Pending_Payment ");

            // All four joins are INNER. An invoice without a matching description, sub site or
            // bill contact row is left out. An invoice whose Customer_Bill_Id matches several
            // AR_Bill_Contact rows appears once per match unless contactID narrows it.
            StringBuilder sbFrom = new StringBuilder(" FROM AR_Invoice inv ");

            sbFrom.Append(" INNER JOIN AR_Customer_Site csi ON csi.Customer_Site_Id = inv.Customer_Site_Id ");
            sbFrom.Append(" INNER JOIN AR_Invoice_Description ds ON ds.Inv_Desc_ID = inv.Invoice_Description_Id ");
            sbFrom.Append(" INNER JOIN AR_Customer_Site sub ON sub.Customer_Site_Id = inv.Sub_Customer_Site_Id ");
            sbFrom.Append(" INNER JOIN AR_Bill_Contact cbc ON inv.Customer_Bill_Id = cbc.Bill_Id ");
            

            StringBuilder sbWhere = new StringBuilder("");

            // The WHERE text stops at the column name, and one of the two branches below completes
            // the comparison.
            sbWhere.Append(" WHERE inv.customer_id");
            // For example, CustomerID 42 with MasterAccountID 0 gives "customer_id = 42".
            // MasterAccountID 7 gives "customer_id IN (... Master_Account_Id = 7)", and CustomerID
            // is ignored. Only int values are spliced in, so the added text holds only digits and
            // at most a minus sign.
            if (MasterAccountID < 1)
            {
                sbWhere.Append(" = " + CustomerID.ToString() + " ");
            }
            else
            {
                sbWhere.Append(" IN (SELECT Customer_Id FROM AR_Customer cu WHERE cu.Master_Account_Id = " + MasterAccountID.ToString() + ") ");
            }
            // Keeps invoices whose AR_Bill_Contact row for the invoice's bill has this Contact_Id.
            // A contactID of 0 or below adds nothing.
            if (contactID > 0) { sbWhere.Append(" AND (cbc.Contact_Id = " + contactID.ToString() + ")"); }
            if (PaidInvoices)
            {
                sbWhere.Append(" AND inv.Net_Due = 0 ");
                // The month limit applies only to paid invoices. A missing or blank
                // PaidInvoiceMonths setting, or one that does not parse to a positive int, leaves
                // paid invoices with no date limit.
                if (!String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["PaidInvoiceMonths"]))
                {
                    int paidInvoiceMonths = 0;
                    // TryParse leaves paidInvoiceMonths at 0 when parsing fails, and the next test
                    // treats 0 as no limit.
                    Int32.TryParse(ConfigurationManager.AppSettings["PaidInvoiceMonths"], out paidInvoiceMonths);
                    if (paidInvoiceMonths > 0)
                    {
                        // Keeps paid invoices dated no earlier than that many months before today.
                        // For example, a setting of 6 keeps invoices from the same day six months
                        // back onward. The date is written as yyyyMMdd, independent of culture,
                        // inside quotes.
                        sbWhere.Append(" AND inv.Invoice_Date >='" + DateTime.Today.AddMonths(-paidInvoiceMonths).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'");
                    }
                }
            }
            else { sbWhere.Append(" AND inv.Net_Due > 0 AND (inv.Complete = 'Y') "); }

            // The parts are joined in the order SELECT, FROM, WHERE, then sortBy, which is
            // appended after the WHERE text exactly as it passed validation.
            string commandString = sb.ToString() + sbFrom.ToString() + sbWhere.ToString() + sortBy;
            // No parameters are attached, because every value is already written into the text.
            using (SqlCommand cmd = new SqlCommand(commandString))
            {
                // The same connection is set on the command and owned by this using block, so it
                // is disposed when the fill ends. SqlDataAdapter.Fill opens a closed connection
                // itself and closes it again afterwards.
                using (SqlConnection conn = cmd.Connection = Database.GetConnMain())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Fill adds one DataTable, named "Table" by default, holding every
                        // matching row.
                        da.Fill(ds);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Accepts only ORDER BY followed by one or more comma-separated column references,
        /// ignoring case and anchored at both ends, so nothing may follow the last term. For
        /// example, " order by inv.Invoice_Date desc, [Net Due] " matches. "ORDER BY ISNULL(x,0)"
        /// does not, since parentheses fit no term. "ORDER BY 2" matches, because digits are word
        /// characters.
        /// </summary>
        private static bool IsOrderByClause(string clause)
        {
            // One column reference: one or more dot-joined parts, each a word of letters, digits
            // or underscores, or a bracketed name, followed by an optional ASC or DESC. Inside
            // brackets, spaces and every character except a closing bracket are allowed.
            const string term = @"(?:\[[^\]]+\]|\w+)(?:\.(?:\[[^\]]+\]|\w+))*(?:\s+(?:ASC|DESC))?";
            return Regex.IsMatch(clause, @"^\s*ORDER\s+BY\s+" + term + @"(?:\s*,\s*" + term + @")*\s*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Loads one invoice by number and returns an Invoices object. The number must parse as an
        /// int, or LansaLorException is thrown with the raw text in Data. If no rows match, an
        /// empty object comes back with every property null.
        /// </summary>
        public static Invoices FetchInvoice(string invoiceNumberString)
        {
            int invoiceNumber;
            // int.TryParse accepts surrounding whitespace and a leading sign under the current
            // culture, so " 1005 " becomes 1005, while "1,005" or "1005A" is rejected.
            if (!int.TryParse(invoiceNumberString, out invoiceNumber))
            {
                throw new LansaLorException("Invalid invoice number.")
                {
                    Data = { { "invoiceNumberString", invoiceNumberString } }
                };
            }

            StringBuilder sb = new StringBuilder();

            // The query returns one row per invoice line. Each row repeats the invoice header,
            // customer, bill, branch address and setup columns alongside that line's site, system
            // and item values.
            sb.Append("SELECT cu.Customer_Number AS Customer_Number, Print_Customer_Number, i.Type_JSCO, i.Invoice_Number, i.Invoice_Date,");
            sb.Append(" Invoice_Amount = i.Amount, Invoice_Credit = i.Credit, Invoice_Payment = i.Payment, Invoice_Net_Due = i.Net_Due,");
            sb.Append(" Invoice_Tax_Amount = i.Tax_Amount, i.PO_Number, i.Memo, Invoice_Description = id.Description,");
            sb.Append(" job.Job_Code, svt.Ticket_Number, tr.Days_Net_Due AS Days_Net_Due, i.Aging_Date, Date_Type = tr.DateType,");
            sb.Append(" Company_Name = aa.CompanyName, Company_Address_1 = aa.Address1, Company_Address_2 = aa.Address2, Company_Address_3 = aa.Address3, Company_Phone = aa.Phone1,");
            sb.Append(" Company_Phone2 = aa.Phone2, Mail_Company_Name = ISNULL(aa.MailCompanyName,''), Mail_Company_Address_1 = ISNULL(aa.MailAddress1,''), ");
            sb.Append(" Mail_Company_Address_2 = ISNULL(aa.MailAddress2,''), Mail_Company_Address_3 = ISNULL(aa.MailAddress3,''),");
            sb.Append(" Mail_Company_Phone1 = ISNULL(aa.MailPhone1,''), Mail_Company_Phone2 = ISNULL(aa.MailPhone2,''),OverViewMessage = ISNULL(aa.OverViewMessage,''),");
            sb.Append(" OverViewLabel1 = ISNULL(aa.Label1, ''), OverViewLabel2 = ISNULL(aa.Label2, ''),OverViewLabel3 = ISNULL(aa.Label3, ''),");
            sb.Append(" OverViewPhone1 = ISNULL(aa.InvoicePhone1, ''), OverViewPhone2 = ISNULL(aa.InvoicePhone2, ''), OverViewPhone3 = ISNULL(aa.InvoicePhone3, ''),");
            sb.Append(" Def_Country = arsd.Country_Id, Contact_Name = i.Contact,");
            sb.Append(" Bill_Name = cb.Business_Name, Bill_Address_1 = cb.Address_1, Bill_Address_2 = cb.Address_2, Bill_Address_3 = cb.Address_3,");
            sb.Append(" Bill_City = cb.GE1_Description, Bill_State = cb.GE2_Short, Bill_Zip_Code = cb.GE3_Description, Bill_Zip_Code_Plus4 = cb.Zip_Code_Plus4,");
            sb.Append(" Bill_Commercial = cb.Commercial, Bill_Country = cb.Country_Id, Bill_County = cb.GE4_Description, Bill_Town = cb.GE5_Description,");
            sb.Append(" Bill_State_Long = cb.GE2_Description,");
            sb.Append(" Print_Sites_On_Bills = cu.Print_Sites_On_Bills, Site_Name = st.Business_Name, Site_Address_1 = st.Address_1,");
            sb.Append(" Site_Commercial = st.Commercial, Site_GE1 = st.GE1_Description, Site_GE2Short = st.GE2_Short,");
            sb.Append(" cs.Alarm_Account, System_Description = s.Description, ii.Customer_Site_Id, Invoice_Item_Description = ii.Item_Description,");
            sb.Append(" Invoice_Item_Qty = ii.Item_Quantity, Invoice_Item_Rate = ii.Item_Rate, Invoice_Item_Amount = ii.Item_Amount,");
            sb.Append(" ii.Service_Start_Date, ii.Service_End_Date,");
            sb.Append(" Service_Date_Range = CONVERT(char(10), ii.Service_Start_Date,101) + '-' + CONVERT(char(10), ii.Service_End_Date,101),");
            sb.Append(" Item_Memo, Item_Custom1, Item_Custom2, Item_PO = ii.PO_Number, Site_Number = st.Site_Number,");
            sb.Append(" Item_Type_Code = (CASE WHEN ii.Service_Start_Date > {d '1899-12-30'} THEN 'RS' ELSE '' END),");
            sb.Append(" Pending_Payment = ISNULL((SELECT SUM(achinv.Amount) FROM AR_ACH_Invoice achinv INNER JOIN AR_ACH ach ON achinv.ACH_Id = ach.ACH_Id ");
            sb.Append(" WHERE (ach.Voided <> 'Y') AND (ach.Response_Type <> 'D') AND (ach.Response_Type <> 'E') AND (ach.Posted <> 'Y') ");
            sb.Append(" AND (ach.Response_Type <> 'R') AND (ach.Response_Type <> 'Z') AND (achinv.Invoice_Id = i.Invoice_id)),0) ");
            // The derived table ii merges two sources with UNION ALL. This first branch takes
            // plain lines (Master_Item_Id = 1) and uses the AR_Item description as a fallback.
            // Is_Part is 0 when Part_Id is 1 and 1 otherwise.
            sb.Append(" FROM (SELECT ii.Invoice_Id, ii.Customer_Site_Id, ii.Customer_System_Id, ii.Invoice_Item_Id,");
            sb.Append(" ii.Service_Start_Date, ii.Service_End_Date, Item_Description = ISNULL(ISNULL(ii.Description, it.Description), ''),");
            sb.Append(" Item_Memo = ii.Memo, Item_Quantity = ii.Quantity, Item_Rate = ii.Rate, Item_Amount = ii.Amount,");
            sb.Append(" Item_Custom1 = ii.Custom_Text1, Item_Custom2 = ii.Custom_Text2, PO_Number = ii.PO_Number,");
            sb.Append(" Is_Part = (CASE Part_Id WHEN 1 THEN 0 ELSE 1 END)");
            sb.Append(" FROM AR_Invoice_Item ii INNER JOIN AR_Item it ON ii.Item_Id = it.Item_Id");
            sb.Append(" WHERE (ii.Master_Item_Id = 1)");
            // This second branch rolls the component lines of each master item (Part_Id = 1) into
            // one row per invoice, site, service period, master description, memo, PO and
            // quantity. Each such row takes the MIN line id, summed rate and amount, and MAX
            // custom texts. For example, three components at 10, 5 and 2.50 for one site and
            // period give one row with rate 17.50.
            sb.Append(" UNION ALL SELECT ii.Invoice_Id, ii.Customer_Site_Id, Customer_System_Id = 1, Invoice_Item_Id = MIN(ii.Invoice_Item_Id),");
            sb.Append(" ii.Service_Start_Date, ii.Service_End_Date, Item_Description = mi.Description,");
            sb.Append(" Item_Memo = CAST(mi.Memo AS nvarchar(2000)), Item_Quantity = ii.Quantity, Item_Rate = SUM(ii.Rate),");
            sb.Append(" Item_Amount = SUM(ii.Amount), Item_Custom1 = MAX(ii.Custom_Text1), Item_Custom2 = MAX(ii.Custom_Text2), PO_Number = mi.PO_Number,");
            sb.Append(" Is_Part = 0");
            sb.Append(" FROM AR_Invoice_Item ii");
            sb.Append(" INNER JOIN AR_Customer_Master_Item mi ON (ii.Customer_Site_id = mi.Customer_Site_Id)");
            sb.Append(" AND (ii.Customer_System_Id = mi.Customer_System_Id) AND (ii.Master_Item_Id = mi.Item_Id)");
            sb.Append(" WHERE (ii.Part_Id = 1)");
            sb.Append(" GROUP BY ii.Invoice_Id, ii.Customer_Site_Id, ii.Service_Start_Date,");
            sb.Append(" ii.Service_End_Date, mi.Description, mi.Memo, ii.Quantity, mi.PO_Number) ii");
            // Apart from the two system joins, every join is INNER. An invoice missing any of its
            // site, bill, customer, description, term, job, service ticket, branch, alternate
            // address or setup rows returns no rows here.
            sb.Append(" INNER JOIN AR_Customer_Site st ON ii.Customer_Site_Id = st.Customer_Site_Id");
            sb.Append(" LEFT OUTER JOIN AR_Customer_System cs ON ii.Customer_System_Id = cs.Customer_System_Id");
            sb.Append(" LEFT OUTER JOIN SY_System s ON cs.System_Id = s.System_Id");
            sb.Append(" INNER JOIN AR_Invoice i ON ii.Invoice_Id = i.Invoice_Id");
            sb.Append(" INNER JOIN AR_Customer_Bill cb ON i.Customer_Bill_Id = cb.Customer_Bill_Id");
            sb.Append(" INNER JOIN AR_Customer cu ON cu.Customer_Id = i.Customer_Id");
            sb.Append(" INNER JOIN AR_Invoice_Description id ON i.Invoice_Description_Id = id.Inv_Desc_ID");
            sb.Append(" INNER JOIN AR_Term tr ON i.Term_Id = tr.Term_Id");
            sb.Append(" INNER JOIN OE_Job job ON i.Job_Id = job.Job_Id");
            sb.Append(" INNER JOIN SV_Service_Ticket svt ON i.Service_Ticket_Id = svt.Service_Ticket_Id");
            sb.Append(" INNER JOIN AR_Branch br ON i.Branch_Id = br.Branch_Id");
            sb.Append(" INNER JOIN SY_AlternateAddress aa ON br.AlternateAddress_Id = aa.AlternateAddress_ID");
            // Both setup tables are joined on the fixed id 1. AR_Setup_Processing contributes no
            // columns, so its join only requires that row to exist.
            sb.Append(" INNER JOIN AR_Setup_Defaults arsd ON arsd.Setup_Defaults_Id = 1");
            sb.Append(" INNER JOIN AR_Setup_Processing ON AR_Setup_Processing.Setup_Processing_Id = 1");
            // The parsed int is bound to @InvoiceNumber, not the original text.
            sb.Append(" WHERE I.Invoice_Number = @InvoiceNumber");
            // Rows are ordered by customer number, then site, then Is_Part (rolled-up rows and
            // Part_Id 1 rows come before the other plain rows), then description. This order
            // decides which row the loop below reads last.
            sb.Append(" ORDER BY cu.Customer_Number, ii.Customer_Site_Id, ii.Is_Part, ii.Item_Description");

            // Created outside the callback, so the lambda fills it through the captured variable
            // and the method can return it afterwards.
            var item = new Invoices();

            // The callback sets the command text and reads with cmd. The reader's using block
            // disposes it before the callback returns.
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("@InvoiceNumber", invoiceNumber) },
                cmd =>
                {
                    cmd.CommandText = sb.ToString();
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // The do/while writes every property on each row, so each row overwrites
                        // the one before. Header values from the invoice-level joins survive,
                        // while the line, site and system fields end up holding the last row in
                        // the ORDER BY order.
                        if (rdr.Read())
                        {
                            do
                            {
                                // Each value is converted with its ToString under the thread's
                                // current culture, so dates and decimal amounts come out in that
                                // culture's format, and DBNull becomes an empty string.
                                item.CustomerNumber = rdr["Customer_Number"].ToString();
                                item.PrintCustomerNumber = rdr["Print_Customer_Number"].ToString();
                                item.Type_JSCO = rdr["Type_JSCO"].ToString();
                                item.InvoiceNumber = rdr["Invoice_Number"].ToString();
                                item.InvoiceDate = rdr["Invoice_Date"].ToString();
                                item.InvoiceAmount = rdr["Invoice_Amount"].ToString();
                                item.InvoiceCredit = rdr["Invoice_Credit"].ToString();
                                item.InvoicePayment = rdr["Invoice_Payment"].ToString();
                                item.InvoiceNetDue = rdr["Invoice_Net_Due"].ToString();
                                item.InvoiceTaxAmount = rdr["Invoice_Tax_Amount"].ToString();
                                item.PONumber = rdr["PO_Number"].ToString();
                                item.Memo = rdr["Memo"].ToString();
                                item.InvoiceDescription = rdr["Invoice_Description"].ToString();
                                item.JobCode = rdr["Job_Code"].ToString();
                                item.TicketNumber = rdr["Ticket_Number"].ToString();
                                item.DaysNetDue = rdr["Days_Net_Due"].ToString();
                                item.AgingDate = rdr["Aging_Date"].ToString();
                                item.DateType = rdr["Date_Type"].ToString();
                                item.CompanyName = rdr["Company_Name"].ToString();
                                item.CompanyAddress1 = rdr["Company_Address_1"].ToString();
                                item.CompanyAddress2 = rdr["Company_Address_2"].ToString();
                                item.CompanyAddress3 = rdr["Company_Address_3"].ToString();
                                item.CompanyPhone1 = rdr["Company_Phone"].ToString();
                                item.CompanyPhone2 = rdr["Company_Phone2"].ToString();
                                item.MailCompanyName = rdr["Mail_Company_Name"].ToString();
                                item.MailCompanyAddress1 = rdr["Mail_Company_Address_1"].ToString();
                                item.MailCompanyAddress2 = rdr["Mail_Company_Address_2"].ToString();
                                item.MailCompanyAddress3 = rdr["Mail_Company_Address_3"].ToString();
                                item.MailCompanyPhone1 = rdr["Mail_Company_Phone1"].ToString();
                                item.MailCompanyPhone2 = rdr["Mail_Company_Phone2"].ToString();
                                item.OverViewMessage = rdr["OverViewMessage"].ToString();
                                item.OverViewLabel1 = rdr["OverViewLabel1"].ToString();
                                item.OverViewLabel2 = rdr["OverViewLabel2"].ToString();
                                item.OverViewLabel3 = rdr["OverViewLabel3"].ToString();
                                item.OverViewPhone1 = rdr["OverViewPhone1"].ToString();
                                item.OverViewPhone2 = rdr["OverViewPhone2"].ToString();
                                item.OverViewPhone3 = rdr["OverViewPhone3"].ToString();
                                item.DefCountry = rdr["Def_Country"].ToString();
                                item.ContactName = rdr["Contact_Name"].ToString();
                                item.BillName = rdr["Bill_Name"].ToString();
                                item.BillAddress1 = rdr["Bill_Address_1"].ToString();
                                item.BillAddress2 = rdr["Bill_Address_2"].ToString();
                                item.BillAddress3 = rdr["Bill_Address_3"].ToString();
                                item.BillCity = rdr["Bill_City"].ToString();
                                item.BillState = rdr["Bill_State"].ToString();
                                item.BillZipCode = rdr["Bill_Zip_Code"].ToString();
                                item.BillZipCodePlus4 = rdr["Bill_Zip_Code_Plus4"].ToString();
                                item.BillCommercial = rdr["Bill_Commercial"].ToString();
                                item.BillCountry = rdr["Bill_Country"].ToString();
                                item.BillCounty = rdr["Bill_County"].ToString();
                                item.BillTown = rdr["Bill_Town"].ToString();
                                item.BillStateLong = rdr["Bill_State_Long"].ToString();
                                item.PrintSitesOnBills = rdr["Print_Sites_On_Bills"].ToString();
                                item.SiteName = rdr["Site_Name"].ToString();
                                // The reader's name lookup falls back to a case-insensitive match,
                                // so "Site_address_1" finds the Site_Address_1 column. The same
                                // holds for "Service_Date_range" and "Item_custom2" below.
                                item.SiteAddress1 = rdr["Site_address_1"].ToString();
                                item.SiteCommercial = rdr["Site_Commercial"].ToString();
                                item.SiteGE1 = rdr["Site_GE1"].ToString();
                                item.SiteGE2Short = rdr["Site_GE2Short"].ToString();
                                item.AlarmAccount = rdr["Alarm_Account"].ToString();
                                item.SystemDescription = rdr["System_Description"].ToString();
                                item.CustomerSiteID = rdr["Customer_Site_Id"].ToString();
                                item.InvoiceItemDescription = rdr["Invoice_Item_Description"].ToString();
                                item.InvoiceItemQty = rdr["Invoice_Item_Qty"].ToString();
                                item.InvoiceItemRate = rdr["Invoice_Item_Rate"].ToString();
                                item.InvoiceItemAmount = rdr["Invoice_Item_Amount"].ToString();
                                item.ServiceStartDate = rdr["Service_Start_Date"].ToString();
                                item.ServiceEndDate = rdr["Service_End_Date"].ToString();
                                item.ServiceDateRange = rdr["Service_Date_range"].ToString();
                                item.ItemMemo = rdr["Item_Memo"].ToString();
                                item.ItemCustom1 = rdr["Item_Custom1"].ToString();
                                item.ItemCustom2 = rdr["Item_custom2"].ToString();
                                item.ItemPO = rdr["Item_PO"].ToString();
                                item.SiteNumber = rdr["Site_Number"].ToString();
                                item.ItemTypeCode = rdr["Item_Type_Code"].ToString();
                                item.PendingPayment = rdr["Pending_Payment"].ToString();
                            }
                            while (rdr.Read());
                        }
                    }
                });
            return item;
        }



        /// <summary>
        /// Runs the same line-level invoice query as FetchInvoice and passes the open reader to the
        /// callback instead of copying values. Differences from FetchInvoice: Invoice_Tax_Amount
        /// adds GST_Tax_Amount; there is no service ticket column or join; the job is left-joined,
        /// so invoices without a job still return rows; the pending-payment filter also excludes
        /// 'X'; and an Invoice_Due_Date column is added.
        /// </summary>
        public static void FetchView(string sInvoiceNumber, Action<IDataReader> doWithMeWhatYouWill)
        {
            // Checked before GetConnMain is called, so a null callback fails without touching the
            // database.
            if (doWithMeWhatYouWill == null)
            {
                throw new ArgumentNullException("doWithMeWhatYouWill", "FetchView requires a non-null action to execute.");
            }

            // Unlike FetchInvoice, the invoice number is passed through as the raw string, without
            // parsing, and the query refers to it as @Invoice_Number.
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("Invoice_Number", sInvoiceNumber, ParameterDirection.Input, 0) },
                cmd =>
                {
                    // For Invoice_Due_Date, a term DateType of 0 takes Aging_Date; otherwise
                    // DATEADD adds Days_Net_Due days to Invoice_Date, so a 30-day term puts the
                    // due date 30 days after the invoice date. The derived table and ORDER BY
                    // match FetchInvoice, so rows arrive in the same order.
                    cmd.CommandText = @"SELECT cu.Customer_Number AS Customer_Number, Print_Customer_Number, i.Type_JSCO, i.Invoice_Number, i.Invoice_Date,
Invoice_Amount = i.Amount, Invoice_Credit = i.Credit, Invoice_Payment = i.Payment, Invoice_Net_Due = i.Net_Due,
Invoice_Tax_Amount = i.Tax_Amount + i.GST_Tax_Amount, i.PO_Number, i.Memo, Invoice_Description = id.Description,
job.Job_Code, tr.Days_Net_Due AS Days_Net_Due, i.Aging_Date, Date_Type = tr.DateType,
Company_Name = aa.CompanyName, Company_Address_1 = aa.Address1, Company_Address_2 = aa.Address2, Company_Address_3 = aa.Address3, Company_Phone = aa.Phone1,
Company_Phone2 = aa.Phone2, Mail_Company_Name = ISNULL(aa.MailCompanyName,''), Mail_Company_Address_1 = ISNULL(aa.MailAddress1,''), 
Mail_Company_Address_2 = ISNULL(aa.MailAddress2,''), Mail_Company_Address_3 = ISNULL(aa.MailAddress3,''),
Mail_Company_Phone1 = ISNULL(aa.MailPhone1,''), Mail_Company_Phone2 = ISNULL(aa.MailPhone2,''),OverViewMessage = ISNULL(aa.OverViewMessage,''),
OverViewLabel1 = ISNULL(aa.Label1, ''), OverViewLabel2 = ISNULL(aa.Label2, ''),OverViewLabel3 = ISNULL(aa.Label3, ''),
OverViewPhone1 = ISNULL(aa.InvoicePhone1, ''), OverViewPhone2 = ISNULL(aa.InvoicePhone2, ''), OverViewPhone3 = ISNULL(aa.InvoicePhone3, ''),
Def_Country = arsd.Country_Id, Contact_Name = i.Contact,
Bill_Name = cb.Business_Name, Bill_Address_1 = cb.Address_1, Bill_Address_2 = cb.Address_2, Bill_Address_3 = cb.Address_3,
Bill_City = cb.GE1_Description, Bill_State = cb.GE2_Short, Bill_Zip_Code = cb.GE3_Description, Bill_Zip_Code_Plus4 = cb.Zip_Code_Plus4,
Bill_Commercial = cb.Commercial, Bill_Country = cb.Country_Id, Bill_County = cb.GE4_Description, Bill_Town = cb.GE5_Description,
Bill_State_Long = cb.GE2_Description,
Print_Sites_On_Bills = cu.Print_Sites_On_Bills, Site_Name = st.Business_Name, Site_Address_1 = st.Address_1,
Site_Commercial = st.Commercial, Site_GE1 = st.GE1_Description, Site_GE2Short = st.GE2_Short,
cs.Alarm_Account, System_Description = s.Description, ii.Customer_Site_Id, Invoice_Item_Description = ii.Item_Description,
Invoice_Item_Qty = ii.Item_Quantity, Invoice_Item_Rate = ii.Item_Rate, Invoice_Item_Amount = ii.Item_Amount,
ii.Service_Start_Date, ii.Service_End_Date,
Service_Date_Range = CONVERT(char(10), ii.Service_Start_Date,101) + '-' + CONVERT(char(10), ii.Service_End_Date,101),
Item_Memo, Item_Custom1, Item_Custom2, Item_PO = ii.PO_Number, Site_Number = st.Site_Number,
Item_Type_Code = (CASE WHEN ii.Service_Start_Date > {d '1899-12-30'} THEN 'RS' ELSE '' END),
Pending_Payment = ISNULL((SELECT SUM(achinv.Amount) FROM AR_ACH_Invoice achinv INNER JOIN AR_ACH ach ON achinv.ACH_Id = ach.ACH_Id 
WHERE (ach.Voided <> 'Y') AND (ach.Response_Type <> 'D') AND (ach.Response_Type <> 'E') AND (ach.Posted <> 'Y') AND (ach.Response_Type <> 'X') 
AND (ach.Response_Type <> 'R') AND (ach.Response_Type <> 'Z') AND (achinv.Invoice_Id = i.Invoice_id)),0),
Invoice_Due_Date = (CASE tr.DateType WHEN 0 THEN i.Aging_Date ELSE DATEADD(d,tr.Days_Net_Due,i.Invoice_Date) END)
FROM (SELECT ii.Invoice_Id, ii.Customer_Site_Id, ii.Customer_System_Id, ii.Invoice_Item_Id,
ii.Service_Start_Date, ii.Service_End_Date, Item_Description = ISNULL(ISNULL(ii.Description, it.Description), ''),
Item_Memo = ii.Memo, Item_Quantity = ii.Quantity, Item_Rate = ii.Rate, Item_Amount = ii.Amount,
Item_Custom1 = ii.Custom_Text1, Item_Custom2 = ii.Custom_Text2, PO_Number = ii.PO_Number,
Is_Part = (CASE Part_Id WHEN 1 THEN 0 ELSE 1 END)
FROM AR_Invoice_Item ii INNER JOIN AR_Item it ON ii.Item_Id = it.Item_Id
WHERE (ii.Master_Item_Id = 1)
UNION ALL SELECT ii.Invoice_Id, ii.Customer_Site_Id, Customer_System_Id = 1, Invoice_Item_Id = MIN(ii.Invoice_Item_Id),
ii.Service_Start_Date, ii.Service_End_Date, Item_Description = mi.Description,
Item_Memo = CAST(mi.Memo AS nvarchar(2000)), Item_Quantity = ii.Quantity, Item_Rate = SUM(ii.Rate),
Item_Amount = SUM(ii.Amount), Item_Custom1 = MAX(ii.Custom_Text1), Item_Custom2 = MAX(ii.Custom_Text2), PO_Number = mi.PO_Number,
Is_Part = 0
FROM AR_Invoice_Item ii
INNER JOIN AR_Customer_Master_Item mi ON (ii.Customer_Site_id = mi.Customer_Site_Id)
AND (ii.Customer_System_Id = mi.Customer_System_Id) AND (ii.Master_Item_Id = mi.Item_Id)
WHERE (ii.Part_Id = 1)
GROUP BY ii.Invoice_Id, ii.Customer_Site_Id, ii.Service_Start_Date,
ii.Service_End_Date, mi.Description, mi.Memo, ii.Quantity, mi.PO_Number) ii
INNER JOIN AR_Customer_Site st ON ii.Customer_Site_Id = st.Customer_Site_Id
LEFT OUTER JOIN AR_Customer_System cs ON ii.Customer_System_Id = cs.Customer_System_Id
LEFT OUTER JOIN SY_System s ON cs.System_Id = s.System_Id
INNER JOIN AR_Invoice i ON ii.Invoice_Id = i.Invoice_Id
INNER JOIN AR_Customer_Bill cb ON i.Customer_Bill_Id = cb.Customer_Bill_Id
INNER JOIN AR_Customer cu ON cu.Customer_Id = i.Customer_Id
INNER JOIN AR_Invoice_Description id ON i.Invoice_Description_Id = id.Inv_Desc_ID
INNER JOIN AR_Term tr ON i.Term_Id = tr.Term_Id
LEFT OUTER JOIN OE_Job job ON i.Job_Id = job.Job_Id
INNER JOIN AR_Branch br ON i.Branch_Id = br.Branch_Id
INNER JOIN SY_AlternateAddress aa ON br.AlternateAddress_Id = aa.AlternateAddress_ID
INNER JOIN AR_Setup_Defaults arsd ON arsd.Setup_Defaults_Id = 1
INNER JOIN AR_Setup_Processing ON AR_Setup_Processing.Setup_Processing_Id = 1
WHERE I.Invoice_Number = @Invoice_Number
ORDER BY cu.Customer_Number, ii.Customer_Site_Id, ii.Is_Part, ii.Item_Description";

                    // The reader starts before the first row, so the callback must call Read
                    // itself. The reader is disposed as soon as the callback returns and cannot be
                    // kept for later use.
                    using (var rdr = cmd.ExecuteReader())
                    {
                        doWithMeWhatYouWill(rdr);
                    }

                });

        }

        /// <summary>
        /// Looks up the internal Invoice_Id for an invoice number given as text. ExecuteScalar
        /// yields the first column of the first row, and the unboxing cast requires that value to
        /// arrive as an int.
        /// </summary>
        public static int GetInvoiceId(string InvoiceNum)
        {
            int ret = 0;

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("@Invoice_Number", InvoiceNum) },
                cmd =>
                {
                    cmd.CommandText = @"SELECT Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @Invoice_Number";
                    // ret is captured by the lambda, so the value returned below is whatever the
                    // callback wrote here.
                    ret = (int)cmd.ExecuteScalar();
                });

            return ret;
        }

        /// <summary>
        /// Reads GST_Number from the first row that the WS_AP_Setup_GET stored procedure returns.
        /// When no row comes back, the empty string stays; a NULL column also becomes an empty
        /// string through DBNull.ToString.
        /// </summary>
        public static string GetGSTNumber()
        {
            string gstNumber=string.Empty;

            // No parameter list is supplied for the stored procedure call.
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, null,
                cmd =>
                {
                    cmd.CommandText = "WS_AP_Setup_GET";
                    using (var rdr= cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            gstNumber = rdr["GST_Number"].ToString();
                        }   
                    }
                });

            return gstNumber;
        }

        /// <summary>
        /// Returns true only when master_account_billing for the invoice's customer is "Y" or "y".
        /// The query joins AR_Master_Account to AR_Invoice on customer_id, and ExecuteScalar takes
        /// the first row's value. An invoice whose customer has no master-account row yields null,
        /// so the method returns false.
        /// </summary>
        public static bool IsMasterAccount(string invoiceNumber)
        {
            // The "N" start value is replaced by whatever ExecuteScalar returns once the callback
            // runs.
            string masterAccount = "N";

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("@Invoice_Number", invoiceNumber) },
                cmd =>
                {
                    cmd.CommandText = @"select master_account_billing from ar_master_account ama inner join ar_invoice ai on ai.customer_id = ama.customer_id where ai.invoice_number = @Invoice_Number";
                    masterAccount = (string)cmd.ExecuteScalar();
                });

            // This is an exact match on a one-letter flag, so "Y " with a trailing space, or
            // "Yes", counts as false.
            if (masterAccount == "Y" || masterAccount == "y")
                return true;
            else
                return false;
        }


        /// <summary>
        /// Passes the callback a grouped summary of the invoice's lines: one row per service-period
        /// label, catalog description and rate, with summed quantity and amount.
        /// </summary>
        public static void GetMasterAccountInvoiceSummary(string invoiceNumber, Action<IDataReader> doWithMeWhatYouWill)
        {
            if (doWithMeWhatYouWill == null)
            {
                throw new ArgumentNullException("doWithMeWhatYouWill", "FetchView requires a non-null action to execute.");
            }

            // GetInvoiceId runs as a separate query first. Its int result is formatted with the
            // invariant culture, so the text spliced into the SQL is plain digits, with a minus
            // sign only for a negative id.
            string invoiceId = GetInvoiceId(invoiceNumber).ToString(CultureInfo.InvariantCulture);

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("Invoice_Number", invoiceNumber, ParameterDirection.Input, 0) },
                cmd =>
                {
                    // A line shows its mm/dd/yyyy range when it starts on the 1st and the day
                    // after its end is also a 1st, meaning it spans whole months; otherwise it
                    // gets the label PRORATED CHARGES/CREDITS. For example, a line from the 1st to
                    // the 30th of a 30-day month shows its range, while one starting on the 15th
                    // is prorated. When the CASE matches the prorated label, the rate becomes
                    // NULL, so those lines group by description alone. Sorting is on the range
                    // text, so periods order by month before year.
                    cmd.CommandText = @"SELECT r.item_range, ait.Description AS item_description,
                            CASE WHEN r.item_range = 'Prorated Charges/Credits' THEN NULL ELSE itm.Rate END AS item_rate,
                            SUM(itm.Quantity) AS item_qty, SUM(itm.Amount) AS item_amount
                            FROM AR_Invoice_Item itm
                            INNER JOIN AR_Item ait ON ait.Item_Id = itm.Item_Id 
                            INNER JOIN (SELECT invoice_item_id,
                            CASE WHEN DAY(Service_Start_Date) = 1 AND DAY(DATEADD(d,1,Service_End_Date))=1 THEN
                            CONVERT(CHAR(10), Service_Start_Date, 101) + ' - ' + CONVERT(CHAR(10), Service_End_Date, 101)
                            ELSE 'PRORATED CHARGES/CREDITS' END AS item_range
                            FROM AR_Invoice_Item) AS r ON itm.invoice_item_id = r.invoice_item_id
                            WHERE (itm.Invoice_id = " + invoiceId + @") 
                            GROUP BY r.item_range,ait.Description,
                            CASE WHEN r.item_range = 'Prorated Charges/Credits' THEN NULL ELSE itm.Rate END
                            ORDER BY r.item_range,ait.Description, item_Rate";

                    using (var rdr = cmd.ExecuteReader())
                    {
                        doWithMeWhatYouWill(rdr);
                    }
                });

        }

        /// <summary>
        /// Passes the callback one row per invoice line, with customer number, site name, alarm
        /// account, the same period label as the summary, and the raw service dates. Rows are
        /// ordered by label, description, customer, site and alarm account. Lines with no
        /// AR_Customer_System row are left out, because that join is INNER.
        /// </summary>
        public static void GetMasterAccountInvoiceDetails(string invoiceNumber, Action<IDataReader> doWithMeWhatYouWill)
        {
            if (doWithMeWhatYouWill == null)
            {
                throw new ArgumentNullException("doWithMeWhatYouWill", "GetMasterAccountInvoiceDetails requires a non-null action to execute.");
            }

            // The invoice is resolved to its internal id first, and the id is then bound as the
            // Invoice_Id parameter in its invariant string form.
            string invoiceId = GetInvoiceId(invoiceNumber).ToString(CultureInfo.InvariantCulture);

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("Invoice_Id", invoiceId, ParameterDirection.Input, 0) },
                cmd =>
                {
                    // item_range is the service period, as in the summary view: the date range of a
                    // full-period item, else the prorated label.
                    cmd.CommandText = @"SELECT cu.Customer_Number AS customer_number, st.Business_Name AS site_name, sy.Alarm_Account AS system_number,
CASE WHEN DAY(itm.Service_Start_Date) = 1 AND DAY(DATEADD(d,1,itm.Service_End_Date))=1 THEN
CONVERT(CHAR(10), itm.Service_Start_Date, 101) + ' - ' + CONVERT(CHAR(10), itm.Service_End_Date, 101)
ELSE 'PRORATED CHARGES/CREDITS' END as item_range, ait.Description AS item_description, itm.Rate AS item_rate,
itm.Quantity AS item_qty, itm.Amount AS item_amount, itm.Service_Start_Date, itm.Service_End_Date
FROM AR_Invoice_Item itm
INNER JOIN AR_Item ait ON ait.Item_Id = itm.Item_Id
INNER JOIN AR_Customer_System sy ON itm.Customer_System_Id = sy.Customer_System_Id
INNER JOIN AR_Customer_Site st ON itm.Customer_Site_Id = st.Customer_Site_Id
INNER JOIN AR_Customer cu ON st.Customer_Id = cu.Customer_Id
INNER JOIN AR_Invoice inv ON itm.Invoice_Id = inv.Invoice_Id
WHERE (itm.Invoice_id = @Invoice_Id) 
ORDER BY item_range,ait.Description, cu.Customer_Number, st.Business_Name, sy.Alarm_Account";

                    using (var rdr = cmd.ExecuteReader())
                    {
                        doWithMeWhatYouWill(rdr);
                    }
                });

        }

        /// <summary>
        /// Returns the same line rows as GetMasterAccountInvoiceDetails, without the period label
        /// or dates, plus the site's Address_1. Rows are ordered by customer, then site, alarm
        /// account and description, so a caller can group lines by customer. Lines with no customer
        /// system row are left out by the INNER join.
        /// </summary>
        public static void GetMasterAccountInvoiceDetailsByCustomer(string invoiceNumber, Action<IDataReader> doWithMeWhatYouWill)
        {
            if (doWithMeWhatYouWill == null)
            {
                throw new ArgumentNullException("doWithMeWhatYouWill", "GetMasterAccountInvoiceDetailsByCustomer requires a non-null action to execute.");
            }

            // This is the same id lookup the other master-account readers do, adding one extra
            // query per call.
            string invoiceId = GetInvoiceId(invoiceNumber).ToString(CultureInfo.InvariantCulture);

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("Invoice_Id", invoiceId, ParameterDirection.Input, 0) },
                cmd =>
                {
                    cmd.CommandText = @"SELECT cu.Customer_Number AS customer_number, st.Business_Name AS site_name, sy.Alarm_Account AS system_number,
ait.Description AS item_description, itm.Rate AS item_rate,
itm.Quantity AS item_qty, itm.Amount AS item_amount, st.Address_1
FROM AR_Invoice_Item itm
INNER JOIN AR_Item ait ON ait.Item_Id = itm.Item_Id
INNER JOIN AR_Customer_System sy ON itm.Customer_System_Id = sy.Customer_System_Id
INNER JOIN AR_Customer_Site st ON itm.Customer_Site_Id = st.Customer_Site_Id
INNER JOIN AR_Customer cu ON st.Customer_Id = cu.Customer_Id
INNER JOIN AR_Invoice inv ON itm.Invoice_Id = inv.Invoice_Id
WHERE (itm.Invoice_id = @Invoice_Id) 
ORDER BY cu.Customer_Number, st.Business_Name, sy.Alarm_Account, ait.Description";

                    using (var rdr = cmd.ExecuteReader())
                    {
                        doWithMeWhatYouWill(rdr);
                    }
                });

        }

        /// <summary>
        /// Passes the callback the header totals of one invoice: Amount, Credit, Payment,
        /// Tax_Amount and Net_Due from its AR_Invoice row. Tax_Amount here excludes GST_Tax_Amount,
        /// unlike FetchView's tax column.
        /// </summary>
        public static void GetMasterAccountTotals(string invoiceNumber, Action<IDataReader> doWithMeWhatYouWill)
        {
            if (doWithMeWhatYouWill == null)
            {
                throw new ArgumentNullException("doWithMeWhatYouWill", "FetchView requires a non-null action to execute.");
            }

            string invoiceId = GetInvoiceId(invoiceNumber).ToString(CultureInfo.InvariantCulture);

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, new[] { Database.SetParam("Invoice_Number", invoiceNumber, ParameterDirection.Input, 0) },
                cmd =>
                {
                    // The id is spliced in as invariant digits from GetInvoiceId, so the query
                    // returns only the AR_Invoice rows with that Invoice_Id.
                    cmd.CommandText = @"SELECT Amount, Credit, Payment, Tax_Amount, Net_Due FROM AR_Invoice WHERE Invoice_id = " + invoiceId;

                    // The callback reads the returned row itself, and the reader is disposed once
                    // the callback returns.
                    using (var rdr = cmd.ExecuteReader())
                    {
                        doWithMeWhatYouWill(rdr);
                    }
                });

        }

        #endregion
    }
}
