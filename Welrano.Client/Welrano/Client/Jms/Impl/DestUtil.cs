/*
 * Splits destination names of the form routing::name on the last "::" and recognises temporary
 * destination prefixes. It checks queue, topic, routing, group and selector strings against length
 * and character rules. On failure it throws InvalidDestinationException or
 * InvalidSelectorException with a localized message; otherwise it returns true. The Destination
 * overloads take the queue or topic name and delegate to the string overloads, casting anything
 * that is not a Queue to Topic. For a topic with "[[" in it, the group part is validated first and
 * only the subject part is then checked for wildcards.
 */
using System;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Client.Mgram.V26;
using Welrano.Client.SonicSystem;
using Welrano.Jms;

namespace Welrano.Client.Jms.Impl
{
	/// <summary><code>DestUtil</code> provides allow convenient way to
	/// perform validation and retrieval of sub parts of the
	/// Topic and Queue Names.  It provides the infrastructure for the 
	/// following mercury naming conventions. <p>
	///
	/// <center><pre>
	/// -------------------------------------------------------
	/// Destination       Topic                Queue
	/// -------------------------------------------------------
	/// Common Attributes 
	///  Routing Node     [Host:][Broker:]name
	///
	/// Operations        
	///  publish          PublishName          -n/a-
	///  subscribe        SubscribeName        -n/a- 
	///
	///  send             -n/a-                SendName
	///  receive          -n/a-                ReceiveName
	/// 
	///  request          RequestName @ReplyToName    
	///  request          RequestName @ReplyToName:TargetHost
	///  request          RequestName @ReplyToName%Expiry  
	/// -------------------------------------------------------
	/// </pre></center>
	/// 
	/// </summary>
	public class DestUtil
	{
		public static bool hasRoutingNode(Destination dest)
		{
			if (dest is Queue)
				return hasRoutingNode(((Queue) dest).getQueueName());
			else
				return hasRoutingNode(((Topic) dest).getTopicName());
		}
		public static bool hasRoutingNode(System.String name)
		{
			int routerIndex = name.LastIndexOf("::");
			
			// Only the two-character "::" marks a routing node; a single colon does not.
			return (routerIndex > - 1);
		}
		
		public static System.String getRoutingName(Destination dest)
		{
			if (dest == null)
				return null;
			
			if (dest is Queue)
				return getRoutingName(((Queue) dest).getQueueName());
			else
				return getRoutingName(((Topic) dest).getTopicName());
		}
		
		public static bool isTemporaryTopic(System.String name)
		{
			// A case-sensitive prefix match; the rest of the name is not examined.
			if (name.StartsWith("$ISYS.USERS.TemporaryTopics"))
				return true;
			else
				return false;
		}
		
		
		public static bool isTemporaryQueue(System.String name)
		{
			if (name.StartsWith("$ISYS.USERS.TemporaryQueues"))
				return true;
			else
				return false;
		}
		
		public static System.String getRoutingName(System.String name)
		{
			int routerIndex = name.LastIndexOf("::");
			
			// Because LastIndexOf is used, "hostA::orders" gives index 5 and returns "hostA",
			// while "a::b::c" returns "a::b".
			if (routerIndex != - 1)
				return name.Substring(0, (System.Math.Min(routerIndex, name.Length)) - (0));
			else
				return null;
		}
		
		public static System.String getDestinationName(Destination dest)
		{
			if (dest == null)
				return null;
			
			if (dest is Queue)
				return getDestinationName(((Queue) dest).getQueueName());
			else
				return getDestinationName(((Topic) dest).getTopicName());
		}
		
		public static System.String getDestinationName(System.String name)
		{
			int routerIndex = name.LastIndexOf("::");
			
			if (routerIndex != - 1)
				return name.Substring((routerIndex + 2), (name.Length) - (routerIndex + 2));
			else
				return name;
		}
		
		public static bool validateQueueName(System.String name)
		{
			int nameLen = (name == null)?0:name.Length;
			
			// The checks run in a fixed order: empty or null, then length, then '$', then wildcard
			// placement, then the reserved name, so the first failing rule decides the message.
			if (nameLen == 0)
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("QUEUE_EMPTY"));
			
			if (nameLen > MAX_QUEUE_LEN)
				throw new InvalidDestinationException(string.Format((SonicSystem.prAccessor.getString("QUEUE_NAME_TOO_LONG")), new object[] {System.Convert.ToString(MAX_QUEUE_LEN)}));
			
			if (name.IndexOf("$") > - 1)
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("QUEUE_INVALID_CHARS"));
			
			System.Text.StringBuilder temp = new System.Text.StringBuilder(name);
			
			// The loop starts at index 1, so a wildcard in the first character is never checked
			// and "*.a" passes.
			char prev = temp[0];
			for (int i = 1; i < nameLen; i++)
			{
				char temp_char = temp[i];
				
				if ((temp_char == '*') || (temp_char == '#'))
				{
					// A '*' or '#' must follow a '.' and be followed by a '.' or the end: "a.*.b"
					// and "a.*" pass, while "a*" and "a.*b" fail.
					if ((prev != '.') || ((i + 1 < nameLen) && (temp[i + 1] != '.')))
						throw new InvalidDestinationException(SonicSystem.prAccessor.getString("QUEUE_INVALID_CHARS"));
				}
				
				prev = temp_char;
			}
			
			// Rejects an exact match only, after all other checks have passed.
			if (name.Equals("WelranoMQ.routingQueue"))
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("QUEUE_INVALID_ACCESS"));
			
			return true;
		}
		
		public static bool validateTopicName(System.String name)
		{
			int nameLen = (name == null)?0:name.Length;
			
			if (nameLen == 0)
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_EMPTY"));
			
			if (nameLen > MAX_TOPIC_LEN)
				throw new InvalidDestinationException(string.Format(SonicSystem.prAccessor.getString("TOPIC_NAME_TOO_LONG"), MAX_TOPIC_LEN) );
			
			if (name.IndexOf("$") > - 1)
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_INVALID_CHARS"));
			
			// The '$' check above applies to the whole name before the group part is removed.
			bool hasGroupPrefix = DestUtil.hasGroupPrefix(name, 0);
			
			if (hasGroupPrefix)
			{
				validateGroupName(name);
				// From here on, the wildcard loop sees only the subject topic that SubjectUtil
				// returns, with nameLen reset to match it.
				name = SubjectUtil.getSubjectTopic(name);
				nameLen = name.Length;
			}
			
			System.Text.StringBuilder temp = new System.Text.StringBuilder(name);
			
			char prev = temp[0];
			for (int i = 1; i < nameLen; i++)
			{
				char temp_char = temp[i];
				
				if ((temp_char == '*') || (temp_char == '#'))
				{
					// if not '$aaa$.<name>.*.*'
					if ((prev != '.') || ((i + 1 < nameLen) && (temp[i + 1] != '.')))
						throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_INVALID_CHARS"));
				}
				
				prev = temp_char;
			}
			
			return true;
		}
		
		public static bool validateRoutingName(System.String name)
		{
			int nameLen = (name == null)?0:name.Length;
			
			if (nameLen > MAX_ROUTING_LEN)
				throw new InvalidDestinationException(string.Format(SonicSystem.prAccessor.getString("ROUTING_NAME_TOO_LONG"), MAX_ROUTING_LEN));
			
			// A null or empty routing name passes, since only the length test runs for it.
			if (nameLen > 0)
			{
				if ((name.IndexOf("$") > - 1) || (name.IndexOf("\"") > - 1))
					throw new InvalidDestinationException(SonicSystem.prAccessor.getString("ROUTING_NAME_INVALID_CHARS"));

				// A second "::" would mean more than one routing hop, which this rejects.
				if (name.IndexOf("::") > - 1)
					throw new InvalidDestinationException(SonicSystem.prAccessor.getString("ROUTING_NAME_MULTI_HOP"));
			}
			
			return true;
		}
		
		public static bool hasGroupPrefix(System.String topicName, int fromIndex)
		{
			// Searches from fromIndex onward, so "[[" anywhere past that point counts, not just at
			// the start.
			return (topicName.IndexOf("[[", fromIndex) != -1);
		}
		
		public static bool validateGroupName(System.String topicName)
		{
			int res = SubjectUtil.validateGroupName(topicName);
			
			// SubjectUtil's codes are mapped to messages: any non-negative value is valid, -1, -3
			// and -4 get specific messages, and any other negative value gets the generic
			// invalid-group message.
			if (res >= 0)
				return true;
			
			switch (res)
			{
				
				case -1: 
					throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_INVALID_GROUP_ROUTING_COMBINATION"));
				
				case -4: 
					throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_GROUP_INVALID_CHARS"));
				
				case -3: 
					String s = SonicSystem.prAccessor.getString("TOPIC_GROUP_NAME_TOO_LONG");
					// The value 64 is inserted into the too-long message text.
					throw new InvalidDestinationException(string.Format(s, 64));
				
				default: 
					throw new InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_INVALID_GROUP_NAME"));							 					
			}
		}
		
		public static bool validateSelector(System.String sel)
		{
			// Only the length is checked here, so a null or empty selector passes and the selector
			// syntax is not parsed.
			int selectorLen = (sel == null?0:sel.Length);
			
			if (selectorLen > MAX_SELECTOR_LEN)
			{
				String s = SonicSystem.prAccessor.getString("SELECTOR_TOO_LONG");		
				throw new InvalidSelectorException(string.Format(s,MAX_SELECTOR_LEN));
			}
			
			return true;
		}
		
		/// <summary>
		/// Limits are compared against string Length, counted in UTF-16 characters.
		/// </summary>
		internal const int MAX_TOPIC_LEN = 256;
		internal const int MAX_QUEUE_LEN = 256;
		internal const int MAX_ROUTING_LEN = 256;
		internal const int MAX_SELECTOR_LEN = 1024;
	}
}
