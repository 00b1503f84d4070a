/*
 * Command names and field positions for messages passed between Qualelix applications. The two
 * command strings equal the matching constants in RemoteMessage.
 */
namespace MelneRex.InterProcessCommunication
{
    public class CommunicationConstants
    {
        public const string RemoteMessageNewServiceTicketCommand = "QualelixEventsNewServiceTicket";
        public const string RemoteMessageOpenServiceTicketCommand = "QualelixEventsOpenServiceTicket";

        #region Command Indexes
        /// <summary>
        /// Zero-based field positions; their values overlap RemoteMessage's, where position 4 is
        /// also DatabaseNameIndex.
        /// </summary>
        public const int RemoteMessageApplicationTargetIndex = 0;
        public const int RemoteMessageCommunicationReasonIndex = 1;
        public const int RemoteMessageRequiredAssociationTypeIndex = 2;
        public const int RemoteMessageRequiredAssociationEventActivityIdIndex = 3;
        public const int RemoteMessageRequiredAssociationDalroNiaIdIndex = 4;
        #endregion
    }
}
