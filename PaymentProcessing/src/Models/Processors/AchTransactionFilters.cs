/*
 * Bundles the criteria, paging and sort settings for querying ACH transactions, together with the
 * TotalRows and TotalAmount values. Clone makes a property-by-property copy, so a filter can be
 * changed without altering the one it came from. ToString flattens the settings into one line and
 * prints "null" for missing status, branch code, card and merchant strings.
 */
using System;
using System.Text;

namespace PaymentProcessing.Models.Processors
{
    public class AchTransactionFilters
    {
        public string TransactionStatus { get; set; }
        public bool IncludeInactive { get; set; }
        public int BranchId { get; set; }
        public string BranchCode { get; set; }
        public DateTime HoldDate { get; set; }
        public string CreditCard { get; set; }
        public string MerchantId { get; set; }
        public bool ApplyPaging { get; set; }
        public int PageNum { get; set; }
        public int PageRows { get; set; }
        public int TotalRows { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Both clauses start as empty strings. ToString prints them without a "null" substitution,
        /// so a null assigned later appears as nothing.
        /// </summary>
        public string OrderByClause { get; set; } = "";
        public string WhereClause { get; set; } = "";

        public bool IsOrderByDateField { get; set; }

        /// <summary>
        /// Copies all fifteen properties. Strings are copied by reference, which cannot leak
        /// changes because strings are immutable.
        /// </summary>
        public AchTransactionFilters Clone()
        {
            return new AchTransactionFilters()
            {
                ApplyPaging = ApplyPaging,
                BranchCode = BranchCode,
                BranchId = BranchId,
                CreditCard = CreditCard,
                HoldDate = HoldDate,
                IncludeInactive = IncludeInactive,
                IsOrderByDateField = IsOrderByDateField,
                MerchantId = MerchantId,
                OrderByClause = OrderByClause,
                PageNum = PageNum,
                PageRows = PageRows,
                TransactionStatus = TransactionStatus,
                WhereClause = WhereClause,
                TotalRows = TotalRows,
                TotalAmount = TotalAmount
            };
        }

        /// <summary>
        /// IsOrderByDateField is the one property left out. HoldDate and TotalAmount are printed
        /// with the current culture's default formatting.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Status: " + (TransactionStatus ?? "null"));
            sb.Append(", BranchId: " + BranchId);
            sb.Append(", BranchCode: " + (BranchCode ?? "null"));
            sb.Append(", HoldDate: " + HoldDate);
            sb.Append(", CreditCard: " + (CreditCard ?? "null"));
            sb.Append(", MerchantId: " + (MerchantId ?? "null"));
            sb.Append(", ApplyPaging: " + ApplyPaging.ToString());
            sb.Append(", PageNum: " + PageNum);
            sb.Append(", PageRows: " + PageRows);
            sb.Append(", TotalRows: " + TotalRows);
            sb.Append(", TotalAmount: " + TotalAmount);
            sb.Append(", IncludeInactive: " + IncludeInactive.ToString());
            sb.Append(", Where: " + WhereClause);
            sb.Append(", Order By: " + OrderByClause);
            return sb.ToString();
        }
    }
}
