/*
 * Sends mail over SMTP and maps file names to MIME types. EmailFile holds a file name and its own
 * copy of the file's bytes. Send builds a MailMessage from the address lists and fills {key}
 * placeholders in the body. It then appends an img tag for each embedded file, links each file to
 * its tag by content id, adds attachments and sends through a client built from app settings. The
 * static SendEmail resolves the registered IEmail from the StructureMap container, and
 * SendFromService takes the sender from settings and wraps single addresses in arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

public class EmailFile
{
    #region Members

    /// <summary>
    /// Backing array for FileData; it stays null after the parameterless constructor until bytes
    /// are set.
    /// </summary>
    byte[] _fileData;

    #endregion

    #region Properties

    public string FileName { get; set; }
    public byte[] FileData
    {
        get
        {
            return _fileData;
        }
        // Copies the incoming array, so later changes to the caller's array do not reach this
        // file.
        set
        {
            _fileData = new byte[value.Length];
            value.CopyTo(_fileData, 0);
        }
    }

    #endregion

    #region Constructor(s)

    public EmailFile()
    {
        FileName = "";
        _fileData = null;
    }

    public EmailFile(string fileName, byte[] fileData)
    {
        FileName = fileName;
        _fileData = new byte[fileData.Length];
        fileData.CopyTo(_fileData, 0);
    }

    #endregion


}

public class Email : LansaLor.SWSCore.IEmail
{
    public static bool SendEmail(string[] toAddresses, string from, string subject, string body, Dictionary<string, string> formatArgs = null, bool isHtml = true, string[] ccAddresses = null, string[] bccAddresses = null, List<EmailFile> embedFiles = null, List<EmailFile> attachFiles = null)
    {
        // Goes through the container rather than this class, so static callers get whichever
        // IEmail implementation is registered.
        return StructureMap.ObjectFactory.GetInstance<LansaLor.SWSCore.IEmail>().Send(toAddresses, from, subject, body, formatArgs, isHtml, ccAddresses, bccAddresses, embedFiles, attachFiles);
    }

    public static bool IsImage(string fileName)
    {
        var contentType = GetContentType(fileName);
        // Only the four image types count; zip, pdf and unknown extensions return false.
        return contentType == "image/jpeg" || contentType == "image/gif" || contentType == "image/tiff" || contentType == "image/png";
    }

    public static string GetContentType(string fileName)
    {
        string result;
        // The extension is matched without its dot and in lower case, so "Scan.JPG" gives "jpg"
        // and then "image/jpeg"; a name with no extension yields "" and falls to the default.
        switch ((Path.GetExtension(fileName) ?? "").TrimStart('.').ToLower())
        {
            case "jpg":
            case "jpeg":
                result = "image/jpeg";
                break;
            case "gif":
                result = "image/gif";
                break;
            case "tif":
            case "tiff":
                result = "image/tiff";
                break;
            case "png":
                result = "image/png";
                break;
            case "zip":
                result = "application/Zip";
                break;
            case "pdf":
                result = "application/pdf";
                break;
            default:
                result = "application/octet-stream";
                break;
        }

        return result;
    }    

    readonly LansaLor.SWSCore.IAppSettings _Settings;
    readonly Func<string, MelneRex.Cryptography.IEncryptable> _GetEncryptable;

    public Email(LansaLor.SWSCore.IAppSettings settings, Func<string, MelneRex.Cryptography.IEncryptable> getEncryptable)
    {
        _Settings = settings;
        _GetEncryptable = getEncryptable;
    }

    /// <summary>
    /// Returns true once the client accepts the message; failures while building or sending surface
    /// as exceptions rather than as false.
    /// </summary>
    public bool Send(string[] toAddresses, string from, string subject, string body, Dictionary<string, string> formatArgs = null, bool isHtml = true, string[] ccAddresses = null, string[] bccAddresses = null, List<EmailFile> embedFiles = null, List<EmailFile> attachFiles = null)
    {
        var emailClient = _GetEmailClient();

        var m = new MailMessage
        {
            From = new MailAddress(from),
            Subject = subject
        };

        // To entries are only trimmed, while CC and BCC entries below also skip null or empty
        // values, which lets SendFromService pass single-element arrays that hold null.
        foreach (var email in toAddresses)
            m.To.Add(email.Trim());

        if (ccAddresses != null)
            foreach (var email in ccAddresses)
                if (!string.IsNullOrEmpty(email))
                    m.CC.Add(email.Trim());

        if (bccAddresses != null)
            foreach (var email in bccAddresses)
                if (!string.IsNullOrEmpty(email))
                    m.Bcc.Add(email.Trim());

        // Each "{key}" in the body is replaced by its value, e.g. "Hi {Name}" with Name=Ann
        // becomes "Hi Ann". If replacement throws, the error text is prepended to the body and the
        // send goes ahead.
        if (formatArgs != null)
        {
            try
            {
				foreach (var key in formatArgs.Keys)
				{
					body = body.Replace("{" + key + "}", formatArgs[key]);
				}
			}
			catch (Exception ex)
            {
                body = "Could not format message Error: " + ex.Message + "\r\n" + body;
            }
        }

        // Tags are numbered from 1 in list order; the loop below repeats the same numbering, so
        // the second embedded file gets ContentId Image2 to match cid:Image2.
        var imageCount = 0;
        if (embedFiles != null)
        {
            imageCount = 1;
            foreach (var ef in embedFiles)
            {
                body += $"<br /><img src=cid:Image{imageCount}>";
                imageCount++;
            }
        }

		// The body is always sent as an HTML alternate view, created after the img tags are
		// appended so they are part of it.
		var message = AlternateView.CreateAlternateViewFromString(body, null, "text/html");

        if (embedFiles != null)
        {
            imageCount = 1;
            foreach (var ef in embedFiles)
            {
                var resource = new LinkedResource(new MemoryStream(ef.FileData), GetContentType(ef.FileName));
                resource.ContentId = string.Format("Image{0}", imageCount);
                message.LinkedResources.Add(resource);
                imageCount++;
            }
        }

        m.AlternateViews.Add(message);

        if (attachFiles != null)
            foreach (var ef in attachFiles)
            {
                // The attachment's MIME type comes from its file name through GetContentType, e.g.
                // "report.pdf" gives application/pdf.
                var attachment = new Attachment(new MemoryStream(ef.FileData), ef.FileName, GetContentType(ef.FileName));
                m.Attachments.Add(attachment);
            }

        emailClient.Send(m);

        return true;
    }

    /// <summary>
    /// Builds a new SmtpClient on every send from the smtp, smtpPort and EnableSsl settings plus
    /// the timeout below.
    /// </summary>
    SmtpClient _GetEmailClient()
    {
        var smtp = _Settings.GetString("smtp");
        var smtpPort = _Settings.GetInt("smtpPort");
        var userName = _Settings.GetString("smtpUserName");
        var password = _GetPassword();
        var enableSsl = _Settings.GetBool("EnableSsl");

        var smtpClient = new SmtpClient(smtp, smtpPort);
        smtpClient.EnableSsl = enableSsl;
        _SetTimeout(smtpClient);
        
        //Authenticated SMTP
        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
        {
            // Explicit credentials are set only when both the user name and the password are
            // non-empty; otherwise the client keeps its default credential behaviour.
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new System.Net.NetworkCredential(userName, password);
        }

        return smtpClient;
    }

    void _SetTimeout(SmtpClient m)
    {
        var timeoutInSeconds = _Settings.GetInt("SmtpTimeoutSeconds");
        // A zero setting keeps the SmtpClient default timeout; any other value is converted from
        // seconds to milliseconds, e.g. 30 gives 30000.
        if (timeoutInSeconds == 0)
            return;

        m.Timeout = timeoutInSeconds * 1000;
    }

    string _GetPassword()
    {
        // When SmtpEncryptCredentials is set, the stored smtpPassword is treated as ciphertext and
        // decrypted with the encryptable the factory returns for that key; otherwise it is used as
        // stored.
        var encrypt = _Settings.GetBool("SmtpEncryptCredentials");
        var existing = _Settings.GetString("smtpPassword");
        if (!encrypt)
            return existing;
        return _GetEncryptable("SmtpEncryptCredentials").Decrypt(existing);
    }

    public bool SendFromService(string toAddress, string subject, string body, Dictionary<string, string> formatArgs, string ccAddress = null, string bccAddress = null, List<EmailFile> embedFiles = null)
    {
        // The sender comes from the ServiceEmailFrom setting; the message is always HTML and has
        // no attachments.
        var from = _Settings.GetString("ServiceEmailFrom");
        return Send(
            new[] { toAddress }, from, subject, body, formatArgs, true,
            new[] { ccAddress }, new[] { bccAddress }, embedFiles);
    }
}
