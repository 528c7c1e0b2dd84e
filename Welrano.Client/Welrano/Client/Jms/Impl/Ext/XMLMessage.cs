using System.IO;
using System.Xml;

using Welrano.Client.Mgram;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Jms.Impl.Ext
{
	/// <summary> The XMLMessage class is a JMSMessage that conatins a XML stream.  Unlike
	/// extends TextMessage, you can access the underlying XML document in one
	/// of four ways: <CODE>getText</CODE> returns the XML as a string.
	/// <CODE>getDocument</CODE> returns a DE parsed DOM tree of the XML doc.
	/// <CODE>getXMLTextReader</CODE> returns an XMLTextReader instance
	/// that allows access sequentually similiar to how SAX delivers events.
	/// Note, you can not use XMLTextReader in a SAX-events like scenario since
	/// there is not a clean way to back up the event pointer in the reader
	/// instance.  The 'getText' and 'getDOM' functions do leave the reader
	/// intact, and so can be used interchangably.
	/// </summary>
	public class XMLMessage : TextMessage, Welrano.Jms.Ext.XMLMessage
	{
		/// <summary>the cached document object for DOM.</summary>
		private XmlDocument m_doc = null;

		/// <summary>
		/// The access model records how the body was last reached, and it decides whether getText
		/// reads the cached DOM or the raw text.
		/// </summary>
		private static readonly int XML_TEXT = 0;
		
		private static readonly int XML_DOM = 1;
		
		private static readonly int XML_SAXLIKE = 2;

		private int m_xmlModel = XML_TEXT;
		
		public XMLMessage():base((short) 7)
		{
		}
		
		/// <param name="mgram">Constructs a XMLMessage from an Mgram.</param>
		public XMLMessage(IMgram mgram):base((short) 7, mgram)
		{
			// without or body parsing, XML_TEXT is the default
			setXmlModel(XML_TEXT);
		}
		
		public string getText()
		{
			if (getXmlModel() == XML_DOM)
			{
				// In the DOM model the text comes from the cached document, so edits made to the
				// XmlDocument returned by getDocument show up here.
				return m_doc.InnerXml;
			}
			else
			{
				return m_text;
			}
		}

		public void clearBody()
		{
			// reset to default for the messages
			// this also sets the cache to null
			setXmlModel(XML_TEXT);
			// call parents clearbody
			base.clearBody();
		}

		/// <summary>Returns the Xml document as a DOM.</summary>
		/// <returns> the document body.</returns>
		public XmlDocument getDocument()
		{
			// Repeated calls return the same cached instance, so callers share and can change one
			// document until the model switches away from DOM.
			if (m_doc != null)
			{
				// return cached doc if it exists
				return m_doc;
			}
			else if (m_text != null)
			{
				// we only parse from a string.
				m_doc = new XmlDocument();
				// A null resolver keeps LoadXml from fetching external DTDs or entities while it
				// parses.
				m_doc.XmlResolver = null;
				m_doc.LoadXml(m_text);
				// This must follow the assignment to m_doc, and setXmlModel keeps the cache only
				// for the DOM model.
				setXmlModel(XML_DOM);
				return m_doc;
			}
			else return null;
		}
		
		/// <summary>Sets the document: -text -DOM.</summary>
		/// <param name="doc">Parses the DOM, caches it and set the text contents.
		/// </param>
		public void setDocument(XmlDocument doc)
		{
			if (m_bodyReadOnly) throw new Welrano.Jms.MessageNotWriteableException("");
			setXmlModel(XML_DOM);
			m_text = doc.InnerXml;
			m_doc = doc;
		}

		/// <summary>Gets an instance of a XMLTextReader.  Note that you can call
		/// 'getText' or 'getDocument' as many times as you want and you will still
		/// get the TEXT or DOM. only once.
		/// </summary>
		/// <returns> a XMLTextReader.</returns>
		public XmlTextReader getXmlTextReader()
		{
			if (m_text !=  null)
			{
				// Switching to the reader model drops any cached DOM, so a later getDocument
				// parses m_text again and getText returns m_text.
				setXmlModel(XML_SAXLIKE);
				StringReader stringReader = new StringReader(m_text);
				XmlTextReader xmlReader = new XmlTextReader(stringReader);
				// Each call returns a new reader over the same text, with external resolution
				// turned off as in getDocument.
				xmlReader.XmlResolver = null;
				return xmlReader;
			}
			else return null;
		}
		
		/// <summary>Sets the XmlModel.</summary>
		/// <param name="model">The xml access model.
		/// </param>
		private void setXmlModel(int model)
		{
			m_xmlModel = model;
			// this is a toss up.  we could have not set the cache until it was requested
			// but then you could get inconsistency if after the DOM was parsed, you
			// setDocument() with another doc instance.  Setting the cache to null
			// here helps prevent this inconsistency.
			if (model != XML_DOM && m_doc != null)
			{
				m_doc = null;
			}
		}

		private int getXmlModel()
		{
			return m_xmlModel;
		}
	}
}
