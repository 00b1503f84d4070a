/*
 * Extends ProcessorInfo with a merchant's provider name, credentials, posting settings and
 * update-service flags. GetProcessorType reads the provider name without regard to case to pick a
 * processor. ValidateCredentials checks that the fields that processor needs are filled. Branch is
 * hidden unless SendBranch is set.
 */
using System;
using PaymentProcessing.Data;
using PaymentProcessing.Extensions;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Processors
{
    public sealed class MerchantInfo : ProcessorInfo, IDataItem
    {
        public int Id { get; set; }

        public string ProviderName { get; set; }

        public string TransmitterId { get; set; }

        public string LegacyPassword { get; set; }

        public char PCICompliant { get; set; }

        public string PCIAPILoginId { get; set; }

        public string PCISecureKey { get; set; }

        public string AVSPassword { get; set; }

        public string BatchDescription { get; set; }

        public ProcessorPostingInfo CCPosting { get; set; }

        public ProcessorPostingInfo ACHPosting { get; set; }

        public bool TestService { get; set; }

        public bool CardUpdateService { get; set; }

        public bool SendBranch { get; set; }

        public DateTime UpdateServiceLastRun { get; set; }

        /// <summary>
        /// Matching upper-cases the name, so "forte" and "Forte" both give Forte. A null, empty or
        /// unrecognised name gives NoType.
        /// </summary>
        public ProcessorType GetProcessorType()
        {
            if (ProviderName.IsNullOrEmpty()) return ProcessorType.NoType;
            switch (ProviderName.ToUpper())
            {
                case "FORTE":
                    return ProcessorType.Forte;
                case "INTEGRAPAY":
                    return ProcessorType.IntegraPay;
            }
            return ProcessorType.NoType;
        }

        /// <summary>
        /// Forte needs non-empty Login, MerchantId, OrganizationId and SecureKey, while IntegraPay
        /// needs only Login and SecureKey. Any other type, NoType included, fails.
        /// </summary>
        public bool ValidateCredentials(ProcessorType type)
        {
            switch (type)
            {
                case ProcessorType.Forte:
                    {
                        if (string.IsNullOrEmpty(Login) || string.IsNullOrEmpty(MerchantId) || string.IsNullOrEmpty(OrganizationId) || string.IsNullOrEmpty(SecureKey))
                            return false;
                        return true;
                    }
                case ProcessorType.IntegraPay:
                    {
                        if (string.IsNullOrEmpty(Login) || string.IsNullOrEmpty(SecureKey))
                            return false;
                        return true;
                    }
            }
            return false;
        }

        public override string Branch
        {
            // Reads return null while SendBranch is false, but writes always reach the base. The
            // stored value therefore reappears once SendBranch is turned on.
            get => SendBranch ? base.Branch : null;
            set => base.Branch = value;
        }
    }
}
