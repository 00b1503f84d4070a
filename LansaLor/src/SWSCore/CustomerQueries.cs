/*
 * Runs SQL Server lookups against the customer account tables through the connection returned by
 * Database.GetConnMain. Each method builds a parameterized text command inside
 * ExecuteCommandWhileOpen and maps reader rows into the small result classes declared at the end.
 * GetRegistrationCode resolves one customer number, and CustomerHasEmailAddr probes five email
 * sources in turn, stopping at the first hit. FindCustomersByEmail and FindCustomersByPhone each
 * build one large query and return every matching customer. The methods share no state, and each
 * catches any exception, logs it through AppErrors and returns what it had gathered instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MelneRex.Data;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Contains database queries related to Qualelix's AR_Customer table and views.
    /// </summary>
    public static class CustomerQueries
    {
        /// <summary>
        /// Gets the registration code for a customer
        /// given the Qualelix customer number.
        /// </summary>
        /// <param name="custNumber">The customer # or bill-to number.</param>
        /// <returns>The <see cref="AR_Customer_Reg_Code"/> instance.</returns>
        public static AR_Customer_Reg_Code GetRegistrationCode(string custNumber)
        {
            // Null, empty or whitespace-only numbers return null without touching the database,
            // the same result as an unknown number or a failed query, so callers cannot tell these
            // cases apart.
            if (String.IsNullOrWhiteSpace(custNumber))
                return null;

            // Stays null unless the reader finds a row; the lambda below assigns it, and it
            // carries the result out of the command callback.
            AR_Customer_Reg_Code custRegCode = null;

            try
            {
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    cmd.CommandText = $@"select Customer_Id, Registration_Code from AR_Customer where Customer_Number = @custNumber";
                    // The number is bound as a VarChar(15) parameter rather than spliced into the
                    // SQL; input longer than 15 characters is sent truncated to 15, and then
                    // matches the customer whose number equals that prefix.
                    cmd.Parameters.Add(new SqlParameter("@custNumber", SqlDbType.VarChar, 15) { Value = custNumber });
                    
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // Only the first row is read, so if several customers shared a number,
                        // which one is returned depends on the row order the server sends back.
                        if (rdr.Read())
                        {
                            // A database NULL Registration_Code is read as a null string.
                            custRegCode = new AR_Customer_Reg_Code
                            {
                                Customer_Id = (int)rdr["Customer_Id"],
                                Registration_Code = rdr["Registration_Code"] as string
                            };
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast of Customer_Id, is logged and swallowed;
                // the object initializer had not completed, so the method returns null.
                AppErrors.LogToFile("Error in GetRegistrationCode: " + e.GetErrorMsg());
            }

            return custRegCode;
        }

        /// <summary>
        /// Determines if a customer has a particular email address available
        /// as either a bill-to or site email address.
        /// </summary>
        /// <param name="customerId">The customer Id.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <returns>True if found, false if not found.</returns>
        public static bool CustomerHasEmailAddr(int customerId, string emailAddress)
        {
            // Ids below 2 (1, 0 and negatives) and blank addresses short-circuit to false with no
            // query.
            if (customerId < 2 || String.IsNullOrWhiteSpace(emailAddress))
                return false;

            // Holds the result of the latest check; each later check overwrites it, and a hit
            // returns straight away.
            var hasEmail = false;
            // The five lookups run as separate commands in a fixed order: bill-to email, extra
            // bill-to emails, site email, bill-to contacts, site contacts. A match in
            // AR_Customer_Bill costs one round trip, while a miss everywhere costs five.
            try
            {
                // Check AR_Customer_Bill table first.
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    // isnull turns a NULL E_Mail into an empty string, and a blank address never
                    // reaches this point, so rows without an email cannot match. Inactive <> 'Y'
                    // is a plain comparison, so a row whose Inactive is NULL also fails it and is
                    // skipped.
                    cmd.CommandText = $@"select 1 from AR_Customer_Bill " +
                        $"where Customer_Id = @customerId and Inactive <> 'Y' and isnull(E_Mail, '') = @email";
                    cmd.Parameters.Add(new SqlParameter("@customerId", SqlDbType.Int) { Value = customerId });
                    // The VarChar(50) parameter size sends addresses longer than 50 characters
                    // truncated to 50.
                    cmd.Parameters.Add(new SqlParameter("@email", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        // Read() is true when at least one row exists, which is all the check
                        // needs.
                        hasEmail = rdr.Read();
                    }
                });
                if (hasEmail)
                    return true;

                // Check AR_Customer_Bill_Email table.
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    // Both the bill-to row and its extra email row must be active for a match.
                    cmd.CommandText = $@"select 1 from AR_Customer_Bill b " + 
                        $"join AR_Customer_Bill_Email e on e.Customer_Bill_Id = b.Customer_Bill_Id " +
                        $"where b.Customer_Id = @customerId and b.Inactive <> 'Y' and e.Inactive <> 'Y' and isnull(e.Email_Address, '') = @email";
                    cmd.Parameters.Add(new SqlParameter("@customerId", SqlDbType.Int) { Value = customerId });
                    cmd.Parameters.Add(new SqlParameter("@email", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        hasEmail = rdr.Read();
                    }
                });
                if (hasEmail)
                    return true;

                // Check AR_Customer_Site table.
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    cmd.CommandText = $@"select 1 from AR_Customer_Site " +
                        $"where Customer_Id = @customerId and Inactive <> 'Y' and isnull(E_Mail, '') = @email";
                    cmd.Parameters.Add(new SqlParameter("@customerId", SqlDbType.Int) { Value = customerId });
                    cmd.Parameters.Add(new SqlParameter("@email", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        hasEmail = rdr.Read();
                    }
                });
                if (hasEmail)
                    return true;

                // Check bill-to contacts
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    // A contact counts only when it is active and linked through AR_Bill_Contact
                    // to one of this customer's active bill-to records.
                    cmd.CommandText = $@"select 1 from AR_Customer_Bill b " +
                        $"join AR_Bill_Contact bc on bc.Bill_Id = b.Customer_Bill_Id " +
                        $"join AR_Customer_Contact cc on cc.Customer_Contact_Id = bc.Contact_Id " +
                        $"where b.Customer_Id = @customerId and b.Inactive <> 'Y' and cc.Inactive <> 'Y' and isnull(cc.E_Mail, '') = @email";
                    cmd.Parameters.Add(new SqlParameter("@customerId", SqlDbType.Int) { Value = customerId });
                    cmd.Parameters.Add(new SqlParameter("@email", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        hasEmail = rdr.Read();
                    }
                });
                if (hasEmail)
                    return true;

                // Check site contacts
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {

                    // Same test as the bill-to contacts but through AR_Site_Contact and active
                    // sites; as the last source, its result is returned as is.
                    cmd.CommandText = $@"select 1 from AR_Customer_Site s " +
                        $"join AR_Site_Contact sc on sc.Site_Id = s.Customer_Site_Id " +
                        $"join AR_Customer_Contact cc on cc.Customer_Contact_Id = sc.Contact_Id " +
                        $"where s.Customer_Id = @customerId and s.Inactive <> 'Y' and cc.Inactive <> 'Y' and isnull(cc.E_Mail, '') = @email";
                    cmd.Parameters.Add(new SqlParameter("@customerId", SqlDbType.Int) { Value = customerId });
                    cmd.Parameters.Add(new SqlParameter("@email", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        hasEmail = rdr.Read();
                    }
                });
            }
            catch (Exception e)
            {
                // A failure in any check is logged and the method returns false, because every
                // check that completed before it had missed and a hit returns early.
                AppErrors.LogToFile("Error in CustomerHasEmailAddr: " + e.GetErrorMsg());
            }

            return hasEmail;
        }

        /// <summary>
        /// Finds all customer accounts that contain a given email address.
        /// All sources of email addresses are included: bill-to, site, main extra emails, and contacts.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="excludeInactive">True to exclude inactive records (the default), or false to include everything.</param>
        /// <returns>The list of customers found.</returns>
        public static List<AR_Customer_By_Email> FindCustomersByEmail(string emailAddress, bool excludeInactive = true)
        {
            // A blank address returns null rather than an empty list, so callers must handle both.
            if (String.IsNullOrWhiteSpace(emailAddress))
                return null;

            // distinct is needed because the left joins multiply rows: a customer with three
            // bill-to records and two sites yields up to six joined rows before the where clause,
            // and several of them can match.
            var sb = new StringBuilder("select distinct c.Customer_Number, c.Customer_Name, c.Registration_Code ");
            sb.AppendLine();
            sb.AppendLine("from AR_Customer c ");
            sb.Append("left join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id ");
            // The inactive filters sit in the join conditions, not the where clause, so an
            // inactive child row becomes NULL columns and the customer can still match through
            // another source. AppendLine with an empty string still ends the line when the filter
            // is off.
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.Append("left join AR_Customer_Bill_Email be on be.Customer_Bill_Id = b.Customer_Bill_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(be.InActive, '') <> 'Y' " : string.Empty);
            sb.Append("left join AR_Customer_Site s on s.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            // Contacts are joined by email alone, across all customers; the AR_Bill_Contact and
            // AR_Site_Contact joins below tie a matching contact back to this customer's bill-to
            // or site records.
            sb.Append("left join AR_Customer_Contact cc on cc.E_Mail = @emailAddress ");
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("left join AR_Bill_Contact bc on bc.Contact_Id = cc.Customer_Contact_Id and bc.Bill_Id = b.Customer_Bill_Id ");
            sb.AppendLine("left join AR_Site_Contact sc on sc.Contact_Id = cc.Customer_Contact_Id and sc.Site_Id = s.Customer_Site_Id ");
            // A customer is kept when any of three sources matches: its bill-to email or one of
            // that bill-to's extra emails, its site email, or a contact with the address linked to
            // its bill-to or site. The is not null tests confirm the left join actually found a
            // row.
            sb.AppendLine("where (b.Customer_Bill_Id is not null and (b.E_Mail = @emailAddress or be.Email_Address = @emailAddress)) or ");
            sb.AppendLine("(s.Customer_Site_Id is not null and s.E_Mail = @emailAddress) or ");
            sb.AppendLine("(cc.Customer_Contact_Id is not null and (bc.Bill_Id is not null or sc.Site_Id is not null)) ");
            sb.Append("order by c.Customer_Number");
            string sql = sb.ToString();

            // Rows are collected here, so rows read before an error are still returned; with no
            // match the list is empty, not null.
            var custList = new List<AR_Customer_By_Email>();
            try
            {
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {
                    cmd.CommandText = sql;
                    // This one parameter fills every @emailAddress in the query; its VarChar(50)
                    // size truncates longer addresses.
                    cmd.Parameters.Add(new SqlParameter("@emailAddress", SqlDbType.VarChar, 50) { Value = emailAddress });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // These direct string casts throw on a NULL name or number; the
                            // error is logged and the rows read so far are returned.
                            custList.Add(new AR_Customer_By_Email
                            {
                                Customer_Name = (string)rdr["Customer_Name"],
                                Customer_Number = (string)rdr["Customer_Number"],
                                Registration_Code = rdr["Registration_Code"] as string
                            });
                        }
                    }
                });
            }
            catch (Exception e)
            {
                AppErrors.LogToFile("Error in FindCustomersByEmail: " + e.GetErrorMsg());
            }

            return custList;
        }

        /// <summary>
        /// Finds all customer accounts that contain a given phone number.
        /// The phone number is only checked against bill-to, site, and contact records (main extra phones are not checked).
        /// Only records that contain an email address (required) and are in active status are returned.
        /// </summary>
        /// <param name="phoneNumber">The phone number.</param>
        /// <param name="emailRequired">True to only check records that contain an email address (the default), or false to check all records with the given phone number.</param>
        /// <param name="excludeInactive">True to exclude inactive records (the default), or false to include everything.</param>
        /// <returns>The list of customers found.</returns>
        public static List<AR_Customer_By_Phone> FindCustomersByPhone(string phoneNumber, bool emailRequired = true, bool excludeInactive = true)
        {
            // A blank number returns null rather than an empty list.
            if (String.IsNullOrWhiteSpace(phoneNumber))
                return null;

            // The query is a union of fourteen selects, one per place a number can be stored:
            // bill-to and site Phone_1, Phone_2 and Fax, plus Phone, Fax, Pager and Mobile for
            // contacts linked to bill-to records and to sites. Each select returns the email of
            // the record that matched, so one customer can appear once per distinct email.
            var sb = new StringBuilder("select distinct c.Customer_Number, c.Customer_Name, c.Registration_Code, b.E_Mail ");
            sb.AppendLine();
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id and b.Phone_1 = @phone ");
            // With emailRequired, a record whose email is NULL or empty cannot match. Append
            // rather than AppendLine keeps both filters in the same join condition line.
            sb.Append(emailRequired ? "and isnull(b.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            // union (not union all) drops duplicate rows across all selects, so a customer whose
            // bill-to Phone_1 and Phone_2 both equal the number, with the same email, appears
            // once.
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, b.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id and b.Phone_2 = @phone ");
            sb.Append(emailRequired ? "and isnull(b.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, b.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id and b.Fax = @phone ");

            sb.Append(emailRequired ? "and isnull(b.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, s.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id and s.Phone_1 = @phone ");
            sb.Append(emailRequired ? "and isnull(s.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, s.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id and s.Phone_2 = @phone ");
            sb.Append(emailRequired ? "and isnull(s.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, s.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id and s.Fax = @phone ");
            sb.Append(emailRequired ? "and isnull(s.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Bill_Contact bc on bc.Bill_Id = b.Customer_Bill_Id ");
            // cross apply computes the 1-based position of the first 'x' in the number so the
            // contact join can split off an extension; it comes before that join so ext.pos is in
            // scope there.
            sb.AppendLine("cross apply(select charindex('x', @phone) as pos) as ext ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = bc.Contact_Id ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            // These lines continue the contact join condition. For @phone '555-1234x12', pos is 9,
            // so cc.Phone must equal '555-1234' and cc.Extension must equal '12' (from position
            // 10, up to 25 characters). With no 'x', pos is 0; with a leading 'x', it is 1. In
            // both cases the whole number must equal cc.Phone and the contact must have no
            // extension.
            sb.AppendLine("  and cc.Phone = case when ext.pos > 1 then left(@phone, ext.pos - 1) else @phone end " );
            sb.AppendLine("  and isnull(cc.Extension, '') = case when ext.pos > 1 then substring(@phone, ext.pos + 1, 25) else '' end " );
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Bill_Contact bc on bc.Bill_Id = b.Customer_Bill_Id ");
            // The fax, pager and mobile branches compare the whole number, with no extension
            // split.
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = bc.Contact_Id and cc.Fax = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Bill_Contact bc on bc.Bill_Id = b.Customer_Bill_Id ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = bc.Contact_Id and cc.Pager = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Bill b on b.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(b.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Bill_Contact bc on bc.Bill_Id = b.Customer_Bill_Id ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = bc.Contact_Id and cc.Mobile = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            // The site contact branches mirror the bill-to contact ones, linked through
            // AR_Site_Contact instead.
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Site_Contact sc on sc.Site_Id = s.Customer_Site_Id ");
            sb.AppendLine("cross apply(select charindex('x', @phone) as pos) as ext ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = sc.Contact_Id ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("  and cc.Phone = case when ext.pos > 1 then left(@phone, ext.pos - 1) else @phone end " );
            sb.AppendLine("  and isnull(cc.Extension, '') = case when ext.pos > 1 then substring(@phone, ext.pos + 1, 25) else '' end " );
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Site_Contact sc on sc.Site_Id = s.Customer_Site_Id ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = sc.Contact_Id and cc.Fax = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Site_Contact sc on sc.Site_Id = s.Customer_Site_Id ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = sc.Contact_Id and cc.Pager = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("union ");
            sb.AppendLine("select c.Customer_Number, c.Customer_Name, c.Registration_Code, cc.E_Mail ");
            sb.AppendLine("from AR_Customer c ");
            sb.Append("join AR_Customer_Site s on s.Customer_Id = c.Customer_Id ");
            sb.AppendLine(excludeInactive ? "and isnull(s.Inactive, '') <> 'Y' " : string.Empty);
            sb.AppendLine("join AR_Site_Contact sc on sc.Site_Id = s.Customer_Site_Id ");
            sb.Append("join AR_Customer_Contact cc on cc.Customer_Contact_Id = sc.Contact_Id and cc.Mobile = @phone ");
            sb.Append(emailRequired ? "and isnull(cc.E_Mail, '') <> '' " : string.Empty);
            sb.AppendLine(excludeInactive ? "and isnull(cc.Inactive, '') <> 'Y' " : string.Empty);
            // Orders the whole union result; Customer_Number names the union's output column, so
            // it carries no table alias.
            sb.AppendLine("order by Customer_Number");
            string sql = sb.ToString();

            var custList = new List<AR_Customer_By_Phone>();
            try
            {
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
                {
                    cmd.CommandText = sql;
                    // Matching is exact equality on a VarChar(25) value, so spacing and
                    // punctuation must match the stored number, and longer input is truncated to
                    // 25 characters.
                    cmd.Parameters.Add(new SqlParameter("@phone", SqlDbType.VarChar, 25) { Value = phoneNumber });

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            custList.Add(new AR_Customer_By_Phone
                            {
                                Customer_Name = (string)rdr["Customer_Name"],
                                Customer_Number = (string)rdr["Customer_Number"],
                                E_mail = rdr["E_Mail"] as string,
                                Registration_Code = rdr["Registration_Code"] as string
                            });
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // A failure is logged, and the rows read before it are returned.
                AppErrors.LogToFile("Error in FindCustomersByPhone: " + e.GetErrorMsg());
            }

            return custList;
        }

    }

    /// <summary>
    /// Result of GetRegistrationCode: the customer's id and its registration code, which is null
    /// when the column is NULL.
    /// </summary>
    public class AR_Customer_Reg_Code
    {
        public int Customer_Id { get; set; }
        public string Registration_Code { get; set; }
    }

    /// <summary>
    /// One row of FindCustomersByEmail; because only customer columns are selected with distinct,
    /// each customer appears once.
    /// </summary>
    public class AR_Customer_By_Email
    {
        public string Customer_Number { get; set; }
        public string Customer_Name { get; set; }
        public string Registration_Code { get; set; }
    }

    /// <summary>
    /// One row of FindCustomersByPhone; unlike the email result, a customer can appear in several
    /// rows that differ only in E_mail.
    /// </summary>
    public class AR_Customer_By_Phone
    {
        public string Customer_Number { get; set; }
        public string Customer_Name { get; set; }
        public string Registration_Code { get; set; }
        /// <summary>
        /// Email of the bill-to, site or contact record whose number matched; it can be null only
        /// when emailRequired is false.
        /// </summary>
        public string E_mail { get; set; }
    }
}
