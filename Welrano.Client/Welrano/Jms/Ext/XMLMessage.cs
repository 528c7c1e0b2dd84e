/*
 * A text message that can also be read and set as an XmlDocument.
 */
namespace Welrano.Jms.Ext
{
    public interface XMLMessage : Message, Welrano.Jms.TextMessage
    {
        System.Xml.XmlDocument getDocument();
        void setDocument(System.Xml.XmlDocument doc);
    }
}
