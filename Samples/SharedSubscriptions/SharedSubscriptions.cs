/*
 * A console subscriber for a topic on a message broker. Main parses the -b, -t, -u and -p options
 * over the built-in defaults, then calls listener. listener connects, opens a session, creates a
 * consumer on the topic with this object as its listener, and starts the connection. Once the
 * connection starts, messages arrive through onMessage, which prints their text. Meanwhile the
 * main thread blocks reading standard input. Every failure path and every normal shutdown goes
 * through exit, which closes the connection and ends the process.
 */
using System;
using System.Text;
using System.IO;

using Welrano.Jms;

public class SharedSubscriptions : MessageListener
{
    private static readonly String DEFAULT_TOPIC_NAME = "[[SharedSubscriptions]]jms.samples.chat";
    private static readonly String DEFAULT_BROKER_NAME = "localhost:2506";

    private static readonly String DEFAULT_USER = "SampleUser";
    private static readonly String DEFAULT_PASSWORD = "password";

    /// <summary>
    /// This stays null until createConnection succeeds, so exit checks it before closing.
    /// </summary>
    private Connection connect = null;
    private Session subSession = null;

    private void listener(String broker, String topicName, 
                        String username, String password)
    {
        // Each setup stage has its own try block. A JMSException prints a message and calls exit,
        // which ends the process, so a later stage never runs after an earlier one fails.
        try
        {
            ConnectionFactory factory = new Welrano.Jms.Cf.Impl.ConnectionFactory(broker);
            connect = factory.createConnection(username, password);
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine(
                "Failed to connect to broker - " + broker + " : " + 
                e.Message);
            exit();
        }

        try
        {
            subSession = 
                connect.createSession(false, 1);
            
            Topic topic = subSession.createTopic(topicName);

            MessageConsumer sub = subSession.createConsumer(topic);
            // The listener is registered before connect.start below, so messages delivered once
            // the connection starts go straight to onMessage.
            sub.setMessageListener(this);
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to setup session and " + 
                                    "subscriber - " + e.Message);
            exit();
        }

        try
        {
            // Delivery to onMessage begins only after this call succeeds.
            connect.start(); 
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to start connection - " + 
                                    e.Message);
            exit();
        }

        // read and discard
        try
        {
            Stream inStream = Console.OpenStandardInput();
            StreamReader reader = new StreamReader(inStream);

            // This thread only waits on standard input; received messages are handled by the
            // listener callback. The prompt is printed again after every line that is not the exit
            // command.
            while (true)
            {
                Console.Out.WriteLine("\nListening for messages on " +
                                    "topic: " + topicName + "\n" +
                                    "To exit, type 'exit' and press ENTER.\n");

                String textLine = reader.ReadLine();
                if (textLine != null)
                {
                    // The line is trimmed and compared case-insensitively, so "  Exit " also
                    // quits. Any other line is read and ignored.
                    if (textLine.Trim().ToUpper().Equals("exit".ToUpper()))
                    {
                        exit();
                    }
                }
                else
                {
                    // ReadLine returns null at the end of the input stream, and that is treated
                    // the same as typing exit.
                    exit();
                }
            }
        }
        catch (IOException e)
        {
            Console.Error.WriteLine(e.Message);
            exit();
        }
    }

    /// <summary>
    /// Closes the connection if one was opened and only reports a failure to close. It then ends
    /// the process with code 0, even when reached from an error path.
    /// </summary>
    private void exit()
    {
        try
        {
            if (connect != null)
            {
                connect.close();
            }
        }
        catch (System.Exception e)
        {
            Console.Error.WriteLine("Failure in closing " +
                                    "connection - " +
                                    e.Message);
        }
        Environment.Exit(0);
    }

    public virtual void onMessage(Message aMessage)
    {
        try
        {
            // A message that is not a TextMessage makes this cast throw. The catch below reports
            // the error, so one bad message does not stop later deliveries.
            TextMessage msg = (TextMessage)aMessage;
            String msgStr = "[Received message] " + msg.getText();

            Console.Out.WriteLine(msgStr);
        }
        catch (System.Exception e)
        {
            Console.Error.WriteLine("Failed to parse received " +
                                    "message - " + e.Message);
        }
    }

    [STAThread]
    public static void Main(String[] argv) 
    {
        String broker = DEFAULT_BROKER_NAME;
        String topicName = DEFAULT_TOPIC_NAME;
        String username = DEFAULT_USER;
        String password = DEFAULT_PASSWORD;

        // With no arguments at all, the program prints usage and exits with code 1. The defaults
        // therefore apply only to options left out when at least one option is given.
        if (argv.Length == 0)
        {
            printUsage();
            Environment.Exit(1);
        }

        for (int i = 0; i < argv.Length; i++)
        {
            String arg = argv[i];

            if (arg.Equals("-b"))
            {
                // The value counts as missing if the flag is the last argument or the next token
                // starts with "-". This means a value beginning with "-" cannot be given. The ++i
                // below consumes the value so the loop skips it.
                if (i == argv.Length-1 || argv[i+1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing broker name:port");
                    Environment.Exit(1);
                }

                broker = argv[++i];
            }
            else if (arg.Equals("-t"))
            {
                if (i == argv.Length-1 || argv[i+1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing topic name");
                    Environment.Exit(1);
                }

                topicName = argv[++i];
            }
            else if (arg.Equals("-u"))
            {
                if (i == argv.Length-1 || argv[i+1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing user name");
                    Environment.Exit(1);
                }
                username = argv[++i];
            }
            else if (arg.Equals("-p"))
            {
                if (i == argv.Length-1 || argv[i+1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing password");
                    Environment.Exit(1);
                }
                password = argv[++i];
            }
            else if (arg.Equals("-h"))
            {
                printUsage();
                Environment.Exit(1);
            }
            else
            {
                Console.Error.WriteLine("error: unexpected argument: " + arg);
                printUsage();
                Environment.Exit(1);
            }
        }

        // start listening on the given subscription
        SharedSubscriptions chatEdit = new SharedSubscriptions();
        // listener does not return in normal use, because every way out of its input loop goes
        // through exit.
        chatEdit.listener(broker, topicName, username, password);
    }

    /// <summary>
    /// Usage text is written to standard error. The defaults shown here are separate literals, so
    /// they must be updated along with the constants above.
    /// </summary>
    private static void printUsage() 
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("usage: SharedSubscriptions (options) ...\n\n");
        sb.Append("options:\n");
        sb.Append("  -b name:port Specify name:port of broker.\n");
        sb.Append("               Default: localhost:2506\n");
        sb.Append("  -t topic     Specify topic name (including group prefix) ");
        sb.Append("for subsciption.\n");
        sb.Append("               Default: [[SharedSubscriptions]]jms.samples.chat\n");
        sb.Append("  -u name      Specify user name for connection.\n");
        sb.Append("               Default: SampleUser\n");
        sb.Append("  -p password  Specify password for user.\n");
        sb.Append("               Default: password\n");
        sb.Append("  -h           This help screen.\n");
        Console.Error.WriteLine(sb);
    }
}
