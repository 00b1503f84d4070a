/*
 * Exposes a nullable integer id that can be left unset.
 */
using System.Web;

namespace Authentication
{
    public interface IEmployeeCompanySettings
    {
        int? Id { get; }
    }
}
