/*
 * Holds one customer credit card and saves it through stored procedures: Add inserts it, Load
 * reads it, Update rewrites it and the static Delete removes it. Before saving, a card gets a
 * token in one of two ways. When the new EFT API is on, ManagePaymentMethods and the configured
 * processor supply it; otherwise Tokenize and ResendToken call FenleLioClass. Add, Load and Update
 * first run _InternalBind, which can refresh the IAchManager and reload the stored row over the
 * current properties. CardNumber holds either a plain or an encrypted number, and the Encrypted
 * flag records which; Tokenize clears it. Validate checks a number's prefix and length for its
 * card type, then applies a Luhn checksum.
 */
using System;
using MelneRex.Data;
using PaymentProcessing.Processors;
using LansaLor.QualelixEFT;
using LansaLor.SWSCore;
using CC = LansaLor.VBCode.VBCode;
using FenleLio;
using MelneRex;
using System.Data;
using System.Data.SqlClient;
using StructureMap;

namespace LansaLor.SWSBill
{
    public class CreditCard : ICreditCard
    {
        /// <summary>
        /// Used only by TestCardExists, GetAmountOfPendingEfts and ReassignPendingTransactions;
        /// Add, Load, Update and Delete go through the static Database.GetConnMain instead.
        /// </summary>
        private ILansaLorDbConnectionFactory _Db;
        /// <summary>
        /// Assigned only when _usingNewEFTAPI is true; otherwise it keeps the enum's default value.
        /// </summary>
        private ProcessorType _paymentProcessor;        
        /// <summary>
        /// Fixed once in the constructor; it chooses between the processor tokenization path and
        /// the FenleLio path in Add and Update.
        /// </summary>
        private bool _usingNewEFTAPI;

        #region properties
        public int Customer_CC_Id
        {
            get;
            set;
        }

        public string CustomerNumber
        {
            get;
            set;
        }

        public string CardNumber
        {
            get;
            set;
        }

        public string SubmitFormat
        {
            get;
            set;
        }

        public string CardTypeCode
        {
            get;
            set;
        }

        internal CreditCardType CreditCardType
        {
            get;
            set;
        }

        public string BillingAddress
        {
            get;
            set;
        }

        public string BillingPostalCode
        {
            get;
            set;
        }

        public string ExpirationYear
        {
            get;
            set;
        }

        public string ExpirationMonth
        {
            get;
            set;
        }

        public string AccountName
        {
            get;
            set;
        }

        public bool UseForAutoPay
        {
            get;
            set;
        }

        /// <summary>
        /// True when CardNumber holds the CC.Encrypt form. Load sets it whenever the stored value
        /// doesn't parse as an int, which includes the empty string left after tokenization.
        /// </summary>
        public bool Encrypted
        {
            get;
            set;
        }

        public int AutoDay
        {
            get;
            set;
        }

        public string LastFour
        {
            get;
            set;
        }

        public string Payment_method
        {
            get;
            set;
        }

        /// <summary>
        /// An empty token means the card is untokenized. Load then builds SubmitFormat from the
        /// decrypted number instead of "PM=" plus the token.
        /// </summary>
        public string Token
        {
            get;
            set;
        }

        public IAchManager Manager { get; private set; }

        public string SecurityCode
        {
            get;
            set;
        }

        public decimal MaxNonRecurAmount { get; set; }

        public bool Print_Cycle_Invoices { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UsedForNonRecurAuto { get; set; }

        public string PaymentMethodId { get; set; }
        #endregion

        /// <summary>
        /// AutoDay falls back to 0 when the setting is missing. Under the new EFT API, the
        /// PaymentProcessor setting is uppercased before it is compared, so "forte" selects Forte;
        /// any value other than FORTE or INTEGRAPAY makes construction throw.
        /// </summary>
        public CreditCard(IAppSettings settings, IAchManager manager, ILansaLorDbConnectionFactory db)
        {
            AutoDay = settings.GetInt("AutoHoldDayDefault", 0);
            MaxNonRecurAmount = 0;
            UsedForNonRecurAuto = "N";
            Manager = manager;
            _Db = db;
            _usingNewEFTAPI = QualelixEFTCommon.CheckCompanyUsingNewEFTAPI();
            if(_usingNewEFTAPI)
            {
                var p = settings.GetString("PaymentProcessor","").ToUpper();
                if(p == "FORTE")
                {
                    _paymentProcessor = ProcessorType.Forte;                    
                }
                else if(p == "INTEGRAPAY")
                {
                    _paymentProcessor = ProcessorType.IntegraPay;                    
                }
                else
                    throw new Exception("Unknown value for setting PaymentProcessor found in web.config!");
            }
        }

        public string NormalizeCardtype(string cardtype)
        {
            return _NormalizeCardType(cardtype);
        }

        /// <summary>
        /// Returns false only when no manager is bound. The manager is refreshed and Bind rerun
        /// only for an unsaved card (id 0) or when a positive customerId is passed. If
        /// Customer_CC_Id is already set in that case, Bind calls Load, which overwrites the
        /// current properties with the stored row.
        /// </summary>
        private bool _InternalBind(int customerId = 0)
        {
            if (Manager == null)
            {
                return false;
            }

            if (Customer_CC_Id == 0 || customerId > 0)
            {
                Manager.Refresh(customerId);
                Bind(Manager, Customer_CC_Id);
            }

            return true;
        }

        /// <summary>
        /// Encrypts a plain CardNumber before passing it to the processor. A null or empty result
        /// means tokenization failed, and both callers turn that into an exception.
        /// </summary>
        private string tokenizeCCusingNewEFTAPI()
        {
            if (!string.IsNullOrEmpty(CardNumber) && !Encrypted)
            {
                CardNumber = CC.Encrypt(CardNumber);
                Encrypted = true;
            }
            ManagePaymentMethods PaymentMethodsMgr;
            switch (_paymentProcessor)
            {
                case ProcessorType.Forte:
                    PaymentMethodsMgr = new ManagePaymentMethods(ProcessorType.Forte);
                    break;
                case ProcessorType.IntegraPay:
                    PaymentMethodsMgr = new ManagePaymentMethods(ProcessorType.IntegraPay);
                    break;
                default:
                    throw new Exception("Unknown value for setting PaymentProcessor found in web.config!");
            }
            PaymentMethodsMgr.BuildCreditCardInfo(CustomerNumber, AccountName, ExpirationMonth, ExpirationYear, CardNumber, CardTypeCode, BillingAddress, BillingPostalCode);
            return PaymentMethodsMgr.TokenizeCustomerCC();
        }

        /// <summary>
        /// Exceptions from binding, tokenization or the procedure all reach HandleError, and Add
        /// then returns false. It returns true only when the procedure hands back a positive
        /// customer_cc_id.
        /// </summary>
        public bool Add(string userCode, int customerId)
        {

            try
            {
                //Defaulted to false and set to true for success message after call to database.
                var success = false;
                if (!_InternalBind(customerId))
                {
                    return false;
                }

                // Keeps the last four characters by removing the rest, so "4111111111111111" (16
                // chars) loses 12 and leaves "1111". A null number, or one shorter than 4
                // characters, throws here and ends in the catch below.
                LastFour = CardNumber.Remove(0, CardNumber.Length - 4);
                if (_usingNewEFTAPI)
                {
                    Token = tokenizeCCusingNewEFTAPI();
                    if (string.IsNullOrEmpty(Token))
                        throw new Exception($"Failed to tokentize credit card XXXXXXXX{LastFour} for customer # {CustomerNumber}!");
                }
                Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, null, cmd =>
                {
                    cmd.CommandText = "web_Customer_CC_Add";

                    cmd.Parameters.Add(Database.SetParam("customer_number", CustomerNumber, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("card_type", _NormalizeCardType(CardTypeCode.ToUpper()), ParameterDirection.Input, 4));
                    cmd.Parameters.Add(Database.SetParam("last_four", LastFour, ParameterDirection.Input, 4));

                    // Don't ever try to send encrypted card numbers through...
                    if (!string.IsNullOrEmpty(CardNumber) && !Encrypted)
                    {
                        // Under the new EFT API, tokenizeCCusingNewEFTAPI has usually encrypted
                        // the number already, so this mainly applies on the FenleLio path.
                        CardNumber = CC.Encrypt(CardNumber);
                        Encrypted = true;
                    }

                    cmd.Parameters.Add(Database.SetParam("expiration_month", ExpirationMonth, ParameterDirection.Input, 2));
                    // Assumes a four-character year: "2027" loses its first two characters and
                    // becomes "27". Update, unlike this line, also accepts a two-character year.
                    cmd.Parameters.Add(Database.SetParam("expiration_year", ExpirationYear.Remove(0, 2), ParameterDirection.Input, 2));
                    cmd.Parameters.Add(Database.SetParam("account_name", AccountName, ParameterDirection.Input, 22));
                    cmd.Parameters.Add(Database.SetParam("payment_method", Payment_method, ParameterDirection.Input, 25));
                    cmd.Parameters.Add(Database.SetParam("customer_address", BillingAddress, ParameterDirection.Input, 35));
                    cmd.Parameters.Add(Database.SetParam("customer_postalcode", BillingPostalCode, ParameterDirection.Input, 10));
                    // Always sent as an empty string; the SecurityCode property is never passed to
                    // the procedure.
                    cmd.Parameters.Add(Database.SetParam("security_code", "", ParameterDirection.Input, 8));
                    cmd.Parameters.Add(Database.SetParam("auto_process", UseForAutoPay ? "Y" : "N", ParameterDirection.Input, 1));
                    cmd.Parameters.Add(Database.SetParam("auto_day", AutoDay));
                    cmd.Parameters.Add(Database.SetParam("Print_Cycle_Invoices", Print_Cycle_Invoices ? "Y" : "N", ParameterDirection.Input, 1));

                    // Runs only on the FenleLio path when no token exists yet. Tokenize decrypts
                    // the number encrypted above, stores the token, then blanks CardNumber, so
                    // card_number below is saved as "".
                    if (Manager.DbVersion > 5.3 && Manager.CreditCardsUseTokens() && string.IsNullOrEmpty(Token)) Tokenize();
                    cmd.Parameters.Add(Database.SetParam("card_number", CardNumber.ToStringOrDefault(""), ParameterDirection.Input, 16));
                    cmd.Parameters.Add(Database.SetParam("ach_direct_token", Token.ToStringOrDefault(""), ParameterDirection.Input, 50));

                    cmd.Parameters.Add(Database.SetParam("UsedForNonRecurAuto", UsedForNonRecurAuto.ToStringOrDefault(""), ParameterDirection.Input, 0));
                    // Amounts of 0.10 or less are sent as an empty string, so 0.05 and 0 both
                    // become "", while 25 is sent as a decimal.
                    cmd.Parameters.Add(MaxNonRecurAmount > .1M ? Database.SetParam("MaxNonRecurAmount", MaxNonRecurAmount, ParameterDirection.Input, 0)
                        : Database.SetParam("MaxNonRecurAmount", "", ParameterDirection.Input, 0));

                    // Output parameter seeded with the current id; its returned value replaces
                    // Customer_CC_Id below.
                    cmd.Parameters.Add(Database.SetParam("customer_cc_id", this.Customer_CC_Id, ParameterDirection.Output));

                    cmd.ExecuteNonQuery();

                    this.Customer_CC_Id = (int)Database.GetRowValue(cmd.Parameters["customer_cc_id"].Value, typeof(int));
                    if (this.Customer_CC_Id > 0)
                    {
                        success = true;
                        // The edit log uses an IAchManager resolved from the StructureMap
                        // container, not the bound Manager, and it records only the masked last
                        // four digits.
                        ObjectFactory.GetInstance<IAchManager>().LogCustomerEdit(this.CustomerNumber, "Added Credit Card XXXXXXXX" + LastFour, "A", userCode);
                    }
                });

                return success;
            }
            catch (Exception ex)
            {
                ex.HandleError();
            }

            return false;
        }

        /// <summary>
        /// Reads the first row returned by web_Customer_CC_Refresh. The direct casts throw if any
        /// read column is DBNull, and an exception here propagates because Load has no catch.
        /// </summary>
        public bool Load(int customerCCIdToLoad)
        {
            if (!_InternalBind())
            {
                return false;
            }

            //Defaulted to false and set to true for success message after call to database.
            bool success = false;
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, new[] { Database.SetParam("customer_cc_id", customerCCIdToLoad) }, cmd =>
            {
                cmd.CommandText = "web_Customer_CC_Refresh";
                using (var data = cmd.ExecuteReader())
                {
                    // With no row, every property stays as it was and Load returns false.
                    if (!data.Read()) return;
                    this.AccountName = ((string)data["Account_Name"]).Trim();
                    this.AutoDay = (int)data["Auto_Process_Day"];
                    this.BillingAddress = (string)data["Customer_Address"];
                    this.BillingPostalCode = (string)data["Customer_PostalCode"];
                    this.CardNumber = (string)data["Card_Number"];
                    this.CardTypeCode = (string)data["Card_Type"];
                    this.Customer_CC_Id = customerCCIdToLoad;
                    this.CustomerNumber = (string)data["Customer_Number"];
                    this.ExpirationMonth = (string)data["Expiration_Month"];
                    this.ExpirationYear = (string)data["Expiration_Year"];
                    this.LastFour = (string)data["Last_Four_Digits"];
                    // Any stored value other than "N" counts as auto-pay enabled.
                    this.UseForAutoPay = ((string)data["UsedForAutoProcess"] == "N" ? 0 : 1) != 0;
                    int cNum;
                    this.Encrypted = !int.TryParse(CardNumber, out cNum);
                    this.Token = (string)data["ACH_Direct_Token"];
                    this.UsedForNonRecurAuto = (string)data["UsedForNonRecurAuto"];
                    // The column is read as a double and then converted to decimal.
                    this.MaxNonRecurAmount = (decimal)data.GetDouble(data.GetOrdinal("MaxNonRecurAmount"));
                    this.Payment_method = (string)data["Payment_Method_Code"];
                    this.Print_Cycle_Invoices = (string)data["Print_Cycle_Invoices"] == "Y";
                    // Example: a token of "12345" gives SubmitFormat "PM=12345" and
                    // PaymentMethodId "12345"; an empty token makes SubmitFormat the decrypted
                    // card number.
                    if (Token == "")
                    {
                        SubmitFormat = CC.Decrypt(CardNumber);
                        PaymentMethodId = "";
                    }
                    else
                    {
                        SubmitFormat = "PM=" + Token;
                        PaymentMethodId = Token;
                    }
                    // Must run after AccountName is assigned above, because it splits that value.
                    ParseAccountNameIntoFirstAndLast();
                    //Set to true for success message.
                    success = true;
                }
            });
            return success;

        }

        /// <summary>
        /// Parses the Account_Name field into a First and Last Name.
        /// The first word (separated by a space) is put into the First name
        /// and the last word into the Last name.
        /// </summary>
        private void ParseAccountNameIntoFirstAndLast()
        {
            // Example: "Ann Lee Ray" gives firstSpace 3 and lastSpace 7, so FirstName is "Ann" and
            // LastName "Ray". A name with no space, or whose only space is at index 0, gives
            // FirstName " ".
            int firstSpace = AccountName.IndexOf(' ');
            int lastSpace = AccountName.LastIndexOf(' ');

            FirstName = firstSpace > 0 ? AccountName.Substring(0, firstSpace) : " ";
            LastName = lastSpace > 0 ? AccountName.Substring(lastSpace + 1) : AccountName;
        }

        /// <summary>
        /// Throws for null text or text shorter than four characters; "12345678" becomes "5678".
        /// </summary>
        private static string _GetLastFour(string text)
        {
            return text.Remove(0, text.Length - 4);
        }

        /// <summary>
        /// When tokenize is false, no processor is called and the current Token is saved unchanged.
        /// Unlike Add, failures here throw to the caller rather than returning false.
        /// </summary>
        public bool Update(string usercode, bool tokenize = true)
        {
            if (!_InternalBind())
            {
                return false;
            }

            // An encrypted number keeps the LastFour read by Load, because the digits can't be
            // taken from it.
            if (!Encrypted)
            {
                LastFour = _GetLastFour(CardNumber);
            }
            if(tokenize)
            {
                if (_usingNewEFTAPI)
                {
                    Token = tokenizeCCusingNewEFTAPI();
                    if (string.IsNullOrEmpty(Token))
                        throw new Exception($"Failed to tokentize credit card XXXXXXXX{LastFour} for customer # {CustomerNumber}!");
                }
                else if (Manager.DbVersion > 5.3 && Manager.CreditCardsUseTokens())
                {
                    // On the FenleLio path, a card with no token gets a fresh one from its number.
                    // A card that already has a token has its name and expiry resent with
                    // ResendToken.
                    if (string.IsNullOrEmpty(Token))
                    {
                        //This means that the card was previously entered under an older version of the database and was not tokenized.
                        //to test for this we will ensure we have a CardNumber to tokenize (un-encrypted).
                        if (string.IsNullOrEmpty(CardNumber))
                        {
                            // This throws instead of returning false, so the caller sees the card
                            // id and log path in the exception data.
                            throw new LansaLorException("Cannot tokenize card as there is no number supplied to the edit process. CreditCard.Update - CardId = " + Customer_CC_Id)
                                .AddData("LogPath", Manager.LogPath);
                        }

                        // If Tokenize returns false because no manager is bound or tokens are off,
                        // Update stops before writing anything.
                        if (!Tokenize()) return false;
                    }
                    else if (!ResendToken()) return false;
                }
            }
            //Defaulted to false and set to true for success message after call to database.
            bool success = false;
            // success becomes true only after ExecuteNonQuery returns; a failing procedure throws
            // out of Update.
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, null, cmd =>
            {
                cmd.CommandText = "web_Customer_CC_Upd";

                // Don't ever try to send encrypted card numbers through...
                if (!string.IsNullOrEmpty(CardNumber) && !Encrypted)
                {
                    CardNumber = CC.Encrypt(CardNumber);
                    Encrypted = true;
                }

                // The expiration year accepts both forms: "2027" becomes "27", and "27" passes
                // unchanged.
                cmd.Parameters.AddRange(new[] 
                { 
                    Database.SetParam("ach_direct_token", Token.ToStringOrDefault(""), ParameterDirection.Input, 50),
                    Database.SetParam("customer_cc_id", Customer_CC_Id),
                    Database.SetParam("customer_number", CustomerNumber, ParameterDirection.Input, 15), 
                    Database.SetParam("card_type", _NormalizeCardType(CardTypeCode.ToUpper()), ParameterDirection.Input, 4),
                    Database.SetParam("card_number", CardNumber, ParameterDirection.Input, 16),
                    Database.SetParam("expiration_month", ExpirationMonth, ParameterDirection.Input, 2),
                    Database.SetParam("expiration_year", ExpirationYear.Length == 2 ? ExpirationYear : ExpirationYear.Remove(0,2), ParameterDirection.Input, 2),
                    Database.SetParam("account_name", AccountName, ParameterDirection.Input, 22), 
                    Database.SetParam("payment_method", Payment_method, ParameterDirection.Input, 25), 
                    Database.SetParam("customer_address", BillingAddress, ParameterDirection.Input, 35), 
                    Database.SetParam("customer_postalcode", BillingPostalCode, ParameterDirection.Input, 10), 
                    Database.SetParam("security_code", "", ParameterDirection.Input, 8), 
                    Database.SetParam("auto_process", UseForAutoPay ? "Y" : "N", ParameterDirection.Input, 1),
                    Database.SetParam("auto_day", AutoDay),
                    Database.SetParam("last_four", LastFour, ParameterDirection.Input, 4),
                    Database.SetParam("UsedForNonRecurAuto", UsedForNonRecurAuto, ParameterDirection.Input, 1),
                    Database.SetParam("MaxNonRecurAmount", MaxNonRecurAmount),
                    Database.SetParam("Print_Cycle_Invoices", Print_Cycle_Invoices ? "Y" : "N", ParameterDirection.Input, 1)
                });
                
                cmd.ExecuteNonQuery();
                //Set to true for success message.
                success = true;
                ObjectFactory.GetInstance<IAchManager>().LogCustomerEdit(this.CustomerNumber, "Edited Credit Card XXXXXXXX" + LastFour, "U", usercode);
            });
            return success;
        }

        /// <summary>
        /// Loads the card first only so the log line can show its customer number and last four;
        /// Load's result isn't checked. The manager is refreshed after the row is deleted.
        /// </summary>
        public static void Delete(int id, string customerId, string usercode)
        {
            ICreditCard cc = ObjectFactory.GetInstance<ICreditCard>();
            cc.Load(id);

            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, new[] { Database.SetParam("customer_cc_id", id) }, cmd =>
            {
                cmd.CommandText = "Customer_CC_Del";
                cmd.ExecuteNonQuery();
                IAchManager man = ObjectFactory.GetInstance<IAchManager>();
                man.Refresh(0);
                man.LogCustomerEdit(cc.CustomerNumber, "Deleted Credit Card XXXXXXXX" + cc.LastFour, "D", usercode);
            });
        }

        /// <summary>
        /// Checks whether a card with this name and last four already exists.
        /// If a card exists then let the user know - confirm a new credit card or throw an error.  
        /// </summary>
        /// <param name="cardType"></param>
        /// <param name="cardNumber"></param>
        /// <param name="accountName"></param>
        /// <returns></returns>
        public bool TestCardExists(string cardType, string cardNumber, string accountName)
        {
            // Returns true only when the procedure's scalar result parses as an integer above
            // zero; a null or non-numeric result gives false.
            using (var q = _Db.CreateQuery("Customer_CC_Count_Similar", CommandType.StoredProcedure))
            {
                var cType = _NormalizeCardType(cardType);
                q.AddParameter("@cardType", cType, DbType.String, ParameterDirection.Input);

                var lastFour = _GetLastFour(cardNumber);
                q.AddParameter("@lastFourDigits", lastFour, DbType.String, ParameterDirection.Input);
                q.AddParameter("@accountName", accountName, DbType.String, ParameterDirection.Input);
                int count;
                return int.TryParse(q.ExecuteScalar().Result.ToStringOrDefault(""), out count) && count > 0;
            }
        }

        /// <summary>
        /// Gets the amount of pending EFTs for this customer.
        /// </summary>
        public decimal GetAmountOfPendingEfts(int customerId)
        {
            using (var q = _Db.CreateQuery("WS_PendingCCAmount_Customer", CommandType.StoredProcedure))
            {
                q.AddParameter("customerId", customerId, DbType.Int32, ParameterDirection.Input);
                // Output parameter configured as money. If its value can't be parsed as a decimal,
                // the method returns 0.
                var amount = q.AddParameter("amount", 0M, DbType.Decimal, ParameterDirection.Output).ConfigureDecimalAsMoney();
                q.ExecuteVoid();

                decimal pendingAmount;
                return decimal.TryParse(amount.Value.ToStringOrDefault(""), out pendingAmount) ? pendingAmount : 0;
            }
        }

        /// <summary>
        /// Reassigns Pending Transactions from the original CC to another CC.
        /// Will only reassign Pending EFTs.
        /// </summary>
        public int ReassignPendingTransactions(int creditCardId, int customerId)
        {
            using (var q = _Db.CreateQuery("Web_Customer_CC_ReassignPending", CommandType.StoredProcedure))
            {
                q.AddParameter("creditCardId", creditCardId, DbType.Int32, ParameterDirection.Input);
                q.AddParameter("customerId", customerId, DbType.Int32, ParameterDirection.Input);
                // Returns the stored procedure's return value, not a row count read by this code.
                return q.ExecuteVoid().ReturnValue;
            }
        }

        /// <summary>
        /// Ignores non-digit characters, so spaces or dashes between groups are allowed. It returns
        /// false on the 17th digit, then checks the type's length and prefix, and finally the Luhn
        /// sum.
        /// </summary>
        public bool Validate(string cardType, string cardNumber)
        {
            byte[] digits = new byte[16];  // enough for a 16 digit CC which is the longest I know of
            int nDigits = 0;
            int checksum = 0;

            for (int i = 0; i < cardNumber.Length; i++)
            {
                // for each character in the card number string.
                if (Char.IsDigit(cardNumber, i))
                {
                    if (nDigits == 16)
                    {
                        return false;
                    }

                    digits[nDigits++] = byte.Parse(cardNumber[i].ToString());
                }
            }

            // Card types outside this switch, including "Unknown" and "", skip the length and
            // prefix checks and get only the Luhn check.
            switch (_NormalizeCardType(cardType))
            {
                case "MAST":
                    if (nDigits != 16)
                    {
                        return false;
                    }
                    // Accepts prefixes 51 through 55 only: the second digit must be 1 to 5.
                    if (digits[0] != 5 || digits[1] == 0 || digits[1] > 5)
                    {
                        return false;
                    }
                    break;

                case "VISA":
                    if ((nDigits != 13) && (nDigits != 16))
                    {
                        return false;
                    }
                    if (digits[0] != 4)
                    {
                        return false;
                    }
                    break;

                case "AMER":
                    if (nDigits != 15)
                    {
                        return false;
                    }
                    // Accepts prefixes 34 and 37 only.
                    if (digits[0] != 3 || (digits[1] != 4 && digits[1] != 7))
                    {
                        return false;
                    }
                    break;

                case "DISC":
                    if (nDigits != 16)
                    {
                        return false;
                    }

                    // Accepts only the prefix 6011.
                    if (digits[0] != 6 || digits[1] != 0 || digits[2] != 1 || digits[3] != 1)
                    {
                        return false;
                    }
                    break;

                case "DINE":
                    if (nDigits != 14)
                    {
                        return false;
                    }

                    // Accepts prefixes 300 to 305, 36 and 38; a prefix of 30 followed by a third
                    // digit above 5 fails.
                    if (digits[0] != 3 || (digits[1] != 0 && digits[1] != 6 && digits[1] != 8) || (digits[1] == 0 && digits[2] > 5))
                    {
                        return false;
                    }
                    break;

                case "JCB":
                    if (nDigits != 16 && nDigits != 15)
                    {
                        return false;
                    }

                    // Accepts any number starting with 35.
                    if (digits[0] != 3 || digits[1] != 5)
                    {
                        return false;
                    }
                    break;
            }

            // LUHN CHECK HERE;

            for (int i = nDigits - 1; i >= 0; i--)
            {
                // From the right 2nd and then every other digit needs to be doubled

                if ((i % 2) == (nDigits % 2))
                {
                    // This is a digit that gets doubled

                    int doubled = digits[i] * 2;
                    // A digit sits at an index with the same parity as nDigits. That picks every
                    // second digit counting from the right, starting with the second from the
                    // right. Doubling 8 gives 16, and 1 + 6 adds 7.
                    checksum += (doubled / 10) + (doubled % 10);
                }
                else
                {

                    // This is a digit that just gets added
                    checksum += digits[i];
                }
            }

            // With no digits and a type outside the switch, the checksum stays 0 and the result is
            // true.
            return checksum % 10 == 0;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so Add and Update uppercase the type first. ""
        /// maps to "Unknown", and any other unmatched value, including null or "visa", maps to "".
        /// </summary>
        private static string _NormalizeCardType(string Cardtype)
        {
            string cardType = "";
            switch (Cardtype)
            {
                case "VISA":
                    {
                        cardType = "VISA";
                        break;
                    }
                case "MAST":
                case "MASTERCARD":
                case "MASTER CARD":
                case "MASTER CHARGE":
                case "MC":
                    {
                        cardType = "MAST";
                        break;
                    }
                case "DISC":
                case "DISCOVER":
                    {
                        cardType = "DISC";
                        break;
                    }
                case "AMER":
                case "AMEX":
                case "AMERICAN EXPRESS":
                case "AMERICANEXPRESS":
                    {
                        cardType = "AMER";
                        break;
                    }
                case "DINE":
                case "DINER'S CLUB":
                case "DINERS CLUB":
                case "DINERSCLUB":
                    {
                        cardType = "DINE";
                        break;
                    }
                case "JCB":
                case "JBC":
                    {
                        cardType = "JCB";
                        break;
                    }
                case "":
                    {
                        cardType = "Unknown";
                        break;
                    }
            }
            return cardType;
        }

        /// <summary>
        /// Returns false when no manager is bound or tokens are off. Otherwise it sends the plain
        /// number, decrypting it if needed, and the expiry as YYYYMM. A zero PayMethodId makes it
        /// throw.
        /// </summary>
        public bool Tokenize()
        {
            if (Manager == null)
            {
                return false;
            }

            if (!Manager.CreditCardsUseTokens())
            {
                return false;
            }

            FenleLioClass pci = new FenleLioClass();

            pci.LogPath = Manager.LogPath;
            pci.SecureKey = Manager.SecureKey;
            // Throws if the manager's MerchantId isn't a valid integer.
            pci.MerchantId = Int32.Parse(Manager.MerchantId);
            pci.APILoginId = Manager.APILoginId;
            pci.AcctHolderName = AccountName;
            pci.CCardNumber = Encrypted ? CC.Decrypt(CardNumber) : CardNumber;
            pci.CcCardType = CardTypeCode;
            string year = ExpirationYear.Length == 2 ? "20" + ExpirationYear : ExpirationYear;
            string month = ExpirationMonth.Length == 1 ? "0" + ExpirationMonth : ExpirationMonth;
            // Example: year "27" and month "3" become "2027" and "03", giving "202703".
            pci.CcExpDate = year + month;
            pci.ClientId = 0;
            pci.ExecuteWS();

            _TestPaymentMethodException(pci, "Error occured during token add call to ACH Direct.");

            Token = pci.PayMethodId.ToString();
            // Only the token is kept after this point, so a later save writes an empty
            // card_number.
            CardNumber = "";
            Encrypted = false;

            return true;
        }

        /// <summary>
        /// Updates an existing payment method with the current name, card type and expiry, without
        /// sending a card number. Int32.Parse throws if Token isn't an integer.
        /// </summary>
        private bool ResendToken()
        {
            if (Manager == null)
            {
                return false;
            }

            if (!Manager.CreditCardsUseTokens())
            {
                return false;
            }

            FenleLioClass pci = new FenleLioClass();

            pci.LogPath = Manager.LogPath;
            pci.SecureKey = Manager.SecureKey;
            pci.MerchantId = Int32.Parse(Manager.MerchantId);
            pci.APILoginId = Manager.APILoginId;
            pci.AcctHolderName = AccountName;
            pci.PayMethodId = Int32.Parse(Token);
            pci.CcCardType = CardTypeCode;
            string year = ExpirationYear.Length == 2 ? "20" + ExpirationYear : ExpirationYear;
            string month = ExpirationMonth.Length == 1 ? "0" + ExpirationMonth : ExpirationMonth;
            pci.CcExpDate = year + month;
            pci.ClientId = 0;
            pci.ExecuteUpdateWS();

            _TestPaymentMethodException(pci, "Error occured during token update call to ACH Direct.");

            Token = pci.PayMethodId.ToString();

            return true;
        }

        /// <summary>
        /// A PayMethodId of 0 is the only failure signal checked. The exception carries the service
        /// note, the holder name and the expiry for the log.
        /// </summary>
        private void _TestPaymentMethodException(FenleLioClass pci, string message)
        {
            if (pci.PayMethodId == 0)
            {
                throw new LansaLorException(message)
                        .AddData("LogPath", Manager.LogPath)
                        .AddData("Note", pci.Note)
                        .AddData("AcctHolderName", pci.AcctHolderName)
                        .AddData("CcExpDate", pci.CcExpDate);
            }

        }

        /// <summary>
        /// A nonzero cardId loads the stored row, and Load's result is ignored. A zero cardId
        /// leaves the other properties alone and takes the default payment method from the manager.
        /// </summary>
        public void Bind(IAchManager manager, int cardId = 0)
        {
            Manager = manager;
            Customer_CC_Id = cardId;
            if (cardId != 0) Load(cardId);
            else Payment_method = Manager.CreditCardPaymentMethod;
        }
    }

}
