/*
 * Numbers card brands with fixed int values; zero means the brand is unknown.
 */
namespace LansaLor.SWSBill {
    public enum CreditCardType : int {
        ccUnknown = 0,
        ccVisa = 1,
        ccMasterCard = 2,
        ccDiscover = 3,
        ccAmericanExpress = 4,
        ccDinersClub = 5,
        ccJCB = 6,
    }
}
