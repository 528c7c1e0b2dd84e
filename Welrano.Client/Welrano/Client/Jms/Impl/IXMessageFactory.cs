/*
 * Declares creation of multipart and XML messages, each either empty or built from an mgram, a
 * string or an XmlDocument.
 */
using System;
using System.Xml;
using Welrano.Client.Mgram;
using Welrano.Jms.Ext;

namespace Welrano.Client.Jms.Impl
{
  public interface IXMessageFactory
  {
    MultipartMessage createMultipartMessage();

    MultipartMessage createMultipartMessage(IMgram mgram);

    XMLMessage createXMLMessage();

    XMLMessage createXMLMessage(String str);

    XMLMessage createXMLMessage(XmlDocument aDocument);

    XMLMessage createXMLMessage(IMgram mgram);
  }
}
