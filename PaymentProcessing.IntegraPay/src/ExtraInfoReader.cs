using System.Xml;

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// IntegraPay Extra Info Reader. Helps read extra info that is returned by IntegraPay services.
    /// </summary>
    public class ExtraInfoReader
    {
        private XmlDocument infoXmlDoc;
        public ExtraInfoReader(string extraInfoXml)
        {
            try
            {
                infoXmlDoc = new XmlDocument();
                // Malformed or null XML throws here; the catch leaves infoXmlDoc null, so every
                // later use must handle a null document.
                infoXmlDoc.LoadXml(extraInfoXml);
            }
            catch
            {
                infoXmlDoc = null;
            }
        }
    }
}
