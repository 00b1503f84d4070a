/*
 * Single-letter response type codes: X is -1 and the rest count up from 0.
 */
namespace PaymentProcessing.Models.Payments
{
    public enum TransactionResponseType
    {
        X = -1,
        B = 0,
        F = 1,
        R = 2,
        U = 3,
        V = 4,
        Z = 5,
    }
}
