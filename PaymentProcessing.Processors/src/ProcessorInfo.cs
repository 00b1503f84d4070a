/*
 * Carries the merchant identity and credentials a processor needs: ids, name, login, secure key,
 * organization, branch and free-form options. Branch is virtual, so a subclass may override it.
 */
namespace PaymentProcessing.Processors
{
    public class ProcessorInfo
    {


        public string MerchantId
        {
            get; set;
        }

        public string MerchantName
        {
            get; set;
        }

        public string Login
        {
            get; set;
        }

        public string SecureKey
        {
            get; set;
        }
  
        public string OrganizationId
        {
            get; set;
        }

        public virtual string Branch { get; set; }
        public string Options
        {
            get; set;

        }

    }
}
