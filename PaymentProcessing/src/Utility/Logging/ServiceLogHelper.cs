using MelneRex.DalroNia;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.Utility.Logging
{
    /// <summary>
    /// Writes a line to the company database's service log (SEFT_Service_Log_Add). Like the
    /// SEFTLogger it uses, it never throws: without a database the line is dropped.
    /// </summary>
    public static class ServiceLogHelper
    {
        public static void Add(IQualelixConnectionFactory db, string message, bool isError = false)
        {
            new SEFTLogger(db?.ConnectionString).Write(message, isError);
        }
    }
}
