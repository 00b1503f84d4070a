/*
 * Declares empty data contracts whose names and namespace match the fault details of the PayLink
 * service. WCF can then raise each fault as a typed FaultException<T>, which callers catch by
 * type.
 */
namespace PaymentProcessing.IntegraPay.IntegraPayService
{
    // The SOAP faults named by the FaultContract attributes of IPayLinkService. They carry no members.
    [System.Runtime.Serialization.DataContractAttribute(Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class UnauthorizedAccessFault
    {
    }

    /// <summary>
    /// The serializer matches a fault detail by both Name and Namespace, so changing either keeps
    /// the fault from arriving as this type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class ArgumentMissingFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class ArgumentInvalidFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class ServiceUnavailableFault
    {
    }

    /// <summary>
    /// IntegraPayProcessor catches only TransactionNotFoundFault, so this fault and the others
    /// reach its callers after _PayLink aborts the client.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class DuplicateTransactionFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class PayerNotFoundFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class RestrictedDueToPayerStatusFault
    {
    }

    /// <summary>
    /// SearchTransactionsById turns this fault into ReferenceId "0", and
    /// SetTransactionStatusUpdateAsReceived turns it into false.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class TransactionNotFoundFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionNotValidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class TransactionNotValidFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="NoExistingAccountDetailsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class NoExistingAccountDetailsFault
    {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TooManyTransactionsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class TooManyTransactionsFault
    {
    }

    /// <summary>
    /// Like every contract here, it has no members, so the fault carries no detail beyond its type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="RefundFailedFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
    public class RefundFailedFault
    {
    }
}
