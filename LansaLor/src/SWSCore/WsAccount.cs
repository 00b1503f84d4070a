/*
 * Issues and checks time-limited API tokens for web service accounts and adds account passwords.
 * GetToken builds a TokenRequest holding the account id, a random GUID and an expiry eight hours
 * ahead, stores its JSON in WS_Account.Token_Request and returns that JSON encrypted with
 * Encrypt64. ValidateToken reverses this: it decrypts and parses the supplied token, reads the
 * stored JSON for the account, and accepts the token only when the stored copy is unexpired and
 * its Id and Random match. Each new token overwrites the stored one, so only the latest token per
 * account validates, and AddPassword clears it.
 */
using System;
using System.Data;
using MelneRex;
using MelneRex.Cryptography;
using Newtonsoft.Json;

namespace LansaLor.SWSCore
{
    public class WsAccount : IWsAccount
    {
        readonly IPasswordHasher _Hasher;
        readonly ILansaLorDbConnectionFactory _Db;

        public WsAccount(ILansaLorDbConnectionFactory db, IPasswordHasher hasher)
        {
            _Db = db;
            _Hasher = hasher;
        }


        /// <summary>
        /// Creates a token for the account, stores it on the account and returns it encrypted,
        /// to be used in ws_api http requests.  If the token cannot be created or stored, null is returned.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns>encrypted token reply</returns>
        public string GetToken(int accountId)
        {
            try
            {
                // Eight-hour lifetime: a token issued at 09:00 UTC stops validating after 17:00
                // UTC.
                var tokenRequest = new TokenRequest(accountId, TimeSpan.FromHours(8));
                var tokenRequestJson = TokenRequest.TokenRequestToJson(tokenRequest);
                if (string.IsNullOrEmpty(tokenRequestJson))
                    return null;

                // The plain JSON is stored while the caller receives the encrypted form; null is
                // returned unless the update touched a row.
                if (!StoreTokenRequest(accountId, tokenRequestJson))
                    return null;

                return Encrypt.Encrypt64(tokenRequestJson);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Any failure, including a token that will not decrypt, bad JSON, a missing or empty
        /// stored token or a database error, yields false rather than an exception.
        /// </summary>
        public bool ValidateToken(int accountId, string suppliedToken)
        {
            try
            {
                var decryptedSuppliedToken = Encrypt.Decrypt64(suppliedToken);
                if (string.IsNullOrEmpty(decryptedSuppliedToken))
                    return false;

                var suppliedTokenRequest = TokenRequest.TokenRequestFromJson(decryptedSuppliedToken);
                if (suppliedTokenRequest == null)
                    return false;

                string serverReplyString;
                using (var query = _Db.CreateQuery(
                    "select Token_Request from WS_Account where Account_Id = @AccountId",
                    CommandType.Text))
                {
                    query.AddParameter("AccountId", accountId, DbType.Int32, ParameterDirection.Input, null);
                    serverReplyString = query.ExecuteScalar().Result?.ToString();
                }
                if (string.IsNullOrEmpty(serverReplyString))
                    return false;
                var storedTokenRequest = TokenRequest.TokenRequestFromJson(serverReplyString);
                if (storedTokenRequest == null)
                    return false;

                // Expiry is taken from the stored copy; the Expires value inside the supplied
                // token is not consulted.
                if (storedTokenRequest.Expires < DateTime.UtcNow)
                    return false;

                // The supplied Id is compared with the stored Id, not with accountId directly; for
                // tokens from GetToken the stored Id is the account id. Random is compared
                // ignoring case.
                return (
                    suppliedTokenRequest.Id == storedTokenRequest.Id
                    && suppliedTokenRequest.Random.Equals(storedTokenRequest.Random, StringComparison.InvariantCultureIgnoreCase));
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the token request on account, returns success or fail
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns>bool success</returns>
        bool StoreTokenRequest(int accountId, string tokenJson)
        {
            // Runs before every store, so on a database without the column the first store adds
            // it.
            EnsureTokenColumnExists();
            try
            {
                using (var cmd = _Db.CreateQuery("update WS_Account set Token_Request = @TokenRequest where Account_Id = @AccountId"))
                {
                    cmd.AddParameter("TokenRequest", tokenJson, DbType.String, ParameterDirection.Input, null);
                    cmd.AddParameter("AccountId", accountId, DbType.Int32, ParameterDirection.Input, null);
                    // The command result is read as an affected-row count; zero means no
                    // WS_Account row has this id, which is reported as false.
                    cmd.ExecuteVoid();

                    // if no rows affected 
                    if ((int) cmd.Result.Result == 0)
                        return false;
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Insecure: this should be modeled in database schema, not added 
        /// when needed by the program.
        /// </summary>
        void EnsureTokenColumnExists()
        {
            // Adds Token_Request as nvarchar(200) only when sys.columns lacks it; the token JSON
            // (an int, a timestamp and a 36-character GUID) has to fit that width. Errors are
            // swallowed here, so a failure shows up as the following update failing.
            try
            {
                using (var cmd = _Db.CreateQuery("if not exists(select c.[name] from sys.columns c join sys.tables o on o.object_id = c.object_id where o.[name] = 'WS_Account' and c.[name] = 'Token_Request') begin alter table WS_Account add Token_Request nvarchar(200) end"))
                {
                    cmd.ExecuteVoid();
                }
            }
            catch(Exception)
            {
                return;
            }
        }

        public int AddPassword(int accountId, string input, bool mustBeActive = false)
        {
            // Writing an empty token means any earlier token for the account fails validation
            // after a password is added, because ValidateToken rejects an empty stored value.
            StoreTokenRequest(accountId, string.Empty);

            using (var query = _Db.CreateQuery("WS_Account_Password_Add", CommandType.StoredProcedure))
            {
                query.AddParameter("Account_Id", accountId, DbType.Int32, ParameterDirection.Input, null);
                // A fresh salt is created for each password and passed with its hash; the
                // procedure's return value goes back to the caller.
                var salt = _Hasher.CreateSaltString(PasswordHasher.DefaultSaltLength);
                query.AddParameter("Salt", salt, DbType.String, ParameterDirection.Input, null);
                var hashedPassword = _Hasher.HashInputString(input, salt);
                query.AddParameter("Hash", hashedPassword, DbType.String, ParameterDirection.Input, null);
                query.AddParameter("Must_Be_Active", mustBeActive, DbType.Boolean, ParameterDirection.Input, null);
                return query.ExecuteVoid().ReturnValue;
            }
        }

        public string GetCustomerNumber(string customerId)
        {
            using (var query = _Db.CreateQuery("SELECT Customer_Number from AR_Customer WHERE Customer_ID = @customerId"))
            {
                // The string id is bound as an Int32 parameter, so its value must convert to an
                // integer.
                query.AddParameter("customerId", customerId, DbType.Int32, ParameterDirection.Input, null);
                return query.ExecuteScalar().Result.ToStringOrDefault("");
            }
        }

        public string GetAccountName(int accountId)
        {
            using (var query = _Db.CreateQuery("SELECT Account_Name FROM WS_Account WHERE Account_Id = @AccountId"))
            {
                query.AddParameter("AccountId", accountId, DbType.Int32, ParameterDirection.Input, null);
                return query.ExecuteScalar().Result.ToStringOrDefault("");
            }
        }

    }

    public class TokenRequest
    {
        public int Id { get; set; }
        public DateTime Expires { get; set; }
        public string Random { get; set; }

        /// <summary>
        /// Expires is in UTC, matching the DateTime.UtcNow check in ValidateToken.
        /// </summary>
        public TokenRequest(int id, TimeSpan tokenLife)
        {
            Id = id;
            Random = Guid.NewGuid().ToString();
            Expires = DateTime.UtcNow.Add(tokenLife);
        }

        /// <summary>
        /// Both converters return null instead of throwing; GetToken and ValidateToken treat null
        /// as failure.
        /// </summary>
        public static string TokenRequestToJson(TokenRequest tokenRequest)
        {
            try
            {
                return JsonConvert.SerializeObject(tokenRequest);
            }
            catch(Exception)
            {
                return null;
            }
        }
        public static TokenRequest TokenRequestFromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<TokenRequest>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
