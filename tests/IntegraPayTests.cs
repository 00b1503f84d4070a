/*
 * Checks how the IntegraPay processor reports results. A gateway reply is built from XML in the
 * test and mapped to a transaction result, and that result's type, code, success flag and id are
 * compared as one tuple. Tokenizing a card that has no account number must give a failed result
 * and leave the token unset.
 */
using PaymentProcessing.IntegraPay;
using PaymentProcessing.IntegraPay.Contracts;
using PaymentProcessing.Processors;
using Xunit;

public class IntegraPayTests
{
    [Theory]
    [InlineData("S", 0, "A", "A01", true)]
    [InlineData("F", 5, "R", "5", false)]
    [InlineData("P", 0, "X", "P0", false)]
    public void GatewayStatusReplyMapsToTransactionResult(string status, int rejection, string type, string code, bool success)
    {
        var reply = SerializationHelper.Deserialize<response>($"<response><resultID>{status}</resultID><resultRejectionTypeID>{rejection}</resultRejectionTypeID></response>");

        var result = IntegraPayProcessor.ToTransactionResult(reply, "t1");

        // Comparing one tuple shows all four values on a mismatch, not just the first one that
        // differs.
        Assert.Equal((type, code, success, "t1"), (result.ResponseType, result.ResponseCode, result.IsSuccess, result.TransactionId));
    }

    [Fact]
    public void TokenizeReportsGatewayFailureAsFailedResult()
    {
        // The card carries no account number, so its details cannot be saved.
        var processor = new IntegraPayProcessor { ProcessorInfo = new ProcessorInfo { Login = "biz", SecureKey = "key" } };
        var info = new TokenizedPaymentInfo { PaymentType = PaymentType.CreditCard, AccountName = "Jo Smith" };

        var result = processor.TokenizeAccount(info);

        Assert.False(result.IsSuccess);
        Assert.Null(info.Token);
        // The failed result carries the exception it caught, and its message is that exception's
        // text.
        Assert.Equal(result.Exception.Message, result.Message);
    }
}
