/*
 * Measures round-trip latency through a temporary queue. Main parses flag/value arguments, fills
 * the shared static message body with digits, and runs the test on a new instance. That instance
 * connects and opens separate send and receive sessions on one connection, both bound to a single
 * temporary queue. It then sends a bytes message and blocks on receive before each next send, so
 * only one message is in flight at a time. Setup and messaging failures are reported, and exit
 * closes the connection if one exists and ends the process.
 */
using System;
using System.IO;
using Welrano.Jms;
using Welrano.Jms.Cf.Impl;

public class QueueRoundTrip
{
    /// <summary>
    /// These fields are shared between QueueRoundTripper and exit; exit relies on connection
    /// staying null until createConnection succeeds.
    /// </summary>
    Welrano.Jms.ConnectionFactory factory = null;
    Connection connection = null;
    Session sendSession = null;
    Session receiveSession = null;
    Welrano.Jms.MessageProducer sender = null;
    MessageConsumer receiver = null;

    private const String DEFAULT_BROKER_NAME = "localhost:2506";
    private const String DEFAULT_PASSWORD = "password";
    private const String DEFAULT_USER_NAME = "user";
    private const int DEFAULT_NUM_TESTS = 100;
    private static byte[] msgBody;
    /// <summary>
    /// The static constructor allocates the body at this size, and Main fills it before any
    /// instance sends it.
    /// </summary>
    const int msgSize = 1400;

    static QueueRoundTrip()
    {
        msgBody = new byte[msgSize];
    }

    void QueueRoundTripper(String broker, String username,
                          String password, int numTests)
    {
        try
        {
            factory = new Welrano.Jms.Cf.Impl.ConnectionFactory(broker);
            connection = factory.createConnection(username, password);
        }
        catch (Welrano.Jms.JMSException e)
        {
            Console.Error.WriteLine
                ("Failed to connect to broker - " + broker + " : " +
                 e.Message);
            // exit always terminates the process, so the later blocks never run with unset fields.
            exit();
        }

        try
        {
            sendSession = connection.createSession(false,
                                                   SessionMode.AUTO_ACKNOWLEDGE);
            // The queue comes from the send session, but the consumer is made on the other
            // session, which is valid because both sessions share the same connection.
            TemporaryQueue temporaryQueue = sendSession.createTemporaryQueue();
            sender = sendSession.createProducer(temporaryQueue);
            receiveSession = connection.createSession(false,
                                                      SessionMode.AUTO_ACKNOWLEDGE);
            receiver = receiveSession.createConsumer(temporaryQueue);
        }
        catch (Welrano.Jms.JMSException e)
        {
            Console.Error.WriteLine
                ("Failed to setup sessions, sender and receiver - " +
                 e.Message);
            exit();
        }

        try
        {
            // Delivery to the consumer begins only once the connection is started, which is done
            // after the producer and consumer exist.
            connection.start();
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to start connection - " +
                                    e.Message);
            exit();
        }

        try
        {
            Console.Out.WriteLine("Sending Messages to Temporary Queue...");
            BytesMessage sendIt = sendSession.createBytesMessage();
            // The body is written once into a single message object that is reused by the loop.
            sendIt.writeBytes(msgBody);
            // Dividing local-clock ticks by TicksPerMillisecond gives whole milliseconds; the same
            // conversion at the end yields the elapsed time.
            long start = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
            for (int count = 0; count < numTests; count++)
            {
                sender.send(sendIt);
                // The message that comes back replaces sendIt, so each send forwards the one just
                // received; receive() with no timeout blocks until a message arrives.
                sendIt = (BytesMessage)(receiver.receive());
            }

            long runTime = (DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond) - start;
            // For example, 250 ms over 100 messages prints 2.5 ms; with -n 0 both values are 0,
            // and the float division prints NaN.
            Console.Out.WriteLine("\nTime for " + numTests + " sends and receives:\t\t" + runTime + "ms" +
                                  "\nAverage Time per message:\t\t\t" + (((float)runTime/(float)numTests)) + "ms" + "\n");

            // Wait for a keypress.
            Console.Out.WriteLine("\n\nPress enter to continue...");
            Stream stdin = Console.OpenStandardInput();
            StreamReader inputReader = new StreamReader(stdin);
            inputReader.ReadLine();
            System.Environment.Exit(0);
            
        }
        catch (Welrano.Jms.JMSException e)
        {
            Console.Error.WriteLine("Failure in sending/receiving message - " +
                                    e.Message);
            exit();
        }
        catch (IOException e)
        {
            Console.Error.WriteLine("Failure in sending/receiving message - " + e.Message);
            exit();
        }
        
    }
 
    /// <summary>
    /// A failing close is only reported, and the process still exits with status 0.
    /// </summary>
    private void exit()
    {
        try
        {
            if (connection != null)
            {
                connection.close();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("Failure in closing connection - " + e.Message);
        }

        System.Environment.Exit(0);
    }

    [STAThread]
    public static void Main(string[] argv)
    {
        // Running with no arguments is rejected, so at least one flag such as -b is needed even to
        // use all the defaults.
        if (argv.Length == 0)
        {
            printUsage();
            System.Environment.Exit(1);
        }

        // defaults
        String broker = DEFAULT_BROKER_NAME;
        String username = DEFAULT_USER_NAME;
        String password = DEFAULT_PASSWORD;
        int numTests = DEFAULT_NUM_TESTS;

        for (int i = 0; i < argv.Length; i++)
        {
            String arg = argv[i];
            // Option values are skipped by the ++i inside each branch, so any bare token reaching
            // here is misplaced.
            if (!arg.StartsWith("-"))
            {
                Console.Error.WriteLine("error: unexpected argument - " + arg);
                printUsage();
                System.Environment.Exit(1);
            }

            if (arg.Equals("-b"))
            {
                // A value must follow the flag and must not begin with "-"; for example, "-p -x"
                // is rejected as a missing password.
                if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing broker name:port");
                    System.Environment.Exit(1);
                }
                broker = argv[++i];
                continue;
            }

            if (arg.Equals("-u"))
            {
                if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing user name");
                    System.Environment.Exit(1);
                }
                username = argv[++i];
                continue;
            }

            if (arg.Equals("-p"))
            {
                if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing password");
                    System.Environment.Exit(1);
                }
                password = argv[++i];
                continue;
            }

	        if (arg.Equals("-n"))
	        {
	            if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
	            {
	                Console.Error.WriteLine("error: missing number of test to run.");
	                System.Environment.Exit(1);
	            }
	            // int.Parse throws FormatException on non-numeric text, and nothing in Main
	            // catches it.
	            numTests = int.Parse(argv[++i]);
	            continue;
	        }
        
            // Unrecognised flags such as "-x" pass all of these checks and are silently ignored.
            if (arg.Equals("-h"))
            {
                printUsage();
                System.Environment.Exit(1);
            }
        }

        // The counter cycles through '0' to '8' and resets when it reaches '9', so '9' is never
        // written. With 1400 bytes, "012345678" repeats 155 times, followed by "01234".
        byte mod = (byte)'0';
    
        for (int i = 0; i < msgSize; i++)
        {
            msgBody[i] = mod;
            mod++;
            if (mod == (byte)'9')
                mod = (byte)'0';
        }

        QueueRoundTrip qrt = new QueueRoundTrip();
        qrt.QueueRoundTripper(broker, username, password, numTests);
    }

    /// <summary>
    /// The usage text is written to standard error and lists the same defaults as the constants
    /// above.
    /// </summary>
    static void printUsage()
    {
        System.Text.StringBuilder use = new System.Text.StringBuilder();
        use.Append("Usage:\n");
        use.Append(" QueueRoundTrip (options)...\n\n");
        use.Append("options:\n");
        use.Append("  -b name:port      Specify name:port of broker.\n");
        use.Append("                    Default broker: localhost:2506\n");
        use.Append("  -u name           Specify user name for this connection.\n");
        use.Append("                    Default user name: user\n");
        use.Append("  -p password       Specify password for user.\n");
        use.Append("                    Default password: password\n");
		use.Append("  -n numTests       The number of messages to be sent/received\n");
		use.Append("                    Default: 100\n");
        use.Append("  -h                This help screen");
        Console.Error.WriteLine(use);
    }
}
