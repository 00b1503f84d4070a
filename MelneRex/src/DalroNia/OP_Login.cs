/*
 * Checks a user code and password in two stored-procedure steps. A lookup returns the user's salt
 * and hash, the injected hasher compares the password with them, and a server-side verify call
 * decides through its "status" output. A non-null result is the user's id; a failed step yields
 * null.
 */
using System;
using System.Data;
using MelneRex.Cryptography;
using MelneRex.Data;

namespace MelneRex.DalroNia
{
    public class OP_Login : ILoginVerifier
    {
        private readonly IQualelixMasterConnectionFactory _Db;
        private readonly IPasswordHasher _Hasher;

        public OP_Login(IQualelixMasterConnectionFactory db, IPasswordHasher hasher)
        {
            _Db = db;
            _Hasher = hasher;
        }

        public int? VerifyLogin(string userCode, string password)
        {
            // Only the first row returned is examined; an unknown user code returns no rows and
            // falls through to null.
            using (IQuery query = _Db.CreateQuery("User_Password_Lookup", CommandType.StoredProcedure))
            {
                query.AddParameter("user_code", userCode, DbType.String, ParameterDirection.Input);
                using (IDataReader data = query.ExecuteReader())
                    while (data.Read())
                    {
                        var userId = data.ReadInt("User_Id").Value;
                        var passwordId = data.ReadInt("Password_Id").Value;
                        var salt = data.ReadString("Salt");
                        var hash = data.ReadString("Hash");
                        // The second database call runs only after the hasher accepts the
                        // password, so a wrong password never reaches User_Password_Verify.
                        return _Hasher.ConfirmInputStrings(password, hash, salt) ? _VerifyPassword(userId, passwordId, hash) : (int?)null;
                    }
            }
            return null;
        }

        private int? _VerifyPassword(int userId, int passwordId, string hash)
        {
            using (IQuery q = _Db.CreateQuery("User_Password_Verify", CommandType.StoredProcedure))
            {
                q.AddParameter("password_id", passwordId, DbType.Int32, ParameterDirection.Input);
                q.AddParameter("hash", hash, DbType.String, ParameterDirection.Input);
                // The one-character status output is read after execution; "Y" in either case
                // means the password is accepted.
                var result = q.AddParameter("status", string.Empty, DbType.String, ParameterDirection.Output, 1);
                q.AddParameter("days_left", 0, DbType.Int32, ParameterDirection.Output);
                q.ExecuteVoid();
                return result.Value.ToStringOrDefault().AsBool() ? userId : (int?)null;
            }
        }
    }
}
