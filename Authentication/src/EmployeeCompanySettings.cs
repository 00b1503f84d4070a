/*
 * Reads the EmployeeCustomerId app setting once, in the constructor; Id stays null when the
 * setting is missing, empty or not an integer.
 */
using System.Configuration;
using MelneRex;

namespace Authentication
{
    public class EmployeeCompanySettings : IEmployeeCompanySettings
    {
        public EmployeeCompanySettings()
        {
            var idstr = ConfigurationManager.AppSettings["EmployeeCustomerId"];
            if (string.IsNullOrEmpty(idstr) || !int.TryParse(idstr.ToStringOrDefault(), out var id))
                return;

            Id = id;
        }

        public int? Id { get; private set; }
    }
}
