/*
 * Extends the session source for the case where the session holds no AppPrincipal but the current
 * identity is authenticated. The user is then reloaded by account name, checked again through the
 * authentication data service, and stored back into session, context and thread.
 */
using System.Data;
using System.Security.Principal;
using System.Web;
using MelneRex;
using MelneRex.Data;

namespace Authentication
{
    // ReSharper disable once UnusedMember.Global
    public class DbBackedPrincipalSource : SessionPrincipalSource
    {
        private readonly IAuthenticationDbConnectionFactory _Db;
        private readonly IAuthenticationDataService _AuthData;

        public DbBackedPrincipalSource(IAuthenticationDbConnectionFactory db,
            IAuthenticationDataService authData,
            HttpContextBase context,
            HttpSessionStateBase session,
            IThreadPrincipal thread)
            : base(context, session, thread)
        {
            _Db = db;
            _AuthData = authData;
        }

        public override AppPrincipal CurrentAppUser => base.CurrentAppUser ?? _ReadAppUserFromPrincipal();

        private AppPrincipal _ReadAppUserFromPrincipal()
        {
            // The principal comes from the session or, failing that, from the thread principal set
            // earlier in the request.
            var identity = CurrentPrincipal.Identity;

            return identity.IsAuthenticated
                ? _GetUserFromDatabase(identity.Name)
                : null;
        }

        private AppPrincipal _GetUserFromDatabase(string accountName)
        {
            using (var q = _Db.CreateQuery(@"SELECT TOP 1 Account_PWD FROM WS_Account WHERE Account_Name = @p1", CommandType.Text))
            {
                q.AddParameter("p1", accountName, DbType.String, ParameterDirection.Input);
                var storedPassword = q.ExecuteScalar().Result.ToStringOrDefault();
                // The stored Account_PWD is passed to Authenticate as if the user had typed it, so
                // it is hashed against the account's salt like a login attempt.
                var model = new AppPrincipal( new AppUser { Account_Name = accountName, Account_PWD = storedPassword } );
                // A failed authentication, such as once the start-up has moved the password to a
                // hash and cleared Account_PWD, gives no user and stores none in the session.
                if (!_AuthData.Authenticate(model))
                    return null;

                // Saving into the session means the next read of CurrentAppUser is served by the
                // base class without a query.
                UpdatePostAuthenticationPrincipal(model);

                return model;
            }
        }
    }
}
