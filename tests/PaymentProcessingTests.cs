/*
 * Unit tests cover payment logic that needs no running site: picking a processor from a merchant's
 * provider name, when problems leave a process result incomplete, reading a Forte response as a
 * settled sale or refund, and finding a card brand from its number. Each fact builds its own
 * inputs, so no two facts share objects.
 */
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Extensions;
using PaymentProcessing.Forte;
using PaymentProcessing.IntegraPay;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using PaymentProcessing.Utility;
using Xunit;

public class PaymentProcessingTests
{
    [Fact]
    public void CreateProcessor_BuildsTheMerchantsProviderWithItsAccountAndServer()
    {
        var forte = new MerchantInfo { ProviderName = "forte", MerchantId = "loc", TestService = true };
        // The test expects the merchant info to be kept as ProcessorInfo and its TestService flag
        // to become UseTestServer.
        var processor = MerchantHandler.CreateProcessor(forte, "");
        Assert.IsType<ForteProcessor>(processor);
        Assert.Same(forte, processor.ProcessorInfo);
        Assert.True(processor.UseTestServer);

        var integraPay = MerchantHandler.CreateProcessor(new MerchantInfo { ProviderName = "IntegraPay" });
        Assert.IsType<IntegraPayProcessor>(integraPay);
        Assert.False(integraPay.UseTestServer);

        // An unmatched provider name and a null merchant both give null rather than throwing.
        Assert.Null(MerchantHandler.CreateProcessor(new MerchantInfo { ProviderName = "CAM" }));
        Assert.Null(MerchantHandler.CreateProcessor(null));
    }

    [Fact]
    public void ProcessResult_OnlyAProcessEndingProblemLeavesItIncomplete_AndCompositionCarriesBoth()
    {
        var posting = new ProcessResult();
        posting.AddProblem(ProcessProblem.UpdatePendingEft, "pending flag");
        Assert.True(posting.HasProblems);
        Assert.True(posting.Completed);

        // The true argument marks the problem as ending the process, and only such a problem turns
        // Completed false.
        posting.AddProblem(ProcessProblem.PostPaymentsException, "posting failed", true);
        Assert.False(posting.Completed);

        var submit = new ProcessResult();
        // Composition carries over both problems and the incomplete state, and ToString includes
        // their messages.
        submit.CompositeProcessProblems(posting);
        Assert.Equal(2, System.Linq.Enumerable.Count(submit.Problems));
        Assert.False(submit.Completed);
        Assert.Contains("posting failed", submit.ToString());
    }

    [Fact]
    public void ForteSettlement_ASettledCardSaleIsNoSettledRefund()
    {
        var sale = new TransactionResult { Method = PaymentType.CreditCard, ResponseCode = "S01", ResponseType = "deposit" };
        // The card and the S01 code match the sale's, so only the response type separates a refund
        // from a sale.
        var refund = new TransactionResult { Method = PaymentType.CreditCard, ResponseCode = "S01", ResponseType = "withdrawal" };

        Assert.Equal((true, false), (sale.IsSettled(ProcessorType.Forte), sale.IsSettledRefund(ProcessorType.Forte)));
        Assert.True(refund.IsSettledRefund(ProcessorType.Forte));
    }

    [Fact]
    public void CreditCardType_IsFoundFromTheNumber()
    {
        Assert.Equal("VISA", CreditCardInfo.CreditCardType("4111111111111111"));
        Assert.Equal("MAST", CreditCardInfo.CreditCardType("2221000000000009"));
        Assert.Equal("AMER", CreditCardInfo.CreditCardType("378282246310005"));
        // Dashes are not stripped, so a dashed number matches no brand and gives an empty string.
        Assert.Equal("", CreditCardInfo.CreditCardType("4111-1111-1111-1111"));
    }
}
