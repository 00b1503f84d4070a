namespace PaymentProcessing.Models.Miscellaneous
{
    public class LockTableParameters
    {
        public int LockTableId { get; set; }

        public string Code { get; set; } = "";

        public string UserCode { get; set; } = "";

        public string TableName { get; set; } = "AR ACH";
        
        public string Form { get; set; } = "";

        public string Description { get; set; } = "Qualelix Payment Processing";

        public string TableOrProcedure { get; set; } = "T";

        public int ApplicationId { get; set; } = 5;

        public bool LockAcquired() { return LockTableId > 0 ? true : false; }
    }
}
