/*
 * Shows a modal error-report dialog and also provides static helpers that record an exception
 * without any UI. The ShowEx entry points capture a screenshot (or skip it), fill the form's
 * fields and show the form modally. While it is open, the mouse handlers collect red strokes in
 * _lines, and Paint draws them over the screenshot. When the user closes the dialog, FormClosing
 * writes a report folder with the text and the annotated image, may email a zip of that folder,
 * and may kill the process. HandleErrorWithoutDialog and HandleErrorWithSmtpSettings follow the
 * same write-then-email path directly, and all email calls share the static SMTP settings cache.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MelneRex;
using Drawing = System.Drawing;
using Point = System.Drawing.Point;
using MailMessage = System.Net.Mail.MailMessage;
using MailAddress = System.Net.Mail.MailAddress;
using NetworkCredential = System.Net.NetworkCredential;
using SmtpClient = System.Net.Mail.SmtpClient;
using Attachment = System.Net.Mail.Attachment;

#endregion

namespace ComForms.ErrorHandling
{
    public class ErrorProcessorForm : Form
    {
        #region Fields
        /// <summary>
        /// Each inner list is one mouse stroke in picture-box coordinates; Paint draws them over
        /// the screenshot and WriteErrorToDisk burns them into the saved image.
        /// </summary>
        private List<List<Point>> _lines = new List<List<Point>>();
        /// <summary>
        /// Moment the dialog was created; FormClosing passes it as the report's time.
        /// </summary>
        private DateTime _started;
        private Image _scrShot;
        /// <summary>
        /// True between MouseDown and MouseUp; MouseMove only extends the current stroke while it
        /// is set.
        /// </summary>
        private bool _drawing;
        private Exception _error;
        private List<string> _supportingData;
        private string _sourceApplication;
        /// <summary>
        /// When true, closing the dialog and any caught failure end the process.
        /// </summary>
        private bool _alwaysKillApp;
        /// <summary>
        /// Static cache shared by every email call; _EnsureSettingsInitalized fills it and reuses
        /// it when later calls pass no reader.
        /// </summary>
        private static ISmtpSettingsReader _SmtpSettings;
        /// <summary>
        /// Set to false only by ShowExNoScreenShot; Load then hides the picture box and shows the
        /// removal notice.
        /// </summary>
        private bool _showScreenShot = true;
        private IContainer components;
        private PictureBox pbScrShot;
        private Label lblScrShot;
        private Label lblInstructions;
        private TextBox txtComments;
        private Label lblComments;
        private Panel panScrShot;
        private Button btnClear;
        private Label lblDescription;
        private Button btnExit;
        private CheckBox cbEmail;
        private ToolTip ttTips;
        private PictureBox pbStop;
        private Label lblExText;
        private Label lblUserComment;
        private Label _labelScreenshotRemoved;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the static Show methods, which set the fields the
        /// event handlers rely on.
        /// </summary>
        private ErrorProcessorForm()
        {
            InitializeComponent();
        }
        #endregion

        #region Static Functions and Methods
        /// <summary>
        /// The <c>ShowEx</c> method displays the ErrorProcessorForm dialog to the user.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="userComment">Any comment text typed by the user.</param>
        /// <param name="supData"></param>
        /// <param name="sourceApplication"></param>
        /// <param name="alwaysKillApp"></param>
        public static void ShowEx(Exception ex, string userComment, string[] supData = null, string sourceApplication = "QualelixService", bool alwaysKillApp = true)
        {
          // Any failure while building or showing the dialog breaks into an attached debugger and,
          // if alwaysKillApp is set, ends the process.
          try
          {
               ErrorProcessorForm errPForm;

               // The object initializer assigns every field before ShowDialog, so Load already
               // sees them. The screenshot is taken before the form is shown, so it captures the
               // screen as it was at the error. A null supData becomes an empty list, so later
               // code can enumerate it.
               errPForm = new ErrorProcessorForm {lblUserComment = {Text = userComment},
                    _started = DateTime.Now,
                    _scrShot = WinApi.CaptureScreenShot(),
                    _error = ex,
                    _supportingData = (supData == null) ? new List<string>() : supData.ToList(),
                    _sourceApplication = sourceApplication,
                    _alwaysKillApp = alwaysKillApp};

               // Blocks until the form closes; the saving and emailing happen in
               // ErrProc_FormClosing.
               errPForm.ShowDialog();
          }
          catch
          {
              if (Debugger.IsAttached) Debugger.Break();
              if (alwaysKillApp)
                  Process.GetCurrentProcess().Kill();
          }
        }

        /// <summary>
        /// The <c>ShowExNoScreenShot</c> method displays the ErrorProcessorForm dialog to the user.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="userComment">Any comment text typed by the user.</param>
        /// <param name="supData"></param>
        /// <param name="sourceApplication"></param>
        /// <param name="alwaysKillApp"></param>
        public static void ShowExNoScreenShot(Exception ex, string userComment, string[] supData = null, string sourceApplication = "QualelixService", bool alwaysKillApp = true)
        {
            try
            {
                // Same as ShowEx but with no capture; with _scrShot null, _SaveImage later writes
                // no image file.
                var errPForm = new ErrorProcessorForm
                {
                    lblUserComment = { Text = userComment },
                    _started = DateTime.Now,
                    _scrShot = null,
                    _error = ex,
                    _supportingData = (supData == null) ? new List<string>() : supData.ToList(),
                    _sourceApplication = sourceApplication,
                    _alwaysKillApp = alwaysKillApp,
                    _showScreenShot = false
                };

                errPForm.ShowDialog();
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                if (alwaysKillApp)
                    Process.GetCurrentProcess().Kill();
            }
        }

        private void ErrProc_Load(object sender, EventArgs e)
        {
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                Text = Text + string.Format(" - {0}.{1}.{2}", version.Major, version.Minor, version.Revision);

                if (_showScreenShot)
                {
                    // The box is sized to the whole screenshot rather than scaling it, so the
                    // panel's AutoScroll lets the user scroll around it and mouse points match
                    // image pixels.
                    pbScrShot.Width = _scrShot.Width;
                    pbScrShot.Height = _scrShot.Height;
                    _labelScreenshotRemoved.Visible = false;
                }
                else
                {
                    pbScrShot.Visible = false;
                    _labelScreenshotRemoved.Visible = true;
                }

                lblExText.Text = "Error: " + _error.Message;

                // The form is made TopMost only when no debugger is attached, so it does not cover
                // the debugger window.
                if (!Debugger.IsAttached) TopMost = true;
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                // A failure during load falls back to ending the process when _alwaysKillApp is
                // set.
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void pbScrShot_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Each press starts a new stroke whose first point is the press location.
                _lines.Add(new List<Point>());
                _lines.Last().Add(e.Location);
                _drawing = true;
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void pbScrShot_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!_drawing) return;

                _lines.Last().Add(e.Location);
                // Refresh repaints at once, so the stroke follows the mouse while dragging.
                pbScrShot.Refresh();
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void pbScrShot_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // A click without movement leaves one point. Duplicating it gives
                // Graphics.DrawLines the two points it needs, so Paint and _DrawLines can draw
                // every stroke.
                if (_lines.Last().Count == 1)
                    _lines.Last().Add(_lines.Last().Last());
                _drawing = false;
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            try
            {
                // Replacing the list discards every stroke; the repaint then shows the bare
                // screenshot.
                _lines = new List<List<Point>>();
                pbScrShot.Refresh();
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void pbScrShot_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // The screenshot is drawn unscaled at the origin and the strokes on top, so stroke
                // coordinates line up with the image.
                e.Graphics.DrawImage(_scrShot, 0, 0);
                foreach (List<Point> points in _lines)
                {
                    // Half-transparent red (alpha 127 of 255), width 2, the same pen _DrawLines
                    // uses, so the saved image matches what the user saw.
                    e.Graphics.DrawLines(new Pen(Color.FromArgb(127, Color.Red), 2), points.ToArray());
                }
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing with CloseReason.UserClosing, which triggers saving,
            // emailing and the optional kill.
            Close();
        }

        /// <summary>
        /// The <c>EmailError</c> function sends the error text in an email together with
        ///   the files of the error directory in the form of a zipped file.
        /// </summary>
        /// <param name="errorFile"></param>
        public static void EmailError(string errorFile, string fromAddress = "errors@reports.example", string toAddress = "errors@reports.example", string subject = "QualelixError - EXCEPTION", ISmtpSettingsReader initializedSmtpSettings = null)
        {
            // The body is the whole error text file, sent as plain text.
            var msg = new MailMessage
            {
                From = new MailAddress(fromAddress)
            };
            msg.To.Add(toAddress);
            msg.Subject = subject;
            using (var sr = File.OpenText(errorFile))
            {
                msg.Body = sr.ReadToEnd();
                msg.IsBodyHtml = false;
                sr.Close();
            }

            // The zip is created inside the same error folder, next to Error.txt and ScrShot.jpg.
            string errDir = Path.GetDirectoryName(errorFile);
            string file = Path.Combine(errDir, "Err.zip");
            using (var file1 = new Ionic.Zip.ZipFile(file))
            {
                // The "\\" archive path places every file at the root of the zip without its
                // folder path; subfolders are not included.
                file1.AddFiles(Directory.EnumerateFiles(errDir), false, "\\");
                file1.Save();
            }

            using (var smtp = new SmtpClient())
            {
                using (var Att = new Attachment(file))
                {
                    // Settings are resolved only after the zip is built; a failure here propagates
                    // to the caller like any send error.
                    ISmtpSettingsReader config = _EnsureSettingsInitalized(initializedSmtpSettings);

                    msg.Attachments.Add(Att);

                    // Credentials, host and port all come from the resolved settings object.
                    var basicCrd = new NetworkCredential(config.UserName, config.Password);
                    smtp.Credentials = basicCrd;
                    smtp.Host = config.ServerName;
                    smtp.Port = config.Port;

                    // Send runs synchronously and its exceptions propagate: _TrySendEmail shows
                    // them in a message box, and HandleErrorWithSmtpSettings turns them into a
                    // false result.
                    smtp.Send(msg);
                }
            }
        }

        /// <summary>
        /// A passed reader always replaces the cache. With no reader, the cached one is reused, and
        /// when the cache is empty a new SmtpSettingsReader is created and cached.
        /// </summary>
        private static ISmtpSettingsReader _EnsureSettingsInitalized(ISmtpSettingsReader reader)
        {
            if (reader == null && _SmtpSettings == null)
            {
                _SmtpSettings = new SmtpSettingsReader();
            }
            else if (reader != null)
            {
                _SmtpSettings = reader;
            }
            else if (_SmtpSettings == null)
            {
                throw new QualelixException("All SmtpSettings should not be null.");
            }

            // Initialize runs only while ServerName is empty, so settings load on first use and
            // are not reloaded once a server name is present.
            if (string.IsNullOrEmpty(_SmtpSettings.ServerName))
            {
                _SmtpSettings.Initialize();
            }
            return _SmtpSettings;
        }

        /// <summary>
        /// The <c>WriteErrorToDisk</c> function saves the information about the Exception. It
        ///   writes to a text file in a new directory under the user directory.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="timeStarted"></param>
        /// <param name="sourceApplication"></param>
        /// <param name="userComments"></param>
        /// <param name="additionalData"></param>
        /// <param name="scrShot"></param>
        /// <param name="lines"></param>
        /// <param name="lookupUserPrincipalOnDomain"></param>
        /// <returns></returns>
        public static string WriteErrorToDisk(Exception exception, DateTime timeStarted, string sourceApplication = "", string userComments = "", List<string> additionalData = null, Image scrShot = null, List<List<Point>> lines = null, bool lookupUserPrincipalOnDomain = true)
        {
            // The folder is created first so the image and the text file land in the same place.
            string errDir = _CreateErrorDirectory();

            // The image is saved before the text; _DrawLines draws the strokes into the passed
            // image object itself.
            _SaveImage(lines, scrShot, errDir);

            var builder = new StringBuilder();
            // Application.ProductName is handed over as the fallback for the source application
            // name.
            ErrorMessageBuilder.BuildExceptionHeader(builder, timeStarted, sourceApplication.ToStringOrDefault(Application.ProductName), 
                Application.ProductVersion, lookupUserPrincipalOnDomain);
            // Both IP helpers return "N/A" on failure, so the report is still written when the
            // network is unavailable.
            builder.AppendLine("External IP: ", GetExternalIpStr());
            builder.AppendLine("Internal IP: ", GetInternalIpStr(Environment.MachineName));
            builder.AppendLine("Executing Dir: ", Application.StartupPath);
            _AppendUserComments(userComments, builder);
            _AppendAdditionalData(additionalData, builder);
            builder.AppendLine();
            ErrorMessageBuilder.BuildExceptionInfo(builder, exception, true);
            builder.AppendLine();
            ErrorMessageBuilder.BuildModuleList(builder);
            var errorFileName = Path.Combine(errDir, "Error.txt");
            File.WriteAllText(errorFileName, builder.ToString());

            // Pruning runs after the write, on the parent folder, so the new folder counts toward
            // the 20 kept.
            _LimitNumberOfErrorDirectories(Path.GetDirectoryName(errDir), 20);

            // The path of Error.txt is what EmailError expects as its errorFile argument.
            return errorFileName;
        }

        private static void _AppendAdditionalData(IEnumerable<string> additionalData, StringBuilder builder)
        {
            // A null or empty list adds no "Additional Data" section at all.
            if (additionalData != null && additionalData.Any())
            {
                builder.AppendLine().AppendLine("Additional Data:");
                foreach (string x in additionalData)
                {
                    builder.AppendLine(x);
                }
            }
        }

        private static void _AppendUserComments(string userComments, StringBuilder builder)
        {
            // A null or empty comment adds no "User Comments" section.
            if (string.IsNullOrEmpty(userComments)) return;

            builder.AppendLine().AppendLine("User Comments:");
            builder.AppendLine(userComments);
        }

        private static void _LimitNumberOfErrorDirectories(string parentDirectory, int maximumNumberOfDirectories)
        {
            // Folder names follow "Error-yyyyMMddHHmmssff", so descending name order is newest
            // first.
            IOrderedEnumerable<DirectoryInfo> errDirs =
                from e in Directory.GetDirectories(parentDirectory)
                select new DirectoryInfo(e) into dir
                orderby dir.Name descending
                select dir;

             // Every folder after the first maximumNumberOfDirectories is deleted recursively; for
             // example, with 23 folders and a maximum of 20, the three oldest go.
             int i = 0;
             foreach (DirectoryInfo dir in errDirs)
                if ((++i) > maximumNumberOfDirectories) dir.Delete(true);
        }

        private static string _CreateErrorDirectory()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The timestamp goes down to hundredths of a second; two errors in the same hundredth
            // share one folder, which the Exists check allows.
            string errDir = Path.Combine(appData, "QualelixErrors", DateTime.Now.ToString("Error-yyyyMMddHHmmssff"));
            if (!Directory.Exists(errDir))
                Directory.CreateDirectory(errDir);
            return errDir;
        }

        private static void _SaveImage(List<List<Point>> lines, Image scrShot, string errDir)
        {
            // Without a screenshot, no image file is written and the strokes are ignored.
            if (scrShot == null) return;
            _DrawLines(lines, scrShot);
            // The image is saved as JPEG after the strokes have been drawn onto it.
            scrShot.Save(Path.Combine(errDir, "ScrShot.jpg"), ImageFormat.Jpeg);
        }

        private static void _DrawLines(List<List<Point>> lines, Image scrShot)
        {
            // With no strokes, the image is left untouched.
            if (lines == null || lines.Count == 0)
                return;

            // Create graphics object from the ScrShot
            Graphics g = Graphics.FromImage(scrShot);

            foreach (List<Point> points in lines)
            {
                // Draw lines.
                g.DrawLines(new Pen(Color.FromArgb(127, Color.Red), 2), points.ToArray());
            }
        }

        /// <summary>
        /// The <c>GetExternalIPAddress</c> function goes to the following website and
        ///   returns the test string value that indicates the external IP address of
        ///   the computer on the internet.
        /// </summary>
        private static string GetExternalIpStr()
        {
            try
            {
                const string url = "http://automation.whatismyip.com/n09230945.asp";
                var client = new WebClient();
                var utf8 = new UTF8Encoding();

                try
                {
                    // The response body is parsed as an IP address; a download error or text that
                    // does not parse both give "N/A".
                    return IPAddress.Parse(utf8.GetString(client.DownloadData(url))).ToStringOrDefault("N/A");
                }
                catch
                {
                    return "N/A";
                }
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                return "N/A";
            }
        }

        /// <summary>
        /// The <c>GetInternalIpStr</c> function retrieves the a delimited list of strings
        ///   of Internal IP numbers for the hostname passed as a parameter.
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        private static string GetInternalIpStr(string hostName)
        {
            try
            {
                var hostInfo = Dns.GetHostEntry(hostName);
                // Every address DNS returns for the host is joined with ", "; for example, two
                // addresses A and B give "A, B".
                return string.Join(", ", hostInfo.AddressList.AsEnumerable());
            }
            catch
            {
                return "N/A";
            }
        }

        private void ErrProc_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Only a user-initiated close saves the report; other close reasons, such as
                // Windows shutting down, skip saving and the kill.
                if (e.CloseReason != CloseReason.UserClosing) return;

                Cursor currentCursor = Cursor.Current;
                // The wait cursor shows during the write and send, and the finally block restores
                // the previous cursor even if either step throws.
                Cursor = Cursors.WaitCursor;
                try
                {
                    // Uses the current text of the comments box and the drawn strokes, which are
                    // burned into _scrShot before it is saved.
                    string errorFile = WriteErrorToDisk(_error, _started, _sourceApplication, txtComments.Text, _supportingData, _scrShot, _lines);
                    _TrySendEmail(errorFile);
                    // Runs after the email attempt; when _alwaysKillApp is false, the form simply
                    // closes and ShowEx returns.
                    _TryCrashApplication(_alwaysKillApp);
                }
                finally
                {
                    Cursor = currentCursor;
                }
            }
            catch
            {
                if (Debugger.IsAttached) Debugger.Break();
                _TryCrashApplication(_alwaysKillApp);
            }
        }
        /// <summary>
        /// The <c>HandleErrorWithoutDialog</c> function writes the error info to disk
        ///   and optionally will send the error in an email.  It does not touch any
        ///   UI components.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="sourceApp"></param>
        /// <param name="additionalData"></param>
        /// <param name="captureScreenShot"></param>
        /// <param name="emailError"></param>
        /// <param name="fromEmail"></param>
        /// <param name="toEmail"></param>
        /// <param name="crashApplication"></param>
        public static bool HandleErrorWithoutDialog(Exception error, string sourceApp, List<string> additionalData = null, bool captureScreenShot = true, bool emailError = true, string fromEmail = "errors@reports.example", string toEmail = "errors@reports.example", bool crashApplication = false)
        {
            // Passes no SMTP reader, so the cached settings are used, or default settings are
            // created when the cache is empty.
            return HandleErrorWithSmtpSettings(error, sourceApp, additionalData, captureScreenShot, emailError, fromEmail, toEmail, null, crashApplication);
        }

        /// <summary>
        /// The <c>HandleErrorWithSmtpSettings</c> function writes the error info to
        ///   disk and optionally will send the error in an email.  It does not touch
        ///   any UI components.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="sourceApp"></param>
        /// <param name="additionalData"></param>
        /// <param name="captureScreenShot"></param>
        /// <param name="emailError"></param>
        /// <param name="fromEmail"></param>
        /// <param name="toEmail"></param>
        /// <param name="initializedSmtpSettings"></param>
        /// <param name="crashApplication"></param>
        /// <returns></returns>
        public static bool HandleErrorWithSmtpSettings(Exception error, string sourceApp, List<string> additionalData = null, bool captureScreenShot = true, bool emailError = true, string fromEmail = "errors@reports.example", string toEmail = "errors@reports.example", ISmtpSettingsReader initializedSmtpSettings = null, bool crashApplication = false)
        {
            // Returns true only when the write, and the email if requested, succeed; any exception
            // gives false. The outer finally runs the optional kill on both paths, so with
            // crashApplication set the process ends before the caller can use the result.
            try
            {
                Image screenShot = null;
                try
                {
                    if (captureScreenShot)
                        screenShot = WinApi.CaptureScreenShot();

                    // No user comment and no strokes are passed, so a captured screenshot is saved
                    // without markings.
                    string fileName = WriteErrorToDisk(error, DateTime.Now, sourceApp, "", additionalData, screenShot);

                    if (emailError)
                    {
                        string subject = GetEmailSubject(error, sourceApp);
                        EmailError(fileName, fromEmail, toEmail, subject, initializedSmtpSettings);
                    }
                }
                finally
                {
                    // The captured screenshot is released here whether or not writing or mailing
                    // threw.
                    screenShot.DisposeIfNotNull();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _TryCrashApplication(crashApplication);
            }
        }
        /// <summary>
        /// Any failure of Kill is swallowed, so callers in catch blocks and finally blocks never
        /// see a second exception.
        /// </summary>
        private static void _TryCrashApplication(bool crashApplication)
        {
            try
            {
                if (crashApplication) Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
            }
        }
        private void _TrySendEmail(string errorFile)
        {
            try
            {
                // An unchecked box skips sending; the designer checks it by default.
                if (!cbEmail.Checked) return;

                EmailError(errorFile, "errors@reports.example", "errors@reports.example", GetEmailSubject(_error, _sourceApplication), null);
            }
            catch (Exception e)
            {
                // The failure is shown to the user but not rethrown, so FormClosing still goes on
                // to the optional kill, and the report stays on disk.
                MessageBox.Show("Failed trying to email the information on the error to support. Your company's firewall may not allow emails to be send outside your company. The application still saved the error's details on your local machine. You can try again or, uncheck the email option. Please contact support." + Environment.NewLine + Environment.NewLine + e.GetType().FullName + ": " + e.Message,
                                Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        private static string GetEmailSubject(Exception exception, string sourceApplication = "QualelixService")
        {
            return sourceApplication + " - " + exception.GetType().Name + " - " + Environment.UserDomainName + "\\" + Environment.UserName;
        }
        #endregion

        #region Disposer
        /// <summary>
        /// Disposes the designer's component container, which holds the tooltip, then the form's
        /// controls through the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        /// <summary>
        /// Builds and lays out the controls and wires the mouse, Paint, Load and FormClosing
        /// handlers that drive the drawing and report flow.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ErrorProcessorForm));
            pbScrShot = new PictureBox();
            lblScrShot = new Label();
            lblInstructions = new Label();
            txtComments = new TextBox();
            lblComments = new Label();
            panScrShot = new Panel();
            _labelScreenshotRemoved = new Label();
            btnClear = new Button();
            lblDescription = new Label();
            btnExit = new Button();
            cbEmail = new CheckBox();
            ttTips = new ToolTip(components);
            pbStop = new PictureBox();
            lblExText = new Label();
            lblUserComment = new Label();
            ((ISupportInitialize)(pbScrShot)).BeginInit();
            panScrShot.SuspendLayout();
            ((ISupportInitialize)(pbStop)).BeginInit();
            SuspendLayout();
            // 
            // pbScrShot
            // 
            pbScrShot.Location = new Point(0, 0);
            pbScrShot.Name = "pbScrShot";
            pbScrShot.Size = new Size(396, 242);
            pbScrShot.SizeMode = PictureBoxSizeMode.AutoSize;
            pbScrShot.TabIndex = 0;
            pbScrShot.TabStop = false;
            pbScrShot.Paint += pbScrShot_Paint;
            pbScrShot.MouseDown += pbScrShot_MouseDown;
            pbScrShot.MouseMove += pbScrShot_MouseMove;
            pbScrShot.MouseUp += pbScrShot_MouseUp;
            // 
            // lblScrShot
            // 
            lblScrShot.AutoSize = true;
            lblScrShot.Location = new Point(12, 86);
            lblScrShot.Name = "lblScrShot";
            lblScrShot.Size = new Size(154, 13);
            lblScrShot.TabIndex = 2;
            lblScrShot.Text = "Screen capture at time of Error:";
            // 
            // lblInstructions
            // 
            lblInstructions.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            lblInstructions.Location = new Point(12, 497);
            lblInstructions.Name = "lblInstructions";
            lblInstructions.Size = new Size(461, 26);
            lblInstructions.TabIndex = 3;
            lblInstructions.Text = "You can use your mouse to draw on the screen capture.  Just click and hold a button to draw.  Highlight what you think is relevant to the Error\r\n.";
            // 
            // txtComments
            // 
            txtComments.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Right)));
            txtComments.Location = new Point(540, 101);
            txtComments.Multiline = true;
            txtComments.Name = "txtComments";
            txtComments.Size = new Size(232, 367);
            txtComments.TabIndex = 4;
            // 
            // lblComments
            // 
            lblComments.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            lblComments.Location = new Point(537, 44);
            lblComments.Name = "lblComments";
            lblComments.Size = new Size(235, 57);
            lblComments.TabIndex = 5;
            lblComments.Text = "Items we need to solve the Error:\r\n1) Complete description of what you were doing\r\n2) Steps to recreate problem\r\n3) Highlight important items in screen capture";
            // 
            // panScrShot
            // 
            panScrShot.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            panScrShot.AutoScroll = true;
            panScrShot.BorderStyle = BorderStyle.Fixed3D;
            panScrShot.Controls.Add(_labelScreenshotRemoved);
            panScrShot.Controls.Add(pbScrShot);
            panScrShot.Location = new Point(15, 101);
            panScrShot.Name = "panScrShot";
            panScrShot.Size = new Size(519, 390);
            panScrShot.TabIndex = 8;
            // 
            // _labelScreenshotRemoved
            // 
            _labelScreenshotRemoved.AutoSize = true;
            _labelScreenshotRemoved.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _labelScreenshotRemoved.ForeColor = Color.Red;
            _labelScreenshotRemoved.Location = new Point(29, 274);
            _labelScreenshotRemoved.Name = "_labelScreenshotRemoved";
            _labelScreenshotRemoved.Size = new Size(451, 30);
            _labelScreenshotRemoved.TabIndex = 1;
            _labelScreenshotRemoved.Text = "We've removed the screen shot due to the sensitive nature of this application area.\r\nNo sensitive data will be sent in the email to Fabrikam Support";
            // 
            // btnClear
            // 
            btnClear.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            btnClear.Location = new Point(479, 497);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(55, 23);
            btnClear.TabIndex = 9;
            btnClear.Text = "C&lear";
            ttTips.SetToolTip(btnClear, "When you click this button all of your drawing on the screen shot will be erased.");
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += btnClear_Click;
            // 
            // lblDescription
            // 
            lblDescription.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            lblDescription.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblDescription.ForeColor = Color.Red;
            lblDescription.Location = new Point(46, 12);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new Size(726, 32);
            lblDescription.TabIndex = 10;
            lblDescription.Text = "An internal error has occurred.  Please, fill out the information on this form. The more info you supply to us, the faster we can resolve the problem.";
            // 
            // btnExit
            // 
            btnExit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnExit.Location = new Point(540, 497);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(232, 23);
            btnExit.TabIndex = 12;
            btnExit.Text = "&Exit Program";
            ttTips.SetToolTip(btnExit, "When you click this button the error information you typed will be saved to your local machine and optionally be emailed to support.  The program will then exit.");
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += btnExit_Click;
            // 
            // cbEmail
            // 
            cbEmail.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            cbEmail.AutoSize = true;
            cbEmail.Checked = true;
            cbEmail.CheckState = CheckState.Checked;
            cbEmail.Location = new Point(540, 474);
            cbEmail.Name = "cbEmail";
            cbEmail.Size = new Size(168, 17);
            cbEmail.TabIndex = 13;
            cbEmail.Text = "&Email this info to Development";
            ttTips.SetToolTip(cbEmail, resources.GetString("cbEmail.ToolTip"));
            cbEmail.UseVisualStyleBackColor = true;
            // 
            // ttTips
            // 
            ttTips.AutoPopDelay = 30000;
            ttTips.InitialDelay = 500;
            ttTips.IsBalloon = true;
            ttTips.ReshowDelay = 100;
            // 
            // pbStop
            // 
            pbStop.Image = (Image)resources.GetObject("pbStop.Image");
            pbStop.Location = new Point(12, 12);
            pbStop.Name = "pbStop";
            pbStop.Size = new Size(32, 32);
            pbStop.TabIndex = 14;
            pbStop.TabStop = false;
            // 
            // lblExText
            // 
            lblExText.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            lblExText.AutoEllipsis = true;
            lblExText.ForeColor = Color.Red;
            lblExText.Location = new Point(12, 69);
            lblExText.Name = "lblExText";
            lblExText.Size = new Size(517, 13);
            lblExText.TabIndex = 16;
            lblExText.Text = "Exception Text";
            // 
            // lblUserComment
            // 
            lblUserComment.AutoEllipsis = true;
            lblUserComment.Location = new Point(12, 51);
            lblUserComment.Name = "lblUserComment";
            lblUserComment.Size = new Size(516, 13);
            lblUserComment.TabIndex = 17;
            // 
            // ErrorProcessorForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 532);
            Controls.Add(lblUserComment);
            Controls.Add(lblExText);
            Controls.Add(pbStop);
            Controls.Add(cbEmail);
            Controls.Add(btnExit);
            Controls.Add(lblDescription);
            Controls.Add(btnClear);
            Controls.Add(panScrShot);
            Controls.Add(lblComments);
            Controls.Add(txtComments);
            Controls.Add(lblInstructions);
            Controls.Add(lblScrShot);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimizeBox = false;
            MinimumSize = new Size(800, 570);
            Name = "ErrorProcessorForm";
            Text = "DalroNia Error Processor";
            FormClosing += ErrProc_FormClosing;
            Load += ErrProc_Load;
            ((ISupportInitialize)(pbScrShot)).EndInit();
            panScrShot.ResumeLayout(false);
            panScrShot.PerformLayout();
            ((ISupportInitialize)(pbStop)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
