// Stand-in for System.DirectoryServices.AccountManagement (Windows domain directory), which Mono lacks.
// This machine belongs to no domain, so a domain context cannot be reached, as on any off-domain Windows machine.
using System;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine, Domain, ApplicationDirectory }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message) { }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
            if (contextType != ContextType.Machine)
                throw new PrincipalServerDownException("The server could not be contacted.");
        }

        public void Dispose() { }
    }

    public class UserPrincipal
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return null;
        }
    }
}
