using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// A payment method changed by the account updater; the new card data and the au_* result are
    /// in card.
    /// </summary>
    [DataContract]
    public class CardUpdateInfo
    {
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string paymethod_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string customer_id { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Card card { get; set; }

        /// <summary>
        /// One line for the log; no card number is held here, only the masked one.
        /// </summary>
        public override string ToString()
        {
            return string.Format("paymethod_token: '{0}'  customer_id: '{1}'  card_type: '{2}'  masked_account_number: '{3}'  expire: '{4}/{5}'  au_code: '{6}'  au_description: '{7}'  au_updated_date: '{8}'",
                paymethod_token, customer_id, card?.card_type, card?.masked_account_number, card?.expire_month, card?.expire_year,
                card?.au_code, card?.au_description, card?.au_updated_date);
        }
    }

    /// <summary>
    /// Result of the account updater search (ForteClient). A missing results array leaves the list
    /// null.
    /// </summary>
    [DataContract]
    public class CardUpdateResults
    {
        [DataMember]
        public List<CardUpdateInfo> results { get; set; }
    }
}
