/*
 * Connection details for one company: its id and name, the database server and name, and a
 * document server name.
 */
namespace PaymentProcessing.Models.Miscellaneous
{
    public class DatabaseInfo
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string DocumentServerName { get; set; }
    }
}
