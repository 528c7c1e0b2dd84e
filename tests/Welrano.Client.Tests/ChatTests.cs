/*
 * Runs the Chat sample as two processes against a broker process and checks that a line typed into
 * one shows up in the other, first with an explicit port and then with only a host. The last test
 * checks that Chat prints an error and still exits when no broker answers.
 */
using Xunit;

namespace Welrano.Client.Tests
{
	public class ChatTests
	{
		[Fact]
		public void twoChatsSeeEachOthersLines()
		{
			// startBroker picks a free port and has already waited for the broker to print
			// "listening".
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
				chat(broker, "localhost:" + port);
			// a broker URL without a port names the default port, 2506
			using (RunningProgram broker = new RunningProgram("stubs/Broker/Broker.csproj", "-ssl", "0", "-http", "0"))
			{
				// Waiting here keeps the chats from connecting before the broker accepts
				// connections.
				broker.waitFor("listening");
				chat(broker, "localhost");
			}
		}

		/// <summary>Two Chats with the broker at url: each prints the other's line.</summary>
		internal static void chat(RunningProgram broker, string url)
		{
			using (RunningProgram alice = new RunningProgram("Samples/Chat/Chat.csproj", "-u", "alice", "-b", url))
			using (RunningProgram bob = new RunningProgram("Samples/Chat/Chat.csproj", "-u", "bob", "-b", url))
			{
				// Both prompts must appear before alice writes, so bob is set up in time to see
				// her line.
				alice.waitFor("Press Enter with no text to exit.");
				bob.waitFor("Press Enter with no text to exit.");
				alice.writeLine("hello from alice");
				bob.waitFor("hello from alice");
				bob.writeLine("hi from bob");
				alice.waitFor("hi from bob");
				alice.closeInput();
				bob.closeInput();
				// Passes only once the broker has logged alice's connection closing.
				broker.waitFor("closed, user alice");
			}
		}

		[Fact]
		public void chatReportsABrokerThatIsNotThere()
		{
			// The test expects no broker to be listening on port 1.
			using (RunningProgram chat = new RunningProgram("Samples/Chat/Chat.csproj", "-u", "alice", "-b", "localhost:1"))
			{
				chat.waitFor("Failed to setup connection to broker - localhost:1");
				chat.closeInput();
			}
		}
	}
}
