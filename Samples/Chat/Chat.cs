/*
 * A console chat client that publishes typed lines to one topic and prints text messages that
 * arrive on another. Both topics default to the same name. Main runs three steps in a fixed order:
 * ParseCommandLine overwrites the static settings, SetUp builds the connection, session, topics
 * and subscriber from those settings and starts delivery, and Run publishes console lines until an
 * empty line is entered. All state lives in static fields shared by these methods, so Run depends
 * on SetUp having filled Session and PubDestination. Done and EndApp end the whole process rather
 * than returning.
 */
using System;

    using Welrano.Jms;
    using Welrano.Jms.Cf.Impl;


    /// <summary> Chat
    ///
    /// This class implements a JMS Topic chat client.
    /// 
    /// </summary>
    internal sealed class Module1
    {
        /// <summary>
        /// These defaults stay in effect until ParseCommandLine replaces them, and PrintUsage shows
        /// them to the user.
        /// </summary>
        private const string DEFAULT_BROKER_NAME = "localhost:2506";
        private const string DEFAULT_USERNAME = "user";
        private const string DEFAULT_PASSWORD = "password";
        private const string DEFAULT_PUB_TOPIC = "chat.Eng";
        private const string DEFAULT_SUB_TOPIC = "chat.Eng";
        private static string broker = DEFAULT_BROKER_NAME;
        private static string username = DEFAULT_USERNAME;
        private static string password = DEFAULT_PASSWORD;
        private static string pubtopicname = DEFAULT_PUB_TOPIC;
        private static string subtopicname = DEFAULT_SUB_TOPIC;
        /// <summary>
        /// SetUp fills these fields and Run and Done read them. Connection stays null if SetUp
        /// fails before creating it, and Done checks for that.
        /// </summary>
        private static Welrano.Jms.TopicConnectionFactory ConnectionFactory;
        private static TopicConnection Connection;
        private static TopicSession Session;
        private static Topic PubDestination;
        private static Topic SubDestination;
        private static TopicSubscriber Consumer;
        private static ChatMessageListener chatListener;
        /// <summary>
        /// Only writes the option help to standard output and does not exit, so each caller ends
        /// the process itself.
        /// </summary>
        public static void PrintUsage()
        {

            System.Console.WriteLine("usage: Chat (options) ...");
            System.Console.WriteLine("");
            System.Console.WriteLine("options:");
            System.Console.WriteLine("  -b name:port     Specify name:port of broker.");
            System.Console.WriteLine("                   Default broker: " + DEFAULT_BROKER_NAME);
            System.Console.WriteLine("  -u name          Specify unique user name.");
            System.Console.WriteLine("                   Default username: " + DEFAULT_USERNAME);
            System.Console.WriteLine("  -p password      Specify password for user.");
            System.Console.WriteLine("                   Default password: " + DEFAULT_PASSWORD);
            System.Console.WriteLine("  -t pubtopicName  Specify publisher topic name.");
            System.Console.WriteLine("                   Default topicName:" + DEFAULT_PUB_TOPIC);
            System.Console.WriteLine("  -s subtopicName  Specify subscriber topic name.");
            System.Console.WriteLine("                   Default topicName:" + DEFAULT_SUB_TOPIC);
            System.Console.WriteLine("  -h               This help screen.");

        }
        /// <summary>
        /// Walks args from left to right. Each option except -h takes the next element as its value
        /// and skips it by advancing I. A repeated option keeps its last value. An unknown token, a
        /// missing value, -h or an empty args array prints a message and ends the process through
        /// EndApp.
        /// </summary>
        public static void ParseCommandLine(string[] args)
        {
            // With no arguments the usage is shown and the program stops, so the defaults are used
            // only when at least one option is given.
            if ((args).Length == 0)
            {
                PrintUsage();
                Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
            }

            int I;
            string arg;

            for (I = 0; I <= (args).Length - 1; I++)
            {
                arg = args[I];
                if (System.String.CompareOrdinal(arg, "-b") == 0)
                {
                    if ((args).Length < I + 2)
                    {
                        System.Console.WriteLine("error: missing broker name:port");
                        Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                    }
                    else
                    {
                        broker = args[I + 1];
                        I = I + 1;
                    }

                }
                else if (System.String.CompareOrdinal(arg, "-u") == 0)
                {
                    if ((args).Length < I + 2)
                    {
                        System.Console.WriteLine("error: missing user name");
                        Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                    }
                    else
                    {
                        username = args[I + 1];
                        I = I + 1;
                    }

                }
                else if (System.String.CompareOrdinal(arg, "-p") == 0)
                {
                    if ((args).Length < I + 2)
                    {
                        System.Console.WriteLine("error: missing password");
                        Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                    }
                    else
                    {
                        password = args[I + 1];
                        I = I + 1;
                    }

                }
                else if (System.String.CompareOrdinal(arg, "-t") == 0)
                {
                    if ((args).Length < I + 2)
                    {
                        System.Console.WriteLine("error: missing publish topic name");
                        Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                    }
                    else
                    {
                        pubtopicname = args[I + 1];
                        I = I + 1;
                    }

                }
                else if (System.String.CompareOrdinal(arg, "-s") == 0)
                {
                    if ((args).Length < I + 2)
                    {
                        System.Console.WriteLine("error: missing subscribe topic name");
                        Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                    }
                    else
                    {
                        subtopicname = args[I + 1];
                        I = I + 1;
                    }

                }
                else if (System.String.CompareOrdinal(arg, "-h") == 0)
                {
                    PrintUsage();
                    Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();

                }
                else
                {
                    System.Console.WriteLine("error: unexpected argument: " + arg);
                    Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                }
            }

        }
        /// <summary>
        /// Closes the connection if SetUp got far enough to create one, and reports but swallows
        /// any failure while closing. It then ends the process in every case.
        /// </summary>
        public static void Done()
        {
            try
            {
                if (Connection != null)
                {
                    Connection.close();
                }
            }
            catch (System.Exception exc)
            {
                // SetProjectError and ClearProjectError record and then reset the Visual Basic
                // runtime's Err state around the handled exception.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exc);
                System.Console.Error.WriteLine("Failure in closing connection - " + exc.Message);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
        }
        /// <summary>
        /// The listener is attached to the subscriber before Connection.start, so delivery begins
        /// only once a handler is in place. Any failure reports the broker name and calls Done,
        /// which ends the process.
        /// </summary>
        public static void SetUp()
        {
            try
            {
                ConnectionFactory = new Welrano.Jms.Cf.Impl.TopicConnectionFactory(broker);
                Connection = ConnectionFactory.createTopicConnection(username, password);
                // Passing false makes the session non-transacted. AUTO_ACKNOWLEDGE has the session
                // acknowledge each received message without an explicit call.
                Session = Connection.createTopicSession(false, Welrano.Jms.SessionMode.AUTO_ACKNOWLEDGE);
                PubDestination = Session.createTopic(pubtopicname);
                SubDestination = Session.createTopic(subtopicname);
                Consumer = Session.createSubscriber(SubDestination);
                chatListener = new ChatMessageListener();
                Consumer.setMessageListener(chatListener);
                Connection.start();

            }
            catch (System.Exception exc)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exc);
                System.Console.Error.WriteLine("Failed to setup connection to broker - " + broker + " : " + exc.Message);
                Done();
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Creates one publisher for the publish topic and loops forever, publishing each console
        /// line as a text message. The loop ends only through Done, which ends the process.
        /// </summary>
        public static void Run()
        {
            try
            {
                TextMessage txtMsg;
                string str;
                TopicPublisher Producer = Session.createPublisher(PubDestination);
                System.Console.WriteLine("");
                System.Console.WriteLine("Enter text messages to clients that subscribe to the {0} topic.", pubtopicname);
                System.Console.WriteLine("After entering text, Press Enter to send each message.");
                System.Console.WriteLine("Press Enter with no text to exit.");

                while (true)
                {
                    str = System.Console.ReadLine();
                    // ReadLine returns null at end of input, so both an empty line and closed
                    // input stop the client. Because Done ends the process, an empty string is
                    // never published.
                    if (string.IsNullOrEmpty(str))
                    {
                        Done();
                    }
                    txtMsg = Session.createTextMessage();
                    txtMsg.setText(str);
                    Producer.publish(txtMsg);
                }
            }
            catch (System.Exception exc)
            {
                // Any error from the publisher or session is printed to standard error, and the
                // client shuts down through Done.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exc);
                System.Console.Error.WriteLine(exc.Message);
                Done();
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Runs parsing, setup and the publish loop in that order. Each step may end the process
        /// before it returns.
        /// </summary>
        [STAThread]
        public static void Main(System.String[] args)
        {

            ParseCommandLine(args);

            // Creating connections and setting up topic subscription
            SetUp();

            // Accepting messages from the user, runs till user selects exit
            Run();

        }

        /// <summary>
        /// Receives messages from the subscriber that SetUp registers it with and prints the text
        /// of each one.
        /// </summary>
        public class ChatMessageListener : MessageListener
        {
            public ChatMessageListener()
            {
            }
            public void onMessage(Message aMessage)
            {
                try
                {
                    // The cast assumes a text message, so any other kind throws. The catch writes
                    // that error to standard error instead of stopping the client.
                    System.Console.WriteLine(((TextMessage)aMessage).getText());
                }
                catch (System.Exception exc)
                {
                    System.Console.Error.WriteLine(exc.Message);
                }
            }
        }
    }
