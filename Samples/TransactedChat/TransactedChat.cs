using System;
using System.Text;
using System.IO;
using Welrano.Jms;
using Welrano.Jms.Cf.Impl;

/// <summary>
/// Publishes each typed line in a transacted session and prints every text message received on the
/// same topic. Sends are held until a line ending in OVER commits them, and OOPS! discards
/// everything sent since the last commit.
/// </summary>
public class TransactedChat : MessageListener {

  private Connection connect = null;
  private Session publishSession = null;
  private Session subscribeSession = null;
  private MessageProducer publisher = null;

  private const string APP_TOPIC = "jms.samples.chat";
  private const string DEFAULT_BROKER_NAME = "localhost:2506";
  private const string DEFAULT_PASSWORD = "password";

  private void chatter( string broker,
                         string username,
                         string password ) {
  
    // Step 1.  Create a ConnectionFactory and a connection to the SonicMQ broker.
    try {
      Welrano.Jms.ConnectionFactory connectionFactory = new Welrano.Jms.Cf.Impl.ConnectionFactory( broker );
      connect =
        connectionFactory.createConnection( username, password );
    } catch ( JMSException ex ) {
      Console.Error.WriteLine( "Failed to connect to broker - " +
       broker + " : " + ex.Message );
      exit();
    }

    // Step 3.  Create the "publish" and "subscribe" sessions and attach this
    //          TransactedChat instance as a message listener on the consumer-side.
    try {
      // Receiving uses its own non-transacted session, so commit and rollback on publishSession
      // affect only the sends.
      subscribeSession = 
        connect.createSession( false, 
                               SessionMode.AUTO_ACKNOWLEDGE );
      Topic topic = subscribeSession.createTopic( APP_TOPIC );
      MessageConsumer subscriber = 
        subscribeSession.createConsumer( topic );
      // The listener is set before the connection is started, so no message is delivered before it
      // exists.
      subscriber.setMessageListener( this );
  
      // Because transacted is true, sends stay pending until publishSession.commit() or
      // rollback().
      publishSession = 
        connect.createSession( true, 
                               SessionMode.AUTO_ACKNOWLEDGE );
      // Producer and consumer share one topic, so committed lines from this client also reach its
      // own onMessage.
      publisher = publishSession.createProducer( topic );
    } catch ( JMSException ex ) {
      Console.Error.WriteLine( "Failed to setup sessions, publisher and subscriber - " +
                               ex.Message );
      exit();
    }
  
    // Step 4.  Start the connection.
    try {
      connect.start(); 
    } catch ( JMSException ex ) {
      Console.Error.WriteLine( "Failed to start connection - " +
                               ex.Message );
      exit();
    }
  
    // Read messages from the command-line (stdin) and send them
    // to the specified topic.
    try {
      Stream inputStream = Console.OpenStandardInput(); 
      StreamReader inputStreamReader = new StreamReader( inputStream );
  
      Boolean printInstructions = true;
      while ( true ) {
        if ( printInstructions ) {
          Console.Out.WriteLine( "\nEnter text messages to clients that subscribe to the jms.samples.chat topic.\n" +
                                 "Press Enter to publish each message.\n" );
          Console.Out.WriteLine( "Messages are delivered when you enter type OVER." );
          Console.Out.WriteLine( "Enter OOPS! to cancel messages you sent." );
          Console.Out.WriteLine( "Press CTRL+C to exit.\n" );
          printInstructions = false;
        }
  
        // Step 5.  Read the data from the command-line (stdin).
        String s = inputStreamReader.ReadLine();
  
        // Null means EOF has been reached (CTRL+D on OSX,
        // CTRL+Z & Enter under Windows).
        if ( s == null ) {
          exit();
        } else if ( s.Trim().Equals( "OOPS!" ) ) {
          // Cancel sent messages
          Console.Out.Write( "Cancelling messages..." );
          publishSession.rollback(); // Cancel the sends
          Console.Out.WriteLine( "DONE!" );
          printInstructions = true;
        } else if ( s.Length > 0 ) {
          TextMessage message = publishSession.createTextMessage();
          // Each message carries the sender's name, e.g. "user1: hello".
          message.setText( username + ": " + s );
  
          // Step 6.  Publish the message
          publisher.send( message );
  
          // Step 7.  Transactions lifetimes need to be managed by the client
          //          application.  Committing or rolling back the transaction
          //          is under the control of the client application.
          // Session.commit() flushes the asynchronous processing queue 
          // so that it ACKs all messages received on the session and sends 
          // all messages.  It begins a new transaction so additional receive 
          // and send operations can be performed.  The atomic unit of work
          // is all of the sends and receives.
          if ( s.Trim().EndsWith( "OVER" ) ) {
            Console.Out.Write( "Committing messages..." );
            publishSession.commit();
            Console.Out.WriteLine( "DONE" );
            printInstructions = true;
          }
        }
      }
    } catch ( IOException ioe ) {
      Console.Error.WriteLine( ioe.Message );
      exit();
    } catch ( JMSException ex ) {
      Console.Error.WriteLine( ex.Message );
      exit();
    }
  }
  
  // Close the connection before exiting the application.
  private void exit() {
  
  	// It's not necessary to end your client sessions.  Structurally they
  	// end when their parent connection is closed.
  	
    try {
      // Roll back (cancel) any pending transactions.
      if ( publishSession != null ) {
        // Uncommitted sends are rolled back explicitly before the connection closes, so they are
        // not delivered.
        publishSession.rollback();
      }
  
      // Close the connection.
      if ( connect != null ) {
        connect.close();
      }
    }
    catch ( Exception e ) {
      Console.Error.WriteLine(
        "Failure in closing connection - " + e.Message );
    }
    // The exit code is 0 even when reached from an error path.
    Environment.Exit( 0 );
  }
  
  // Step 9.  When a message arrives, the onMessage() method of this TransactedChat
  //          instance is called automatically.  Convert the message to a text message,
  //          and print the message's text body to stdout.  
  public virtual void onMessage( Message aMessage ) {
    try {
  
      // A non-text message makes the cast throw. The catch reports it, and later messages are
      // still handled.
      TextMessage textMessage = (TextMessage) aMessage;
      String msgText = textMessage.getText();
  
      Console.Out.WriteLine( msgText );
  
    } catch ( Exception e ) {
      Console.Error.WriteLine(
       "Failed to parse received message - " + e.Message );
    }
  }
  
  
  // Print usage information for this application.
  private static void printUsage() {
    StringBuilder usage = new StringBuilder();
  
    usage.Append( "usage: TransactedChat (options) ...\n\n" );
    usage.Append( "options:\n" );
    usage.Append( "  -b name:port Specify name:port of broker.\n" );
    usage.Append( "               Default broker: localhost:2506\n" );
    // "(Required)" is enforced by the null check after parsing, because there is no default user
    // name.
    usage.Append( "  -u name      Specify unique user name. (Required)\n" );
    usage.Append( "  -p password  Specify password for user.\n" );
    usage.Append( "               Default password: password\n" );
    usage.Append( "  -h           This help screen.\n" );
    Console.Error.WriteLine( usage );
  }
  
  [STAThread]
  public static void Main( string[] argv ) {
  
    // Check command line arguments.
    if ( argv.Length == 0 ) {
      printUsage();
      Environment.Exit( 1 );
    }
  
    // Values to be read from parameters.
    string broker = DEFAULT_BROKER_NAME;
    string username = null;
    string password = DEFAULT_PASSWORD;
  
    int i;
    for ( i = 0; i < argv.Length; i++ ) {
      string arg = argv[i];
      
      if ( arg.Equals( "-b" ) ) {
        // A value starting with "-" is treated as missing, so a broker, user name or password
        // cannot begin with a dash.
        if ( i == argv.Length - 1 || argv[i + 1].StartsWith( "-" ) ) {
          Console.Error.WriteLine( "error: missing broker name:port" );
          Environment.Exit( 1 );
        }
        // The pre-increment consumes the value so it is not parsed as an option.
        broker = argv[++i];
  
      } else if ( arg.Equals( "-u" ) ) {
        if ( i == argv.Length - 1 || argv[i + 1].StartsWith( "-" ) ) {
          Console.Error.WriteLine( "error: missing user name" );
          Environment.Exit( 1 );
        }
        username = argv[++i];
  
      } else if ( arg.Equals( "-p" ) ) {
        if ( i == argv.Length - 1 || argv[i + 1].StartsWith( "-" ) ) {
          Console.Error.WriteLine( "error: missing password" );
          Environment.Exit( 1 );
        }
        password = argv[++i];
  
      } else if ( arg.Equals( "-h" ) ) {
        printUsage();
        Environment.Exit( 1 );
  
      } else {
        Console.Error.WriteLine( "error: unexpected argument: " + arg );
        printUsage();
        Environment.Exit( 1 );
  
      }
    }
  
    if ( username == null ) {
      Console.Error.WriteLine( "error: user name must be supplied" );
      printUsage();
      Environment.Exit( 1 );
    }
  
    // Step 1.  Instantiate a TransactedChat.
    TransactedChat txChat = new TransactedChat();
  
    // Steps 2-4.  Init the SonicMQ broker connection and begin
    //             chatting.
    txChat.chatter( broker, username, password );
  
  }

}
