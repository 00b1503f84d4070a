/*
 * Parses a '|'-separated message into an array of fields. Fixed positions hold the application
 * name, company, command, server and a series of login and feature fields. The login password
 * field is blanked during parsing, so neither DataFields nor ToString exposes it. Command and
 * application name constants identify the request, and GetServiceTicketNumberToOpen takes the
 * ticket number from an open-ticket request.
 */
using System;

namespace MelneRex.InterProcessCommunication
{
    public class RemoteMessage
    {
        public const int DatabaseNameIndex = 4;
        public const int AddressIndex = 5;
        public const int Address1Index = 6;
        public const int Address2Index = 7;
        public const int Phone1 = 8;
        public const int CompanyIdIndex = 9;
        public const int LoginIdIndex = 10;
        public const int LoginNameIndex = 11;
        public const int LoginPwdIndex = 12;
        public const int FsuIndex = 13;
        public const int ManitouSiteIndex = 14;
        public const int QuoteWerksIndex = 15;
        public const int CanadianIndex = 16;
        public const int QualelixDocsIndex = 17;
        public const int QualelixScanIndex = 18;
        public const int ChecksScanIndex = 19;
        public const int OsgIntegrationIndex = 20;
        public const int EmailInvoicesIndex = 21;

        public const string SelectCompanyCommand = "SelectCompany";
        public const string NewServiceTicketCommand = "NewServiceTicket";
        public const string OpenServiceTicketCommand = "ServiceTicket";
        public const string QualelixEventsNewServiceTicketCommand = "QualelixEventsNewServiceTicket";
        public const string QualelixEventsOpenServiceTicketCommand = "QualelixEventsOpenServiceTicket";
        public const string QualelixScheduleAppName = "QualelixSchedule";
        public const string QualelixEventsAppName = "QualelixEvents";

        public bool IsDebugMessage { get; private set; }

        /// <summary>
        /// These accessors index DataFields directly and throw IndexOutOfRangeException when the
        /// message has fewer fields. The default empty data gives a single empty field.
        /// </summary>
        public string AppName { get { return DataFields[0]; } }
        public string CompanyName { get { return DataFields[1]; } }
        public string Command { get { return DataFields[2]; } }
        public string ServerName { get { return DataFields[3]; } }
        public string[] DataFields { get; private set; }


        public RemoteMessage(string data = "", bool isDebug = false)
        {
            IsDebugMessage = isDebug;
            DataFields = data.Split('|');
            // The password field is blanked, not removed, so the field count and later positions
            // stay the same and ToString rejoins it as an empty slot.
            if (DataFields.Length > LoginPwdIndex) DataFields[LoginPwdIndex] = ""; 
        }

        public string GetServiceTicketNumberToOpen()
        {
            // For this command, field 3, which ServerName also reads, holds the ticket number.
            // "QualelixEvents|X|QualelixEventsOpenServiceTicket|1234" yields "1234", and any other
            // command yields "".
            return Command == QualelixEventsOpenServiceTicketCommand && DataFields.Length > 3 ? DataFields[3] : "";
        }

        public override string ToString()
        {
            return String.Join("|", DataFields);
        }
    }
}
