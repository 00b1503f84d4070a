/*
 * Carries five link strings a response returns, one for the resource itself and one each for its
 * transactions, settlements, schedules and documents; property names are the wire names.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class Links
    {
        [DataMember]
        public string self { get; set; }
        [DataMember]
        public string transactions { get; set; }
        [DataMember]
        public string settlements { get; set; }
        [DataMember]
        public string schedules { get; set; }
        [DataMember]
        public string documents { get; set; }
    }
}
