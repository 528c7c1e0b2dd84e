/*
 * Runs a console chat client that publishes each typed line to one topic and prints every message
 * arriving on it through a durable subscription. Main parses the flags and passes broker, user,
 * password and fault-tolerance setting to chatter, which calls setupConnection before reading
 * standard input. setupConnection retries until the connection, both sessions, the producer and
 * the listening subscriber exist. When the library reports a dropped connection, onException runs
 * setupConnection again unless a setup is already under way, which the shared inSetup flag
 * records. exit closes the connection and ends the process.
 */
using System;
using System.Text;
using System.IO;

using Welrano.Jms;

public class ReliableChat : MessageListener, ExceptionListener
{
  /// <summary>
  /// Set on every new connection; together with the subscription name it identifies the durable
  /// subscription, so it must stay the same across reconnects for stored messages to be found
  /// again.
  /// </summary>
  private const string CLIENT_ID = "ReliableChatter";
  private const string APP_TOPIC = "jms.samples.durablechat";
  //Delay between a failed connection attempt and the next attempt to connect
  private const int CONNECTION_RETRY_PERIOD = 10*1000;
  /// <summary>
  /// 30 * 60 * 1000 = 1,800,000 ms, i.e. 30 minutes, passed as the time-to-live of each published
  /// message.
  /// </summary>
  private const int MESSAGE_LIFESPAN = 30 * 60 * 1000; /* ms */
  private const string DEFAULT_BROKER_NAME = "localhost:2506";
  private const string DEFAULT_PASSWORD = "password";

  /// <summary>
  /// These four settings are overwritten by chatter before setupConnection reads them; the
  /// constructor only gives them defaults.
  /// </summary>
  internal string m_broker;
  internal string m_username = null;
  internal string m_password;
  internal bool m_ft;

  private Welrano.Jms.Ext.Connection connect = null;
  private Session pubSession = null; // handles producing messages
  private Session subSession = null; // handles consuming messages
  private MessageProducer publisher = null;
  /// <summary>
  /// True while setupConnection's retry loop runs, so a drop reported during setup does not start a
  /// second, nested setup from onException.
  /// </summary>
  private bool inSetup = false;
  /// <summary>
  /// Set when a drop is detected, either by onException or by a failed setup step; while true,
  /// later setup failures lead to another retry instead of exit.
  /// </summary>
  private bool connectionDropped = false;

  public ReliableChat()
  {
    m_broker = DEFAULT_BROKER_NAME;

    m_password = DEFAULT_PASSWORD;
  }

  private void setupConnection()
  {
    Topic testTopic;
    MessageConsumer subscriber;

    // Holding the lock keeps calls from chatter and from onException from building connection
    // state at the same time.
    lock (this)
    {
      // Cleared at the start, so only drops reported during this setup make failing steps retry.
      connectionDropped = false;

      // Create SonicMQ client connection factory with the specified broker name.
      Welrano.Jms.ConnectionFactory cf = null;

      try
      {
        //This creates a factory that allows connections to one or more brokers.
        //For more information on what other options are available, take a look
        //at the 'setConnectionURLs()' api doc
        cf = new Welrano.Jms.Cf.Impl.ConnectionFactory (m_broker);
        ((Welrano.Jms.Ext.ConnectionFactory)cf).setFaultTolerant (m_ft);
        ((Welrano.Jms.Ext.ConnectionFactory)cf).setConnectionURLs (m_broker);
      }
      catch (JMSException jmse)
      {
        Console.Error.WriteLine("Failed to create connection factory - " + jmse.Message);
        // exit never returns, so the loop below is not reached with a null factory.
        exit();
      }

      // Create SonicMQ client connection to the broker.
      inSetup = true;
      connect = null;
      // Retries without limit, waiting CONNECTION_RETRY_PERIOD (10 seconds) after each failed
      // attempt.
      while (connect == null)
      {
        try
        {
          Console.Out.WriteLine("Attempting to create connection...");
          connect = (Welrano.Jms.Ext.Connection)cf.createConnection(m_username, m_password);
          connect.setClientID(CLIENT_ID);
          connect.setPingInterval(30); //seconds
          Console.Out.WriteLine("...Connection created.");
        }
        catch (JMSException jmse)
        {
          Console.Error.WriteLine("Failed to connect to broker - " + m_broker + " : " + jmse.Message);
          // connect is non-null here when createConnection succeeded but setClientID or
          // setPingInterval threw; it is closed and cleared so the loop condition forces a fresh
          // attempt.
          if (connect != null)
          {
            try
            {
              connect.close();
            }
            catch (JMSException)
            {
            }
            connect = null;
          }
          Console.Out.WriteLine("Pausing " + CONNECTION_RETRY_PERIOD / 1000 + " seconds before retry.");
          try
          {
            System.Threading.Thread.Sleep(CONNECTION_RETRY_PERIOD);
          }
          catch (System.Threading.ThreadInterruptedException)
          {
          }
          continue;
        }

        try
        {
          // Registers onException to receive connection failures, which is how a dropped
          // connection triggers reconnection.
          connect.setExceptionListener(this);
        }
        catch (JMSException jmse)
        {
          Console.Error.WriteLine("Failed to set exception listener - " + jmse.Message);
          exit();
        }

        try
        {
          // Get a Session object for the Connection.
          pubSession = connect.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);

          testTopic = pubSession.createTopic(APP_TOPIC);
          publisher = pubSession.createProducer(testTopic);

          // Create a session for subscribing.
          subSession = connect.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);
          // Create durable subscriber (specifying client ID).
          subscriber = subSession.createDurableSubscriber(testTopic, "SampleSubscription");
          // onMessage starts receiving only after connect.start below; the durable subscription
          // keeps matching messages for this client ID while it is disconnected.
          subscriber.setMessageListener(this);

          Console.Out.WriteLine("...Setup complete.");

          // Start it.
          connect.start();
          Console.Out.WriteLine("...Connection started.");

          Console.Out.WriteLine(
          "\nEnter text messages to clients that subscribe to the " + APP_TOPIC + " topic.\n" +
          "Press Enter to publish each message.\n");
        }
        catch (JMSException jmse)
        {
          // A failure caused by a dropped connection, or one occurring after a drop was flagged,
          // clears connect so the loop reconnects; any other setup error ends the program.
          Int32 errCode = Welrano.Jms.Ext.ErrorCodes.ERR_CONNECTION_DROPPED;
          if (Welrano.Jms.Ext.ErrorCodes.testException(jmse, errCode))
          {
            connectionDropped = true;
            connect = null;
            continue;
          }
          else if (connectionDropped)
          {
            connect = null;
            continue;
          }
          Console.Error.WriteLine("Error during connection setup - " + jmse.Message);
          exit();      
        }
      }
      // Reached only after a pass through the loop completed every setup step.
      inSetup = false;
    }
  }

  /// <summary>
  /// Stores the settings, sets up the connection, then publishes each non-empty input line until
  /// end of input, which calls exit.
  /// </summary>
  private void chatter(string broker, string username, string password, bool ft)
  {
    m_broker = broker;
    m_username = username;
    m_password = password;
    m_ft = ft;
    String userinput;

    Stream inputStream;
    StreamReader textReader;


    setupConnection();

    //
    // Wait for user input and publish it.
    //
    try
    {
      inputStream = Console.OpenStandardInput();
      textReader = new StreamReader(inputStream);
      while (true)
      {
        userinput = textReader.ReadLine();
        // ReadLine returns null once standard input is closed, for example when piped input ends.
        if (userinput == null)
        {
          // EOF detected.
          exit();
        }
        else if (userinput.Length > 0)
        {
          try
          {
            // Uses the pubSession and publisher fields, which a reconnect replaces, so lines typed
            // after a reconnect go through the new session. User "ann" typing "hi" publishes "ann:
            // hi" as a persistent message with default priority and the 30-minute lifespan.
            TextMessage textMessage = pubSession.createTextMessage();

            // Set the payload of the message.
            textMessage.setText(username + ": " + userinput);

            // Publish the message and set the message delivery mode to persistent
            publisher.send(textMessage, DeliveryMode.PERSISTENT, DefaultMessageProperties.DEFAULT_PRIORITY, MESSAGE_LIFESPAN);
          }
          catch (JMSException jmse)
          {
            // A failed send is reported and the loop goes on to the next input line.
            Console.Error.WriteLine("Failed to send message to broker : " + jmse.Message);
          }
        }
      }
    }
    catch (IOException ioe)
    {
      Console.Error.WriteLine("Failed to send message to broker : " + ioe.Message);
    }
    catch (JMSException jmse)
    {
      Console.Error.WriteLine("Failed to send message to broker : " + jmse.Message);
    }
  }

  /// <summary>
  /// Errors while closing are only printed; the process always ends with code 0, including when
  /// setupConnection calls this after an error.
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
    catch(Exception e) 
    {
      Console.Error.WriteLine("Failure in closing connection - " + e.Message);
    }

    //
    // Quit the program.  Falling out of main() is not good enough because
    // SonicMQ spawns non-daemon processing threads and we need to
    // explicitly terminate here.
    //
    System.Environment.Exit(0);
  }

  // 
  // Callback method to handle any messages received on the subscribed topic.
  public virtual void onMessage(Message aMessage)
  {
    // A message that is not a TextMessage fails the cast; the catch reports it and it is left
    // unacknowledged.
    try
    {
      // Cast as Sonic Jms TextMessage
      TextMessage textMessage = (TextMessage)aMessage;
      String messageText = textMessage.getText();
      Console.Out.WriteLine(" [ MESSAGE RECEIVED ] " + messageText);
      // Acknowledge the message received.
      aMessage.acknowledge();
    }
    catch (Exception e)
    {
      Console.Error.WriteLine("Failed to process received message - " + e.Message);
    }
  }

  /*
   * onException : catch any connection errors.
   */
  public virtual void onException(JMSException jmse)
  {
    Console.Error.WriteLine("\n\nThere is a problem with the connection.");
    Console.Error.WriteLine("   JMSException: " + jmse.Message);
    // Only the dropped-connection error code leads to reconnection; any other exception is just
    // printed.
    Int32 errCode = Welrano.Jms.Ext.ErrorCodes.ERR_CONNECTION_DROPPED;
    if (Welrano.Jms.Ext.ErrorCodes.testException(jmse, errCode))
    {
      connectionDropped = true;
      Console.Error.WriteLine("Please wait while the application tries to re-establish the connection...");
      // Reconnection runs inside this callback; when setup is already running, its own loop
      // handles the retry using connectionDropped.
      if (!inSetup)
      {
        setupConnection();
      }
    }
  }

  [STAThread]
  public static void Main(string[] argv)
  {
    // With no arguments the required -u flag cannot be present, so usage is printed and the
    // program exits with code 1.
    if (argv.Length == 0)
    {
      printUsage();
      System.Environment.Exit(1);
    }
    String broker = null;
    String username = null;
    String password = null;
    bool ft = false;
    
    //
    // check for and handle flags
    //
    broker = DEFAULT_BROKER_NAME;
    password = DEFAULT_PASSWORD;

    for (int i = 0; i < argv.Length; ++i)
    {
      String flag = argv[i];
      if (flag.Equals("-b"))
      {
        // A flag's value must exist and must not start with "-", so "-b -u ann" is rejected as a
        // missing broker rather than taking "-u" as the broker.
        if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
        {
          Console.Error.WriteLine("error: missing broker name:port");
          System.Environment.Exit(1);
        }
        broker = argv[++i];
        continue;
      }

      if (flag.Equals("-u"))
      {
        if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
        {
          Console.Error.WriteLine("error: missing user name");
          System.Environment.Exit(1);
        }
        username = argv[++i];
        continue;
      }

      if (flag.Equals("-p"))
      {
        if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
        {
          Console.Error.WriteLine("error: missing password");
          System.Environment.Exit(1);
        }
        password = argv[++i];
        continue;
      }

      if (flag.Equals("-ft"))
      {
        if (i == (argv.Length - 1) || argv[i + 1].StartsWith("-"))
        {
          Console.Error.WriteLine("error: missing fault tolerance value");
          System.Environment.Exit(1);
        }
        // Convert.ToBoolean accepts "true" or "false" in any letter case.
        ft = Convert.ToBoolean(argv[++i]);
        continue;
      }

      if (flag.Equals("-h"))
      {
        printUsage();
        System.Environment.Exit(1);
      }

      // Any argument that is not a known flag ends the program after printing usage.
      Console.Error.WriteLine("error: unexpected argument: " + flag);
      printUsage();
      System.Environment.Exit(1);
    }

    // A user name is required because it prefixes every published message.
    if (username == null)
    {
      Console.Error.WriteLine("error: user name must be supplied");
      printUsage();
      System.Environment.Exit(1);
    }

    ReliableChat rc = new ReliableChat();
    // chatter returns only if an IO or JMS exception escapes its input loop; end of input exits
    // inside it.
    rc.chatter(broker, username, password, ft);
    return;
  }

  /// <summary>
  /// Writes the help text to standard error, showing the same default broker and password constants
  /// that Main falls back to.
  /// </summary>
  private static void printUsage()
  {
    StringBuilder strbuf = new StringBuilder();

    strbuf.Append("usage: ReliableChat (options) ...\n\n");
    strbuf.Append("options:\n");
    strbuf.Append("  -b name:port      Specify name:port of broker.\n");
    strbuf.Append("                    Default broker: " + DEFAULT_BROKER_NAME + "\n");
    strbuf.Append("  -u name           Specify unique user name. (Required)\n");
    strbuf.Append("  -p password       Specify password for user.\n");
    strbuf.Append("                    Default password: " + DEFAULT_PASSWORD + "\n");
    strbuf.Append("  -ft <true|false>  Specify use fault tolerant connection.\n");
    strbuf.Append("                    Default: false\n");
    strbuf.Append("  -h                This help screen.\n");

    Console.Error.WriteLine(strbuf);
  }
}
