/*
 * Stands in for a real ICreditCard. Every bool operation returns true, and the void ones do
 * nothing without touching storage or a gateway. The data properties are plain auto-properties
 * that keep whatever callers assign. The constructor binds the given IAchManager, and Manager is
 * the only state any method changes. The query methods return fixed values: 10 pending EFT
 * dollars, zero reassigned transactions and an empty normalized card type.
 */
using LansaLor.SWSBill;
using LansaLor.SWSCore;
using LansaLor.SWSSrv;

namespace LansaLor.SWSWrappers
{
    namespace Debug
    {
        public class CreditCardStub : ICreditCard
        {
            /// <summary>
            /// Binding in the constructor means Manager is already set before any other call.
            /// </summary>
            public CreditCardStub(IAchManager manager)
            {
                this.Bind(manager);
            }

            public int Customer_CC_Id { get; set; }
            public string CustomerNumber { get; set; }
            public string CardNumber { get; set; }
            public string SubmitFormat { get; set; }
            public string CardTypeCode { get; set; }
            public string BillingAddress { get; set; }
            public string BillingPostalCode { get; set; }
            public string ExpirationYear { get; set; }
            public string ExpirationMonth { get; set; }
            public string AccountName { get; set; }
            public bool UseForAutoPay { get; set; }
            public bool Encrypted { get; set; }
            public int AutoDay { get; set; }
            public string LastFour { get; set; }
            public string Payment_method { get; set; }
            public string Token { get; set; }

            public IAchManager Manager { get; private set; }

            /// <summary>
            /// Shared no-op behind every stubbed call. The verb and value are ignored and the
            /// result is always true, which is what each bool method hands back.
            /// </summary>
            private static bool _Debug(string verb, object value)
            {
                return true; //it works, 'cause we said so 
            }

            public bool Add(string userCode, int customerId)
            {
                return _Debug("adding", userCode);
            }

            public bool Load(int id)
            {
                return _Debug("loading", id);
            }

            public bool Update(string usercode, bool tokenize = true)
            {
                return _Debug("updating", usercode);
            }

            public bool Tokenize()
            {
                return _Debug("tokenizing", null);
            }

            /// <summary>
            /// cardId is ignored; only Manager is set.
            /// </summary>
            public void Bind(IAchManager manager, int cardId = 0)
            {
                this.Manager = manager;
                _Debug("binding", manager);
            }

            public void Refresh()
            {
                _Debug("refreshing", null);
            }

            public bool Validate(string cardType, string cardNumber)
            {
                return _Debug("validating", cardNumber);
            }

            public bool TestCardExists(string cardType, string cardNumber, string accountName)
            {
                return _Debug("testing card exists", cardNumber);
            }

            public decimal GetAmountOfPendingEfts(int customerId)
            {
                // Returns a fixed pending amount of 10 for any customerId, so callers always see a
                // nonzero pending EFT balance.
                _Debug("getting amount of pending EFTs for", customerId);
                return 10M;
            }

            public int ReassignPendingTransactions(int creditCardId, int customerId)
            {
                _Debug("reassigning pending transactions for ", customerId);
                // Reports that zero transactions were moved; nothing is reassigned.
                return 0;
            }

            public string NormalizeCardtype(string cardtype)
            {
                _Debug("getting nomalized card type", null);
                // Returns an empty string for any input.
                return string.Empty;
            }

            /// <summary>
            /// These are plain settable values; AchTransactionWrapper reads the names, security
            /// code and PaymentMethodId from them.
            /// </summary>
            public int DbRef { get; set; }
            public string SecurityCode { get; set; }
            public decimal MaxNonRecurAmount { get; set; }
            public bool Print_Cycle_Invoices { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string UsedForNonRecurAuto { get; set; }
            public string PaymentMethodId { get; set; }
        }
    }
    
}
