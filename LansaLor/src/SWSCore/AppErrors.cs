/*
 * Builds a plain-text error report for an unhandled exception and delivers it by log file, by
 * e-mail and as a session flag. HandleError first diverts 404 HttpExceptions to the not-found
 * page. Otherwise it appends, in order, request details, root path, HTTP error details, exception
 * info, loaded modules, app settings, server variables and session data to one StringBuilder. Web
 * objects are fetched from the StructureMap container through _TryGetInstance, so a missing
 * request, server or session becomes a null that the helpers write around. The finished report
 * goes to a timestamped directory under the log directory and then to e-mail, and the e-mail
 * result is stored in the session.
 */
namespace LansaLor.SWSCore {
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Authentication;
    using MelneRex;
    using StructureMap;

    public static class AppErrors {
        public static void HandleError(Exception originalException) {
            if (_ServerTransferOn404(originalException)) {
                return;
            }
            var body = new StringBuilder();
            ErrorMessageBuilder.BuildExceptionHeader(body, DateTime.Now, "LansaLor", VersionSettings.GetAssemblyProductVersion(), true);
            body.AppendLine("Application Domain: " + AppDomain.CurrentDomain.FriendlyName);
            var httpRequest = _TryGetInstance<HttpRequestBase>();
            _AppendRequestInfo(httpRequest, body);
            var server = _TryGetInstance<HttpServerUtilityBase>();
            body.AppendLine("Root Path: " + (server == null ? "Unknown (HttpServer is null)" : server.MapPath("~")));
            // An HttpUnhandledException only wraps the page's real error, so its inner exception
            // is the one reported and named in the mail subject.
            var exceptionToLog = _GetExceptionToLog(originalException);
            _AppendHttpException(exceptionToLog, body);
            body.AppendLine();
            ErrorMessageBuilder.BuildExceptionInfo(body, exceptionToLog, true);
            body.AppendLine();
            ErrorMessageBuilder.BuildModuleList(body);
            body.AppendLine();
            _AppendAppSettings(body);
            _AppendServerVariables(body, httpRequest);
            _AppendSessionData(body);
            var settings = ObjectFactory.GetInstance<IAppSettings>();
            // File logging is on unless the LogErrors setting is false, and it runs before
            // mailing, so a failed send still leaves the file behind.
            _TryLogToFile(body, settings.GetBool("LogErrors", true));
            // The subject is the product name and the exception type, for example "LansaLor -
            // System.NullReferenceException".
            _TryWriteToSession(_TrySendError(body.ToString(), "LansaLor" + " - " + exceptionToLog.GetType(),
                settings.GetString("EmailErrorsFrom", ""), settings.GetString("EmailErrorsTo", "web-errors@vendor.example")));
        }

        /// <summary>
        /// Records whether the report was delivered, as "True" or "False", under SentToDevelopment;
        /// no session or any exception means nothing is stored and nothing is thrown.
        /// </summary>
        private static void _TryWriteToSession(bool sent) {
            try {
                var session = _TryGetInstance<HttpSessionStateBase>();
                if (session == null) {
                    return;
                }
                session.Add("SentToDevelopment", sent.ToString());
            } catch (Exception) { }
        }

        /// <summary>
        /// Puts a message for the user in the session and returns true only if it was stored; a
        /// missing session or any exception gives false.
        /// </summary>
        public static bool TryWriteErrorMessageForUser(string errorMessage) {
            try {
                var session = _TryGetInstance<HttpSessionStateBase>();
                if (session == null) {
                    return false;
                }
                session["ErrorMessageForUser"] = errorMessage;
                return true;
            }
            catch {
                return false;
            }
        }

        private static void _AppendRequestInfo(HttpRequestBase httpRequest, StringBuilder body) {
            if (httpRequest == null) {
                body.AppendLine("HTTP Request: Null");
                return;
            }
            try {
                if (httpRequest.LogonUserIdentity != null) {
                    body.AppendLine("Windows Identity: ", httpRequest.LogonUserIdentity.Name);
                }
            } catch (NotImplementedException) {
                // Mono has no Windows logon identity: its request wrapper throws here.
            }
            body.AppendLine("Request Originator: ", httpRequest.UserHostName);
            body.AppendLine("Offending URL: ", httpRequest.Url.ToStringOrDefault());
            if (httpRequest.UrlReferrer != null) {
                body.AppendLine("Referring URL: ", httpRequest.UrlReferrer.ToStringOrDefault());
            }
            body.AppendLine("User Agent: " + httpRequest.UserAgent);
        }

        /// <summary>
        /// Turns any container failure into null, so callers running outside a request, where the
        /// web types cannot be built, can check for null instead of catching.
        /// </summary>
        private static TInstance _TryGetInstance<TInstance>() where TInstance : class {
            try {
                return ObjectFactory.TryGetInstance<TInstance>();
            } catch (Exception) {
                return null;
            }
        }

        private static bool _TrySendError(string body, string subject, string sender, string recipient) {
            try {
                // Under an attached debugger, the recipient value !DesktopDirectory! writes the
                // report to a desktop file named Error-<timestamp>.txt instead of sending mail.
                if (System.Diagnostics.Debugger.IsAttached && recipient == "!DesktopDirectory!") {
                    File.WriteAllText(_GetErrorPath(Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory)) + ".txt", body);
                    return true;
                }
                // The body is HTML-encoded before line breaks become <br /> tags, so the report
                // text shows as text and keeps its lines; the result is whatever the mail sender
                // returns, and any exception gives false.
                return ObjectFactory.GetInstance<IEmail>()
                    .Send(new[] { recipient }, sender, subject, "<div style=\"font-family: Arial, Helvetica, Geneva, SunSans-Regular, sans-serif\">" + HttpUtility.HtmlEncode(body).Replace(Environment.NewLine, "<br />") + "</div>");
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// A 404 HttpException is answered with the not-found page under a 404 status and is
        /// neither logged nor mailed; true tells HandleError to stop there.
        /// </summary>
        private static bool _ServerTransferOn404(Exception originalException) {
            var httpException = originalException as HttpException;
            if (httpException == null || httpException.GetHttpCode() != 404) {
                return false;
            }
            ObjectFactory.GetInstance<HttpResponseBase>().StatusCode = 404;
            ObjectFactory.GetInstance<HttpServerUtilityBase>().Transfer("~/404.aspx");
            return true;
        }

        private static Exception _GetExceptionToLog(Exception ex) {
            return ex is HttpUnhandledException && ex.InnerException != null ? ex.InnerException : ex;
        }

        private static void _AppendAppSettings(StringBuilder body) {
            body.AppendLine("App Settings:");
            foreach (var key in ConfigurationManager.AppSettings.AllKeys) {
                body.AppendLine(key + "=" + ConfigurationManager.AppSettings[key]);
            }
            body.AppendLine();
        }
        private static void _AppendServerVariables(StringBuilder body, HttpRequestBase request) {
            body.AppendLine("Server Variables:");
            try {
                for (var i = 0; i < request.ServerVariables.Keys.Count; i++) {
                    var key = request.ServerVariables.GetKey(i);
                    // For keys starting with ALL_, colons in the value become equals signs, so a
                    // header line "Host: a" is written as "Host= a" and matches the key=value
                    // form; empty values are left out.
                    var value = key.StartsWith("ALL_") ? request.ServerVariables[key].Replace(":", "=") : request.ServerVariables[key];
                    if (String.IsNullOrEmpty(value)) {
                        continue;
                    }
                    body.AppendLine(key + "=" + value);
                }
            }
            catch (Exception) {
                // Any exception while reading the collection keeps the lines written so far and
                // adds this note, so the rest of the report is still built.
                body.AppendLine("An error occurred logging server variables.");
            }
            body.AppendLine();
        }

        private static void _AppendSessionData(StringBuilder body) {
            // The session is read through HttpContextBase; outside a request the lookup gives null
            // and no session data is added.
            var httpContext = _TryGetInstance<HttpContextBase>();
            var session = httpContext == null ? null : httpContext.Session;
            if (session == null) {
                return;
            }
            body.AppendLine("Session:");
            body.AppendLine("Id=" + session.SessionID);
            body.AppendLine("Timeout=" + session.Timeout);
            body.AppendLine("Storage Mode=" + session.Mode);
            body.AppendLine("CodePage=" + session.CodePage);
            body.AppendLine("CookieMode=" + session.CookieMode);
            body.AppendLine();
            body.AppendLine("Session Variables:");
            _AppendLansaLorUser(body);
            try {
                // A failure inside this loop ends the variable list only; the rest of the report
                // is still written.
                for (var i = 0; i < session.Count; i++) {
                    var key = session.Keys[i];
                    var value = session[key] != null ? (session[i] + "(" + session[i].GetType() + ")") : "NULL";
                    body.AppendLine(key + "=" + value);
                }
            }
            catch (Exception) { }
            body.AppendLine();
        }

        private static void _AppendLansaLorUser(StringBuilder body) {
            try {
                // The current user must be an AppPrincipal; a null user prints None, and a failed
                // lookup or cast prints a note instead of ending the report.
                var appPrincipal = (AppPrincipal)ObjectFactory.GetInstance<IPrincipalSource>().CurrentAppUser;
                if (appPrincipal == null) {
                    body.AppendLine("LansaLor User=None");
                } else {
                    body.AppendLine("LansaLor User=", appPrincipal.E_Mail, " - Account Id ", appPrincipal.Account_ID.ToStringOrDefault(), " - Customer Id ", appPrincipal.Customer_ID.ToStringOrDefault());
                }
            } catch (Exception) {
                body.AppendLine("LansaLor User=An error occurred getting the AppPrincipal.");
            }
        }

        private static void _AppendHttpException(Exception ex, StringBuilder body) {
            var httpException = ex as HttpException;
            if (httpException == null) {
                return;
            }
            body.AppendLine("Http Error: ", httpException.GetHttpCode().ToStringOrDefault());
            body.AppendLine("Html Error Message:");
            var message = httpException.GetHtmlErrorMessage();
            if (String.IsNullOrEmpty(message)) {
                return;
            }
            // Only the part of the HTML message from the first <span> onward is kept; a message
            // without <span> (Mono's) is kept whole.
            body.AppendLine(message.Substring(Math.Max(0, message.IndexOf("<span>"))));
        }

        /// <summary>
        /// Writes the given text through the same mutex-guarded, pruned directory log, regardless
        /// of the LogErrors setting.
        /// </summary>
        public static void LogToFile(string errText) {
            _TryLogToFile(new StringBuilder(errText), true);
        }

        /// <summary>
        /// Logging is skipped when logErrors is false, and also when the error-log mutex is not
        /// taken within a second; no exception leaves this method.
        /// </summary>
        private static void _TryLogToFile(StringBuilder body, bool logErrors) {
            try {
                if (!logErrors) {
                    return;
                }
                General.ExecuteWithinLansaLorErrorLogMutex(() => {
                    var logPath = ObjectFactory.GetInstance<ILogDirectory>().GetPathToWritableLogDirectory();
                    using (var fileStream = _OpenErrorFileStream(_GetErrorPath(logPath)))
                    using (var fileWriter = new StreamWriter(fileStream)) {
                        fileWriter.Write(body.ToString());
                    }
                    var count = 0;
                    // Names carry the timestamp from _GetErrorPath in year-to-hundredths order, so
                    // descending name order is newest first and the loop passes over the first 100
                    // before deleting.
                    var dirList = Directory.GetDirectories(logPath, "Error-*").Select(d => new DirectoryInfo(d)).OrderByDescending(dir => dir.Name);
                    foreach (var dir in dirList) {
                        if (++count <= 100) {
                            continue;
                        }
                        // keep only the newest 100 error directories
                        dir.Delete(true);
                    }
                });
            } catch (Exception) { }
        }

        private static string _GetErrorPath(string logPath) {
            // The format gives 16 digits down to hundredths of a second, so a time of 12:30:45.67
            // ends the name in 12304567, and reports within the same hundredth share one
            // directory.
            return Path.Combine(logPath, "Error-" + DateTime.Now.ToString("yyyyMMddHHmmssff"));
        }

        private static FileStream _OpenErrorFileStream(string errDir) {
            Directory.CreateDirectory(errDir);
            var filePath = Path.Combine(errDir, "Error.txt");
            // An existing Error.txt, from another report in the same hundredth of a second, is
            // appended to rather than overwritten.
            return File.Exists(filePath) ? File.Open(filePath, FileMode.Append) : File.Create(filePath);
        }
    }
}
