/*
 * Describes a customer bank account for ACH: routing and account numbers, prenote flags,
 * auto-processing day, token and non-recurring limits. It has load, add, update and routing number
 * validation.
 */
namespace LansaLor.SWSBill {
    public interface ICustomerBank {
        string Customer_Number { get; set; }
        string Routing_Number { get; set; }
        string Account_Number { get; set; }
        bool Prenote_Required { get; set; }
        bool Prenote_Done { get; set; }
        string Checking_or_Savings { get; set; }
        string Payment_Method { get; set; }
        string Bank_Account_Name { get; set; }
        bool Auto_Process { get; set; }
        int AutoDay { get; set; }
        string Last_Four { get; set; }
        bool Scanned { get; set; }
        string Ach_Direct_Token { get; set; }
        int Customer_Bank_Id { get; set; }
        string Bank_Name { get; set; }
        int Bank_ID { get; set; }
        bool Encrypted { get; set; }
        string Token { get; set; }
        /// <summary>
        /// Unlike ICreditCard, the manager here has a public setter as well as Bind.
        /// </summary>
        IAchManager Manager { get; set; }
        int DbRef { get; set; }
        decimal MaxNonRecurAmount { get; set; }
        string UsedForNonRecurAuto { get; set; }
        bool Print_Cycle_Invoices { get; set; }

        bool Load(int id);
        bool Update(string usercode);
        bool Add(string usercode);
        /// <summary>
        /// Takes the routing number as a string, which keeps any leading zeros that a numeric type
        /// would drop.
        /// </summary>
        bool ValidateRoutingNumber(string dg);
        void BankAdd();
        void Bind(IAchManager ach, int bankID = 0);
        void Refresh();
    }
}
