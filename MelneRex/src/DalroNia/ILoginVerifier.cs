/*
 * Declares a login check that takes a user code and password and returns a nullable integer.
 */
namespace MelneRex.DalroNia {
    public interface ILoginVerifier {
        int? VerifyLogin(string userCode, string password);
    }
}
