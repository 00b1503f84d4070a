/*
 * Checks the roles an AppPrincipal reports. A copy of a principal built from an employee user with
 * an account id is Customer and Employee but not MasterAccount, and a user with only a name is no
 * Customer.
 */
using Authentication;
using Xunit;

namespace Tests
{
    public class AuthenticationTests
    {
        [Fact]
        public void RolesFollowTheUserAndSurviveACopy()
        {
            var employee = new AppPrincipal(new AppUser { Account_ID = 5, Account_Name = "a@b.example", Is_Employee = true });
            var copy = new AppPrincipal(employee);

            Assert.True(copy.IsInRole("Customer"));
            Assert.True(copy.IsInRole("Employee"));
            Assert.False(copy.IsInRole("MasterAccount"));
            Assert.False(new AppPrincipal(new AppUser { Account_Name = "anon" }).IsInRole("Customer"));
        }
    }
}
