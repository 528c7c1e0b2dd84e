using System;
using System.Collections.Generic;

namespace mirador.garnovex.sqlserver.procedures
{
	/// <summary>
	/// Binary serialization of this type only succeeds when PartBody and every PartProps value are
	/// themselves serializable at run time.
	/// </summary>
	[Serializable()]
	public class PartData
	{
		//Part data element is defined by the SonicMQ SQL API as such:
		/*
		 * <PartData>
		 * 		<ContentID></ContentID> <!-- can only exist where messageTYpe == MULTIPART -->
		 * 		<MessageType></MessageType> <!-- can only exist when messageType == MULTIPART -->
		 * 		<Body></Body>
		 * 		<Properties>
		 * 			<Property>
		 * 				<Name></Name>
		 * 				<Value></Value>
		 * 			</Property>
		 * 			<Property>
		 * 				<Name></Name>
		 * 				<Value></Value>
		 * 			</Property>
		 * 			<Property>
		 * 				<Name></Name>
		 * 				<Value></Value>
		 * 			</Property>
		 * 		</Properties>
		 * </PartData>
		*/

		private string partContentID;
		private JMSMessageType partMsgType;
		private object partBody;
		private Dictionary<string, object> partProps;

		/// <summary>
		/// Leaves PartContentID and PartProps null, so readers must null-check PartProps before
		/// use.
		/// </summary>
		public PartData(JMSMessageType partMsgTypeIn, object partBodyIn)
		{
			partMsgType = partMsgTypeIn;
			partBody = partBodyIn;
		}

		public PartData(JMSMessageType partMsgTypeIn, object partBodyIn, string partContentIn, Dictionary<string, object> partPropsIn)
		{
			partMsgType = partMsgTypeIn;
			partBody = partBodyIn;
			partContentID = partContentIn;
			// Stores the caller's dictionary itself, not a copy, so later changes to it show here.
			partProps = partPropsIn;
		}

		public string PartContentID
		{
			get { return partContentID; }
			set { partContentID = value; }
		}

		public JMSMessageType PartMsgType
		{
			get { return partMsgType; }
			set { partMsgType = value; }
		}

		public object PartBody
		{
			get { return partBody; }
			set { partBody = value; }
		}

		public Dictionary<string, object> PartProps
		{
			get { return partProps; }
			set { partProps = value; }
		}
	}
}
