/*
 * Runs a console chat over JMS queues, sending each typed line as a map message and printing map
 * messages that arrive. Main parses the command-line switches, checks that a user name and at
 * least one queue were given, and then hands control to talker. talker opens one connection with a
 * send session and a receive session, registers this object as the listener on the receive queue,
 * starts the connection, and then loops over standard input until end of input. Incoming messages
 * reach onMessage on the library's delivery thread, while sends happen on the main thread. Every
 * shutdown path goes through exit, which closes the shared connection and ends the process.
 */
using System;
using System.IO;
using System.Text;
using Welrano.Jms;

public class MapTalk : MessageListener {

  private Connection   connect = null;
  private Session      sendSession = null;
  private Session      receiveSession = null;
  private MessageProducer sender = null;
  private const String DEFAULT_BROKER_NAME = "localhost:2506";
  private const String DEFAULT_PASSWORD = "password";
  /// <summary>
  /// Time-to-live for each sent message: 30*60*1000 = 1,800,000 milliseconds, which is thirty
  /// minutes.
  /// </summary>
  private const int MESSAGE_LIFESPAN = 30*60*1000;

  /**
   * Talk method called from within Main
   */
  private void talker(String broker, String username, String password,
		      String rQueue, String sQueue) {
    // setup connection 
    try {
      Welrano.Jms.ConnectionFactory cf = new
	Welrano.Jms.Cf.Impl.ConnectionFactory(broker);

      // If this fails, exit ends the process, so the later steps never run with a null connection.
      connect =
	(cf.createConnection(username, password));
    }
    catch (JMSException e) {
      Console.Error.WriteLine("Failed to connect to broker - " +
			      broker + " : " + e.Message);
      exit();
    }

    // setup two session
    try {
      // Sending and receiving use separate sessions because the input loop sends on the main
      // thread while the receive session delivers to onMessage, and a JMS session is meant for one
      // thread at a time.
      sendSession = connect.createSession(false,
					  SessionMode.AUTO_ACKNOWLEDGE);
      if (sQueue != null) {
	Queue q = sendSession.createQueue(sQueue);
	sender = sendSession.createProducer(q);
      }

      receiveSession = connect.createSession(false,
					     SessionMode.AUTO_ACKNOWLEDGE);
      if (rQueue != null) {
	Queue q = receiveSession.createQueue(rQueue);
	MessageConsumer consumer =
	  receiveSession.createConsumer(q);
	// The listener is registered before connect.start(), so no message is delivered before a
	// handler is in place.
	consumer.setMessageListener(this);
      }
    }
    catch (JMSException e) {
      Console.Error.WriteLine("Failed to setup sessions, sender and receiver - " + 
			      e.Message);
      exit();
    }

    // start connection
    try {
      // Delivery to the listener begins only after the connection is started.
      connect.start();
    }
    catch (JMSException e) {
      Console.Error.WriteLine("Failed to start connection - " + e.Message);
      exit();
    }

    // accept input and create message
    try {
      if (rQueue != null) {
	Console.Out.WriteLine("\nReceiving messages on queue \"" + rQueue + "\".\n");
      } else {
	Console.Out.WriteLine("\nNo receiving queue specified.\n");
      }
      if (sQueue != null) {
	Console.Out.WriteLine("\nEnter text to send as MapMessage to queue \"" + sQueue + "\".\nPress Enter to send each message.\n");
      } else {
	Console.Out.WriteLine("\nPress CTRL-C to exit.\n");
      }

      Stream s = Console.OpenStandardInput();
      StreamReader inputStream = new StreamReader(s);

      while (true) {
	// accept input
	String input = inputStream.ReadLine();

	// okay if EOF
	if (input == null) {
	  // End of input, such as Ctrl-Z or a closed pipe, closes the connection and exits instead of
	  // looping on null.
	  exit();
	}

	// skip empty input
	if (input.Length > 0) {
	  // With no send queue, typed lines are read and discarded, which keeps the program alive as a
	  // pure receiver.
	  if (sQueue != null) {
	    MapMessage message = sendSession.createMapMessage();
	    message.setString("sender", username);
	    message.setString("content", input);
	    // Priority 4 is the JMS default, and persistent delivery asks the broker to keep the
	    // message across restarts until its lifespan runs out.
	    sender.send(message, DeliveryMode.PERSISTENT, 4, 
			MESSAGE_LIFESPAN);
	  }
	}
      }
    }
    catch (IOException e) {
      Console.Error.WriteLine(e.Message);
      exit();
    }
    catch (JMSException e) {
      Console.Error.WriteLine(e.Message);
      exit();
    }
    exit();
  }

  /**
   * Perform any cleanup and exit application
   */
  private void exit() {
    // attempt to close connection
    try {
      if (connect != null) {
	connect.close();
      }
    }
    catch (Exception e) {
      Console.Error.WriteLine("Failure in closing connection - " +
			      e.Message);
    }
    // The process exits with status 0 on every path through here, including connection failures,
    // while usage errors in Main exit with 1.
    Environment.Exit(0);
  }

  /**
   * Implements Sonic.Jms.MessageListener.onMessage(Message)
   */
  public virtual void onMessage(Message aMessage) {
    // Any failure while reading fields is caught here, so one bad message is reported and the
    // listener keeps receiving.
    try {
      // cast to MapMessage
      if (aMessage is MapMessage) {
        MapMessage message = (MapMessage) aMessage;

	// extract information from message
	String sender = message.getString("sender");
	// Both fields are read by the same keys that talker writes, so senders and receivers of this
	// program agree on the map layout.
	String content = message.getString("content");

	Console.Out.WriteLine(sender + ": " + content);
      }
      else {
	Console.Out.WriteLine("warning: Message arrived but cannot be " +
			      "processed as a Sonic.Jms.MapMessage.");
      }
    }
    catch (Exception e) {
      Console.Error.WriteLine("Failed to parse received message - " +
			      e.Message);
    }
  }

  /**
   * Main program entry point
   */
  [STAThread] 
  public static void Main(String[] argv) {
    // check number of arguments
    if (argv.Length == 0) {
      printUsage();
      Environment.Exit(1);
    }

    // initialize user arguments
    String broker = DEFAULT_BROKER_NAME;
    String username = null;
    String password = DEFAULT_PASSWORD;
    String sQueueName = null;
    String rQueueName = null;

    // evaluate command line options
    int i;
    for (i = 0; i < argv.Length; i++) {
      // every switch option begins with a '-'
      String arg = argv[i];
      if (!arg.StartsWith("-")) {
	Console.Error.WriteLine("error: unexpected argument - " + arg);
        printUsage();
        Environment.Exit(1);
      }

      // broker name:port
      else if (arg.Equals("-b")) {
	// A switch value is missing if the switch is the last argument or the next argument starts
	// with '-'. For example, "-b -u x" fails here instead of taking "-u" as the broker.
	if ((i == (argv.Length -1)) || argv[i+1].StartsWith("-")) {
	  Console.Error.WriteLine("error: missing broker name:port");
	  Environment.Exit(1);
	}
	// The pre-increment consumes the value, so the loop's own i++ moves on to the next switch.
	broker = argv[++i];
      }

      // user name
      else if (arg.Equals("-u")) {
	if ((i == (argv.Length -1)) || argv[i+1].StartsWith("-")) {
	  Console.Error.WriteLine("error: missing user name");
	  Environment.Exit(1);
	}
	username = argv[++i];
      }

      // password
      else if (arg.Equals("-p")) {
	if ((i == (argv.Length -1)) || argv[i+1].StartsWith("-")) {
	  Console.Error.WriteLine("error: missing password");
	  Environment.Exit(1);
	}
	password = argv[++i];
      }

      // read queue name
      else if (arg.Equals("-qr")) {
	if ((i == (argv.Length -1)) || argv[i+1].StartsWith("-")) {
	  Console.Error.WriteLine("error: missing receive queue parameter");
	  Environment.Exit(1);
	}
	rQueueName = argv[++i];
      }

      // write queue name
      else if (arg.Equals("-qs")) {
	if ((i == (argv.Length -1)) || argv[i+1].StartsWith("-")) {
	  Console.Error.WriteLine("error: missing send queue parameter");
	  Environment.Exit(1);
	}
	sQueueName = argv[++i];
      }

      // print help screen
      else if (arg.Equals("-h")) {
	// Switches that start with '-' but match no branch, such as "-x", fall through every test and
	// are ignored.
	printUsage();
	Environment.Exit(1);
      }

    }

    // check for input errors
    if (username == null) {
      Console.Error.WriteLine("error: user name must be supplied");
      printUsage();
      Environment.Exit(1);
    }
    // One queue is enough: a receive queue alone listens only, and a send queue alone sends only.
    if (rQueueName == null && sQueueName == null) {
      Console.Error.WriteLine("error: receive queue, or send queue, must be supplied");
      printUsage();
      Environment.Exit(1);
    }

    // create the talker and start it
    MapTalk talk = new MapTalk();
    talk.talker(broker, username, password, rQueueName, sQueueName);
  }

  /**
   * Method print program usage
   */
  private static void printUsage() {
    StringBuilder use = new StringBuilder();
    use.Append("usage:  MapTalk (options) ...\n\n" +
	       "options:\n" +
	       "  -b name:port Specify name:port of broker.\n" +
	       "               Default broker: localhost:2506\n" +
	       "  -u name      Specify unique user name. (Required)\n" +
	       "  -p password  Specify password for user.\n" +
	       "               Default password: password\n" +
	       "  -qr queue    Specify queue for receiving messages.\n" +
	       "  -qs queue    Specify queue for sending messages.\n" +
	       "  -h           This help screen.\n" );
    Console.Error.WriteLine(use);
  }
}
