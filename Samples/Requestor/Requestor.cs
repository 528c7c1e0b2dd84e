/*
 * A console client that sends each non-empty line typed on standard input as a text message to a
 * broker queue through a queue requestor, then prints the reply it waits for. Main overlays
 * command-line flags on the defaults and passes them to start. Start creates the connection, then
 * the session, queue and requestor, then starts the connection and loops over input. The
 * connection and requestor fields are shared with exit, which closes them and ends the process;
 * end of input and each caught failure go through exit.
 */
using System;
using System.IO;
using System.Text;

using Welrano.Jms;
using Welrano.Jms.Cf.Impl;

public class Requestor
{

    // Default admin properties.

    const System.String DEFAULT_BROKER_NAME = "localhost:2506";
    const System.String DEFAULT_USER_NAME = "SampleRequestor";
    const System.String DEFAULT_PASSWORD = "password";
    const System.String DEFAULT_QUEUE = "SampleQ1";

    /// <summary>
    /// These stay null until created, so exit closes only what was actually opened.
    /// </summary>
    QueueConnection connect = null;
    QueueSession session = null;
    QueueRequestor requestor = null;

    /*
    * Start execution with name of broker, User name, password, queuename.
    */
    void start(String broker,
               String username,
               String password,
               String sQueue)
    {

        try
        {
            // The factory is bound to the broker's name:port string, for example "localhost:2506",
            // and the connection is opened with the given credentials.
            Welrano.Jms.QueueConnectionFactory conFactory = new Welrano.Jms.Cf.Impl.QueueConnectionFactory(broker);
            connect = conFactory.createQueueConnection(username, password);
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to connect to broker - " + broker + " : " + e.Message);
            // Exit never returns because it ends the process, so the later steps never run with a
            // null connection.
            exit();
        }

        Queue defaultQueue = null;
        try
        {
            // The session is non-transacted and acknowledges each received message automatically.
            session = connect.createQueueSession(false, SessionMode.AUTO_ACKNOWLEDGE);
            defaultQueue = session.createQueue(sQueue);
            requestor = new QueueRequestor(session, defaultQueue);
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to setup session, queue and queue requestor- " + e.Message);
            exit();
        }

        try
        {
            // The connection is started only after the requestor exists, because a connection
            // delivers no incoming messages, replies included, until it is started.
            connect.start();
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine("Failed to start connection - " + e.Message);
            exit();
        }

        try
        {
            System.IO.Stream s = System.Console.OpenStandardInput();
            StreamReader console = new StreamReader(s);
            Console.Out.WriteLine("\nEnter text in upper and lower case then press Enter.\n" +
               "The message will be sent to queue \"" + sQueue + "\".  Wait for reply.\n");
            while (true)
            {
                String line = console.ReadLine();
                // ReadLine returns null at end of input, which shuts down with exit code 0; empty
                // lines are skipped without sending anything.
                if ((line == null))
                {
                    exit();
                }
                else if (line.Length > 0)
                {
                    TextMessage textMsg = session.createTextMessage();
                    // The user name is prefixed, so user "SampleRequestor" typing "Hi" sends
                    // "SampleRequestor: Hi".
                    textMsg.setText(username + ": " + line);
                    // Request blocks until a reply arrives, so lines are handled strictly one at a
                    // time.
                    Message msgReply = requestor.request(textMsg);
                    TextMessage tMsgReply = (TextMessage)msgReply;
                    Console.Out.WriteLine("[Reply] " + tMsgReply.getText());
                }
            }
        }
        catch (IOException e)
        {
            Console.Error.WriteLine(e.Message);
            exit();
        }
        catch (JMSException e)
        {
            Console.Error.WriteLine(e.Message);
            exit();
        }
    }

    /**
    * This method will clean up the connection.
    */
    void exit()
    {
        // One try covers both closes, so an exception from closing the requestor skips closing the
        // connection; the process still exits.
        try
        {
            if ((requestor != null))
            {
                requestor.close();
            }
            if ((connect != null))
            {
                connect.close();
            }
        }
        catch (System.Exception e)
        {
            Console.Error.WriteLine("Failure in closing connection - " + e.Message);
        }
        // The exit code is 0 on every path through here, failures included.
        System.Environment.Exit(0);
    }

    /**
    * Start execution with name of broker and unique (clientID) user name.
    */
    [STAThread]
    public static void Main(System.String[] argv)
    {
        String broker = DEFAULT_BROKER_NAME;
        String username = DEFAULT_USER_NAME;
        String password = DEFAULT_PASSWORD;
        String sQueue = DEFAULT_QUEUE;

        // Each value flag consumes the next argument by pre-incrementing i; for example "-b
        // host:2506 -qs Q2" sets broker and queue and keeps the default user and password.
        for (int i = 0; i < argv.Length; i++)
        {
            String arg = argv[i];
            if (arg.Equals("-b"))
            {
                // A value is treated as missing when the flag is last or the next argument starts
                // with "-", so values beginning with a dash are refused and the process exits with
                // code 1.
                if ((i == argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing broker name:port");
                    System.Environment.Exit(1);
                }
                broker = argv[++i];
                continue;
            }
            if (arg.Equals("-u"))
            {
                if ((i == argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing user name");
                    System.Environment.Exit(1);
                }
                username = argv[++i];
                continue;
            }
            if (arg.Equals("-p"))
            {
                if ((i == argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing password");
                    System.Environment.Exit(1);
                }
                password = argv[++i];
                continue;
            }
            if (arg.Equals("-qs"))
            {
                if ((i == argv.Length - 1) || argv[i + 1].StartsWith("-"))
                {
                    Console.Error.WriteLine("error: missing queue");
                    System.Environment.Exit(1);
                }
                sQueue = argv[++i];
                continue;
            }
            // Help prints usage and exits with code 1 without starting the client.
            if (arg.Equals("-h"))
            {
                printUsage();
                System.Environment.Exit(1);
            }
            // Any argument not matched above, including a stray value, stops with usage and code
            // 1.
            Console.Error.WriteLine("error: unexpected argument: " + arg);
            printUsage();
            System.Environment.Exit(1);
        }
        Requestor sample = new Requestor();
        sample.start(broker, username, password, sQueue);
    }

    static void printUsage()
    {
        // The defaults in this text are written out separately from the constants, so changing a
        // constant does not change what is shown here.
        StringBuilder use = new StringBuilder();
        use.Append("usage:  Requestor (options) ...\n\n");
        use.Append("options:\n");
        use.Append("  -b name:port Specify name:port of broker.\n");
        use.Append("               Default broker: localhost:2506\n");
        use.Append("  -u name      Specify unique user name.\n");
        use.Append("               Default broker: SampleRequestor\n");
        use.Append("  -p password  Specify password for user.\n");
        use.Append("               Default password: password\n");
        use.Append("  -qs queue    Specify name of queue for sending.\n");
        use.Append("               Default queue: SampleQ1\n");
        use.Append("  -h           This help screen.\n");
        Console.Error.WriteLine(use);
    }
}
