/*
 * Holds an XML document for extra info: passing true creates an empty XmlDocument, while false, or
 * an exception during creation, leaves the field null.
 */
using System;
using System.Xml;

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// IntegraPay Extra Info Writer
    /// </summary>
    public class ExtraInfoWriter
    {
        /// <summary>
        /// Null after construction with false, so check it before use.
        /// </summary>
        private XmlDocument infoXmlDoc;
        public ExtraInfoWriter(bool isNew)
        {
            if (isNew.Equals(true))
            {
                try
                {
                    infoXmlDoc = new XmlDocument();
                    return;
                }
                catch
                {
                    infoXmlDoc = null;
                    return;
                }
            }
            else
            {
                infoXmlDoc = null;
                return;
            }
        }
    }
}
