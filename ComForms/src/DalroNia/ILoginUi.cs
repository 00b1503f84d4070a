using System;
using MelneRex.DalroNia;

namespace ComForms.DalroNia
{
    /// <summary>
    /// Callers dispose the login screen after use. UserId and UserName stay null until a login
    /// succeeds, and VerifiedOrQualelixDay is also true when the day code was accepted.
    /// </summary>
    public interface ILoginUi : IDisposable
    {
        /// <summary>
        /// The logged in user id (null if not logged in).
        /// </summary>
        int? UserId { get; }
        /// <summary>
        /// The logged in user name (null if not logged in).
        /// </summary>
        string UserName { get; }
        /// <summary>
        /// Whether or not the verification code entered by the user was the Qualelix day code.
        /// </summary>
        bool PasswordIsQualelixDayCode { get; }
        /// <summary>
        /// Whether or not the Qualelix day code can be used for login.
        /// </summary>
        bool AllowQualelixDayCode { get; set; }
        /// <summary>
        /// The selected Qualelix company.
        /// </summary>
        IQualelixConnectionFactory SelectedCompany { get; }
        /// <summary>
        /// Whether or not the verification was successful.
        /// </summary>
        bool VerifiedOrQualelixDay { get; }
        /// <summary>
        /// Optional text to the left of the username, password, and verification code inputs.
        /// </summary>
        string LeftLabelText { get; set; }

        /// <summary>
        /// Shows the login user interface.
        /// </summary>
        /// <returns>true if login was successful, false otherwise.</returns>
        bool ShowLoginUi();
    }
}
