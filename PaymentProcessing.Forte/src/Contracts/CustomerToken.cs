using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Body that moves a payment method to another customer.
    /// </summary>
    [DataContract]
    public class CustomerToken
    {
        [DataMember]
        public string customer_token { get; set; }
    }
}
