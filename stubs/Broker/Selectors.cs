// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): message selectors evaluated at the broker.
using Welrano.Client.Jms.Impl;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Client.Mgram;

namespace Welrano.Broker
{
	/// <summary>Message selectors evaluated at the broker by the library's selector code, on the message the
	/// client builds from the mgram (the client checks a consumer's syntax before asking, not a browser's).</summary>
	internal static class Selectors
	{
		private static readonly ISelectorFactory s_factory = new SelectorFactory();

		/// <returns>null for no selector.</returns>
		internal static IMessageSelector create(string selector)
		{
			return string.IsNullOrEmpty(selector) ? null : s_factory.createMessageSelector(selector);
		}

		internal static bool matches(IMessageSelector selector, IMgram mgram)
		{
			return selector == null || selector.match(Message.createMessage((IMgram) mgram.Clone()));
		}

		/// <summary>The rest of a subscribe body after the pattern: bool global, long expiration, bool persistent,
		/// int route limit, UTF selector, bool selectorAtBroker; the selector is applied here only at the broker.</summary>
		internal static IMessageSelector readSubscription(ISonicDataInput input)
		{
			input.ReadBoolean();
			input.ReadInt64();
			input.ReadBoolean();
			input.ReadInt32();
			string selector = input.ReadUTF();
			return input.ReadBoolean() ? create(selector) : null;
		}
	}
}
