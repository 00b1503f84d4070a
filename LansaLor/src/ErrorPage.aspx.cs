/*
 * Fills the error page from session values written elsewhere: a message for the user and a flag
 * for whether the error was reported. If application startup failed, it also swaps the regular
 * message label for the startup one. Each session value is cleared after reading, so it shows
 * once.
 */
using StructureMap;
using System;
using System.Web;
using LansaLor.SWSCore;
using System.Web.UI;
using MelneRex;

namespace LansaLor
{
    public partial class ErrorPage : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
		    HttpSessionStateBase session = ObjectFactory.TryGetInstance<HttpSessionStateBase>();
            // Without a session instance the page keeps its default label settings.
            if (session == null)
                return;

            _ShowUserMessage(session);
		    _ShowSentMessage(session);
            _ShowStartupException();
        }

        private void _ShowStartupException()
        {
            if (WebSettings.StartupException == null)
                return;

            lblRegularErrorMessage.Visible = false;
            lblStartupErrorMessage.Visible = true;
        }

        private void _ShowUserMessage(HttpSessionStateBase session)
        {
            string errorMessage = session["ErrorMessageForUser"].ToStringOrDefault();

            if (string.IsNullOrEmpty(errorMessage))
                return;

            // Text starting with '<' is used as markup as it is, while plain text is wrapped in a
            // paragraph, so 'Timeout' becomes '<p>Timeout</p>'.
            string sanitized = errorMessage.StartsWith("<") ? errorMessage : $"<p>{errorMessage}</p>";
            lblRegularErrorMessage.Text = sanitized;

            session["ErrorMessageForUser"] = string.Empty;
        }

	    private void _ShowSentMessage(HttpSessionStateBase session)
	    {
	        // A missing value is read as "false", so the label is hidden unless the flag was set.
	        lblSentToDevelopment.Visible = bool.Parse(session["SentToDevelopment"].ToStringOrDefault("false"));

	        session["SentToDevelopment"] = string.Empty;
	    }
    }
}
