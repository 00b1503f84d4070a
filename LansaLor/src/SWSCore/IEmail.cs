/*
 * Sends mail, HTML by default, to many recipients with placeholder values, copies and files.
 * SendFromService sends to a single recipient and takes no sender argument.
 */
using System.Collections.Generic;

namespace LansaLor.SWSCore {
    public interface IEmail {
        bool Send(string[] toAddresses, string from, string subject, string body, Dictionary<string, string> formatArgs = null, bool isHtml = true, string[] ccAddresses = null, string[] bccAddresses = null, List<EmailFile> embedFiles = null, List<EmailFile> attachFiles = null);
        bool SendFromService(string toAddress, string subject, string body, Dictionary<string, string> formatArgs, string ccAddress = null, string bccAddress = null, List<EmailFile> embedFiles = null);
    }
}
