/*
 * Runs whole flows against the gateway. A card is entered on the vault page and then charged
 * through the asynchronous processor, and a cancel on that page is tested. A bank account is
 * tokenised and debited, then found among settled transactions. A card is charged at once, then
 * looked up by id. Status updates are fetched, then acknowledged both by transaction id and by
 * receipt id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using PaymentProcessing.IntegraPay;
using PaymentProcessing.IntegraPay.IntegraPayService;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using Xunit;

/// <summary>
/// The IntegraPay processor against the IntegraPay stand-in (stubs/IntegraPay, started by test.sh; its addresses are in App.config).
/// Each test is a business of its own at the gateway.
/// </summary>
public class IntegraPayGatewayTests
{
    /// <summary>
    /// xUnit builds a new test-class instance for each test, so every test gets a fresh Guid login
    /// and sees only its own transactions at the gateway.
    /// </summary>
    private readonly IntegraPayProcessor _processor = new IntegraPayProcessor
    {
        ProcessorInfo = new ProcessorInfo { Login = Guid.NewGuid().ToString("N"), SecureKey = "ip-key" },
        UseTestServer = true
    };

    private static ProcessorTransaction Sale(IPaymentInfo payMethod, decimal amount)
    {
        return new ProcessorTransaction { Action = "sale", AuthorizationAmount = amount, PaymentInfo = payMethod };
    }

    /// <summary>
    /// Here GetDocument gives the address the form is posted to. Redirects are off so the reply is
    /// not followed, and Capture then reports the outcome for this capture.
    /// </summary>
    private WebCapturePayMethod VaultPage(Dictionary<string, string> form)
    {
        var capture = _processor.GetPayMethodCapture();
        capture.ReturnUrl = "http://127.0.0.1:8080/payment_methods/_default.aspx";
        capture.ExecutePreCapture(WebCapturePayMethod.AllCreditCards, new BillingAddress { FirstName = "Jo", LastName = "Citizen" });
        // The browser's part: the form on the vault page is sent.
        using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            browser.PostAsync(capture.GetDocument(), new FormUrlEncodedContent(form)).Result.Dispose();
        return capture;
    }

    [Fact]
    public void CardIsCapturedOnTheVaultPageAndChargedThroughTheAsynchronousProcessor()
    {
        var card = VaultPage(new Dictionary<string, string>
        {
            ["creditCardNumber"] = "5555 5555 5555 4444", ["creditCardName"] = "Jo Citizen", ["expiryMonth"] = "07", ["expiryYear"] = "2031", ["save"] = ""
        }).Capture();
        Assert.True(card.IsSuccess && card.IsCreditCard);
        // The spaced number 5555 5555 5555 4444 reports its last four as 4444, and the expiry year
        // 2031 comes back as 31.
        Assert.Equal(("4444", "07", "31"), (card.LastFourDigits, card.ExpirationMonth, card.ExpirationYear));

        var payMethod = new TokenizedPaymentInfo { PaymentType = PaymentType.CreditCard, Token = card.Paymethod_Token };
        var sale = _processor.GetAsynchronousProcessor().ProcessTransactionAsync(Sale(payMethod, 25.50m)).Result;

        Assert.Equal(("A", "A01", true), (sale.ResponseType, sale.ResponseCode, sale.ImmediateSettlement));
    }

    [Fact]
    public void VaultPageCancelIsAUserCancel()
    {
        var result = VaultPage(new Dictionary<string, string> { ["cancel"] = "" }).Capture();

        Assert.True(result.UserCancel);
    }

    [Fact]
    public void BankIsTokenisedThroughPayLinkAndItsDebitSettles()
    {
        var bank = new BankPaymentInfo { AccountName = "Jo Citizen", RoutingNumber = "062-000", SavingsOrChecking = "C" };
        bank.Encrypt("12345678");
        Assert.True(_processor.TokenizeAccount(bank).IsSuccess);

        var debit = _processor.ProcessTransaction(Sale(bank, 40m));
        Assert.Equal(("A", "A01"), (debit.ResponseType, debit.ResponseCode));

        // Single holds only because the login is fresh, so this debit is the one settled
        // transaction for today.
        var settled = _processor.SearchTransactionsByStatus("S", DateTime.Today, DateTime.Today).Single();
        Assert.Equal((debit.TransactionId, 40m), (settled.TransactionId, settled.Amount));
    }

    [Fact]
    public void CardIsChargedAtOnceAndItsStatusIsFound()
    {
        var trans = new TransactionInfo
        {
            AchId = 7001, CustomerNumber = "C100", CardNumber = "4111111111111111", CardExpirationMonth = "7", CardExpirationYear = "31",
            CardName = "Jo Citizen", Amount = 12.34m, IsSale = true
        };
        // The AchId serves as the lookup key: charging with 7001 lets SearchTransactionsById find
        // the charge by "7001".
        Assert.Equal(("A", "A01"), (_processor.LiveCreditCardTransaction(trans).ResponseType, _processor.SearchTransactionsById("7001").ResponseCode));

        trans.AchId = 7002;
        trans.CardNumber = "4111111111111112";
        // The same card details with a final digit of 2 give ResponseType R instead of A. An id
        // that was never charged, 7003, gives ReferenceId 0.
        Assert.Equal("R", _processor.LiveCreditCardTransaction(trans).ResponseType);
        Assert.Equal("0", _processor.SearchTransactionsById("7003").ReferenceId);
    }

    [Fact]
    public void StatusUpdatesAreReceivedAndAcknowledged()
    {
        var card = new CreditCardInfo { AccountName = "Jo Citizen", ExpirationMonth = "7", ExpirationYear = "31" };
        card.Encrypt("4111111111111111");
        Assert.True(_processor.TokenizeAccount(card).IsSuccess);
        var processor = (IntegraPayAsynchronousProcessor)_processor.GetAsynchronousProcessor();
        var first = processor.ProcessTransactionAsync(Sale(card, 10m)).Result;
        var second = processor.ProcessTransactionAsync(Sale(card, 20m)).Result;

        // Queried afresh on each call, so it shows only what is still unacknowledged at that
        // moment.
        DataRow[] Updates() => new PayLinkServiceClient().GetNewStatusUpdates(_processor.ProcessorInfo.Login, _processor.ProcessorInfo.SecureKey).Tables[0].Select();
        var received = Updates();
        Assert.Equal(new[] { first.TransactionId, second.TransactionId }, received.Select(r => (string)r["transactionID"]));
        Assert.All(received, r => Assert.Equal("S", r["transactionStatus"]));

        Assert.True(_processor.SetTransactionStatusUpdateAsReceived(first.TransactionId, "S"));
        // The first update is acknowledged by transaction id, the second through the asynchronous
        // processor by its receipt id. After both, no updates remain, and an unknown id gives
        // false.
        processor.AcknowledgeStatusUpdateAsync(int.Parse((string)received[1]["transactionReceiptID"]), "S").Wait();
        Assert.Empty(Updates());
        Assert.False(_processor.SetTransactionStatusUpdateAsReceived("unknown", "S"));
    }
}
