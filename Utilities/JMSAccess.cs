using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;

using Welrano.Jms;

using System.Text;
using log4net;

namespace mirador.garnovex.utilities
{
    //JMS works with client code residing in user code.
    // This class provides that user code.

    // It implements handling for givens:
    //   MessageListener.onMessage(Message message)
    //   ExceptionListener.onException(JMSException exception)
    //   ConnectionStateChangeListener.connectionStateChanged(int state)

    // The first is handle for when the MessageListener confirms that it
    // has received the message sent by the attached consumer.
    // The user can use the 'message' sent to the onMessage method.
    // In the case of this program, a trace event is raised describing the message.
    // But this could just as easily put the message data into a queue for a different
    // thread to process.

    // The second is handle for when the consumer encounters a JMSException.
    // In the case of this program, a trace event is raised describing the exception.

    // The final is handle for when the connection state changes and the connection
    // listener posts a connectionStateChanged event.
    // In the case of this program, a trace event is raised describing this change.

    /// <summary>
    /// The JMSAccess class provides the functionality to act as a JMS client.
    /// It keeps the properties used to setup the connection factory, connection,
    /// producer, consumer, and most important the destinations (queues/topics)
    /// for addresses messages.
    /// </summary>
    public class JMSAccess : System.Object, MessageListener, ExceptionListener, Welrano.Jms.Ext.ConnectionStateChangeListener
    {
        /// <summary>
        /// Parent class to provide event handler methods.
        /// </summary>
        private IJMSAccessDisplay parent;
        /// <summary>
        /// Default settings that provide form class load / save on exit
        /// initialization.
        /// </summary>
        private ApplicationSettingsBase defaultSettings;
        /// <summary>
        /// The JMS ConnectionFactory.
        /// </summary>
        private Welrano.Jms.Ext.ConnectionFactory factory;
        /// <summary>
        /// The JMS Connection.
        /// </summary>
        private Connection connection;
        /// <summary>
        /// Session only used for creating message producer.
        /// </summary>
        private Session producerSession;
        /// <summary>
        /// The message producer.
        /// </summary>
        private MessageProducer producer;
        /// <summary>
        /// Session only used for creating message consumer.
        /// </summary>
        private Session consumerSession;
        /// <summary>
        /// The message consume.
        /// </summary>
        private MessageConsumer consumer;
        /// <summary>
        /// The JMS destination, either a queue or topic.  Used to address messages.
        /// </summary>
        private Destination dest;
        /// <summary>
        /// The second and differing JMS destination, either a queue or topic.
        /// Used by JMS consumers to determine where to listen for messages.
        /// </summary>
        private Destination listenDest;
        /// <summary>
        /// Constructor for JMSAccess.
        /// </summary>
        /// <param name="parentIn">
        /// Parent class to provide event handler methods.
        /// </param>
        /// <param name="defs">
        /// Form application settings.
        /// </param>
        public JMSAccess(IJMSAccessDisplay parentIn, ApplicationSettingsBase defs)
        {
            // Parent must be set before any JMS object is built, because CurrentProperties, and
            // with it every lazy getter, reads Parent.Props.
            parent = parentIn;
            defaultSettings = defs;
            
        }

        /// <summary>
        /// Parent class to provide event handler methods.
        /// </summary>
        public IJMSAccessDisplay Parent
        {
            get { return this.parent; }
            set { this.parent = value;}
        }
        /// <summary>
        /// Default settings that provide form class load / save on exit
        /// initialization.
        /// </summary>
        public ApplicationSettingsBase Default
        {
            get { return defaultSettings; }
            set { defaultSettings = value;}
        }
        /// <summary>
        /// The properties for this class and JMS class loaded for current client.
        /// This is typically a 'deep' copy, meaning the values are copies and not references.
        /// </summary>
        public Hashtable CurrentProperties
        {
            // Each access reads Parent.Props again, so replacing the parent's table takes effect
            // on the next lazy creation.
            get { return this.Parent.Props;}
        }
        /// <summary>
        /// Gets (or creates) the JMS ConnectionFactory.
        /// </summary>
        public Welrano.Jms.Ext.ConnectionFactory Factory
        {
            get
            {
                // Created once from CurrentProperties; later edits to the properties reach the
                // factory only after it is rebuilt.
                if (factory == null)
                {
                    factory = setFactoryProperties();
                }
                return factory;
            }
            set
            {
                factory = setFactoryProperties();
            }
        }

        /// <summary>
        /// Gets (or creates) the JMS Connection.
        /// </summary>
        public Connection Connection
        {
            get
            {
                if (connection == null)
                {
                    connection = Factory.createConnection();
                    // Both listeners are set before the connection is returned, so exceptions and
                    // state changes are reported from the start. The cast below needs a connection
                    // from the extended factory; any other Connection type throws
                    // InvalidCastException.
                    connection.setExceptionListener(this);
                    ((Welrano.Jms.Ext.Connection)connection).setConnectionStateChangeListener(this);
                }
                return connection;
            }
            set
            {
                if (connection != null)
                {
                    try
                    {
                        // Close failures are logged at Debug and swallowed, so the new value is
                        // always stored and teardown can go on.
                        connection.close();
                    }
                    catch (Exception e)
                    {
                        log.Debug("Error on Connection Close ", e);
                    }
                }
                connection = value;
            }
        }
        /// <summary>
        /// Gets (or creates) the JMS Session to create producer.
        /// </summary>
        public Session ProducerSession
        {
            get
            {
                if (producerSession == null)
                {
                    // The producer session is never transacted and always auto-acknowledges; only
                    // the consumer session takes its mode from the properties.
                    producerSession = Connection.createSession(false, (int)JMSAckMode.AUTO_ACKNOWLEDGE);
                }
                return producerSession;
            }
            set
            {
                if (producerSession != null)
                {
                    try
                    {
                        producerSession.close();
                    }
                    catch (Exception e)
                    {
                        log.Debug("Error on ProducerSession Close ", e);
                    }
                }
                producerSession = value;
            }
        }

        /// <summary>
        /// Gets (or creates) the JMS MessageProducer.
        /// </summary>
        public MessageProducer Producer
        {
            get
            {
                if (producer == null)
                {
                    // A null destination makes an unbound producer, so each send names its
                    // destination and a changed Dest applies to the next send without a new
                    // producer.
                    producer = ProducerSession.createProducer(null);
                }
                return producer;
            }
            set
            {
                if (producer != null)
                {
                    try
                    {
                        producer.close();
                    }
                    catch (Exception e)
                    {
                        log.Debug("Error on Producer Close ", e);
                    }
                }
                producer = value;
            }
        }
        /// <summary>
        /// Gets (or creates) the JMS Session to create consumer.
        /// </summary>
        public Session ConsumerSession
        {
            get
            {
                if (consumerSession == null)
                {
                    // "AckMode" must hold a boxed JMSAckMode; a missing key or another type throws
                    // on this unboxing.
                    JMSAckMode acMode = (JMSAckMode)CurrentProperties["AckMode"];
                    consumerSession = Connection.createSession(false, (int)acMode);
                }
                return consumerSession;
            }
            set
            {
                if (consumerSession != null)
                {
                    try
                    {
                        consumerSession.close();
                    }
                    catch (Exception e)
                    {
                        log.Debug("Error on ConsumerSession Close ", e);
                    }
                }
                consumerSession = value;
            }
        }

        /// <summary>
        /// Gets (or creates) the JMS MessageConsumer.
        /// </summary>
        public MessageConsumer Consumer
        {
            get
            {
                if (consumer == null)
                {
                    // ListenDest builds its queue or topic through ConsumerSession, which already
                    // exists at this point. Reading ListenDest here may also clear
                    // ListenDestChanged.
                    consumer = ConsumerSession.createConsumer(ListenDest);
                    consumer.setMessageListener(this);
                    // The connection starts only after the listener is attached, so no message
                    // arrives before onMessage can take it.
                    Connection.start();
                    // Per JMS, recover restarts delivery in this session from its oldest
                    // unacknowledged message, so such messages can arrive again marked as
                    // redelivered.
                    ConsumerSession.recover();
                }
                return consumer;
            }
            set
            {
                if (consumer != null)
                {
                    try
                    {
                        // The connection is stopped before the listener is removed and the
                        // consumer closed, so no onMessage call runs during the close. Delivery on
                        // the whole connection stays stopped until a new Consumer is built.
                        Connection.stop();
                        consumer.setMessageListener(null);
                        consumer.close();
                    }
                    catch (Exception e)
                    {
                        log.Debug("Error on Consumer Close ", e);
                    }
                }
                consumer = value;
            }
        }

        /// <summary>
        /// Indication of whether user has changed the destination (queue/topic).
        /// </summary>
        public bool DestChanged
        {
            // Unboxing throws if "DestChanged" has never been set, because a missing Hashtable key
            // reads as null.
            get { return ((Boolean)CurrentProperties["DestChanged"]); }
            set
            {
                // The setter creates the key when absent, so setting it once makes the getter
                // usable.
                if (CurrentProperties.ContainsKey("DestChanged"))
                {
                    CurrentProperties["DestChanged"] = value;
                }
                else
                {
                    CurrentProperties.Add("DestChanged", value);
                }
            }
        }
        /// <summary>
        /// Indication of whether user has changed the Listen destination (queue/topic).
        /// </summary>
        public bool ListenDestChanged
        {
            get { return ((Boolean)CurrentProperties["ListenDestChanged"]); }
            set
            {
                if (CurrentProperties.ContainsKey("ListenDestChanged"))
                {
                    CurrentProperties["ListenDestChanged"] = value;
                }
                else
                {
                    CurrentProperties.Add("ListenDestChanged", value);
                }
            }
        }
        /// <summary>
        /// Provides access to either the Queue or Topic used by the Producer.
        /// </summary>
        public Destination Dest
        {
            get
            {
                // Rebuilt on first use or when DestChanged is set; the flag is cleared afterwards
                // so later sends reuse this destination.
                if ((dest == null) || DestChanged)
                {
                    // "Queue" true gives a queue and false a topic, both named by "SelectedDest".
                    Boolean isQueue = (Boolean)CurrentProperties["Queue"];

                    if (isQueue)
                    {
                        dest = ProducerSession.createQueue((String)CurrentProperties["SelectedDest"]);
                    }
                    else
                    {
                        dest = ProducerSession.createTopic((String)CurrentProperties["SelectedDest"]);
                    }
                    DestChanged = false;
                }
                return dest;
            }
            set { dest = value; }
        }
        /// <summary>
        /// Provides access to either the Queue or Topic used by the Consumer.
        /// </summary>
        public Destination ListenDest
        {
            get
            {
                // Same rule as Dest, driven by ListenDestChanged, "ListenQueue" and
                // "SelectedListenDest". A new listen destination affects only a consumer created
                // afterwards.
                if ((listenDest == null) || ListenDestChanged)
                {
                    Boolean isQueue = (Boolean)CurrentProperties["ListenQueue"];

                    if (isQueue)
                    {
                        listenDest = ConsumerSession.createQueue((String)CurrentProperties["SelectedListenDest"]);
                    }
                    else
                    {
                        listenDest = ConsumerSession.createTopic((String)CurrentProperties["SelectedListenDest"]);
                    }
                    ListenDestChanged = false;
                }
                return listenDest;
            }
            set { listenDest = value; }
        }
        
        /// <summary>
        /// Sets the connection factory for use in creating a connection using
        /// class form input values.
        /// </summary>
        /// <returns>
        /// The <code>ConnectionFactory</code> object.
        /// </returns>
        public Welrano.Jms.Ext.ConnectionFactory setFactoryProperties()
        {
            Hashtable props = CurrentProperties;
            // Numeric and Boolean keys must be present, or the cast or ToString throws; a missing
            // string key passes null to the factory.
            Welrano.Jms.Ext.ConnectionFactory connFactIn = new Welrano.Jms.Cf.Impl.ConnectionFactory();

            connFactIn.setClientID((String)props["ClientID"]);
            // Numbers go through ToString and Parse so a boxed decimal, integer or string all
            // work: 100M becomes "100" and then 100. Text with a fraction, such as "1.5", throws
            // FormatException.
            connFactIn.setClientTransactionBufferSize(Int64.Parse(props["ClientTransactionBufferSize"].ToString()));
            connFactIn.setConnectID((String)props["ConnectID"]);
            connFactIn.setConnectionURLs((String)props["ConnectionURLs"]);
            connFactIn.setDefaultPassword((String)props["DefaultPassword"]);
            connFactIn.setDefaultTxnBatchSize(Int32.Parse(props["DefaultTxnBatchSize"].ToString()));
            connFactIn.setDefaultUser((String)props["DefaultUser"]);
            connFactIn.setDurableMessageOrder((Boolean)props["DurableMessageOrder"]);
            connFactIn.setFaultTolerant((Boolean)props["FaultTolerant"]);
            connFactIn.setFaultTolerantReconnectTimeout(Int32.Parse(props["FaultTolerantReconnectTimeout"].ToString()));
            // Here FlowToDisk is held as the enum value itself, not its name as in Default.
            FlowToDisk flow2Disk = (FlowToDisk)props["FlowToDisk"];
            connFactIn.setFlowToDisk((int)flow2Disk);
            connFactIn.setInitialConnectTimeout(Int32.Parse(props["InitialConnectTimeout"].ToString()));
            connFactIn.setLoadBalancing((Boolean)props["LoadBalancing"]);
            connFactIn.setMonitorInterval(Int32.Parse(props["MonitorInterval"].ToString()));
            connFactIn.setPersistentDelivery((Boolean)props["PersistentDelivery"]);
            connFactIn.setPingInterval(Int64.Parse(props["PingInterval"].ToString()));
            connFactIn.setPrefetchCount(Int32.Parse(props["PrefetchCount"].ToString()));
            connFactIn.setPrefetchThreshold(Int32.Parse(props["PrefetchThreshold"].ToString()));
            connFactIn.setSelectorAtBroker((Boolean)props["SelectorAtBroker"]);
            connFactIn.setSequential((Boolean)props["Sequential"]);
            return connFactIn;
        }

        /// <summary>
        /// Does default load.  Assumes 'Factory' is null.
        /// Will populate Configuration.ApplicationSettingsBase Default
        /// with default Factory values.
        /// </summary>
        public void loadFactoryDefaults()
        {
            // Reading Factory creates it from CurrentProperties first if needed; the defaults
            // below then overwrite most of those values.
            this.loadFactoryDefaults(Factory);
        }

        /// <summary>
        /// Loads the default factory properties for amending and saving.
        /// </summary>
        public void loadFactoryDefaults(Welrano.Jms.Ext.ConnectionFactory factoryIn)
        {
            // Defaults are rewritten from a fresh factory and saved before being read, so the
            // values below are the library's own defaults, not earlier user edits.
            populateDefaults(Default);
            Object objValue = Utilities.TestValue("ClientID", Default);
            // A missing or unreadable setting falls back to an empty string here and to -1 for the
            // buffer size below.
            factoryIn.setClientID((objValue == null) ? "" : (String)objValue);

            objValue = Utilities.TestValue("ClientTransactionBufferSize", Default); ;
            factoryIn.setClientTransactionBufferSize((objValue != null) ? Int64.Parse("" + objValue) : -1);

            objValue = Utilities.TestValue("ConnectID", Default);
            factoryIn.setConnectID((objValue == null) ? "" : (String)objValue);
            // ConnectionURLs, DefaultUser and DefaultPassword are not reset here, so factoryIn
            // keeps its current values for them.
            factoryIn.setDefaultTxnBatchSize(Int32.Parse("" + Default["DefaultTxnBatchSize"]));
            factoryIn.setDurableMessageOrder((Boolean)Default["DurableMessageOrder"]);
            factoryIn.setFaultTolerant((Boolean)Default["FaultTolerant"]);
            factoryIn.setFaultTolerantReconnectTimeout(Int32.Parse("" + Default["FaultTolerantReconnectTimeout"]));
            // Default stores the enum member name, parsed here without regard to case.
            FlowToDisk flow2Disk = (FlowToDisk)Enum.Parse(typeof(FlowToDisk), (String)Default["FlowToDisk"], true);
            factoryIn.setFlowToDisk((int)flow2Disk);
            factoryIn.setInitialConnectTimeout(Int32.Parse("" + Default["InitialConnectTimeout"]));
            factoryIn.setLoadBalancing((Boolean)Default["LoadBalancing"]);
            factoryIn.setMonitorInterval(Int32.Parse("" + Default["MonitorInterval"]));
            factoryIn.setPersistentDelivery((Boolean)Default["PersistentDelivery"]);
            factoryIn.setPingInterval(Int64.Parse("" + Default["PingInterval"]));
            factoryIn.setPrefetchCount(Int32.Parse("" + Default["PrefetchCount"]));
            factoryIn.setPrefetchThreshold(Int32.Parse("" + Default["PrefetchThreshold"]));
            factoryIn.setSelectorAtBroker((Boolean)Default["SelectorAtBroker"]);
            factoryIn.setSequential((Boolean)Default["Sequential"]);
        }

        /// <summary>
        /// Populates the 'default' ApplicationSettingsBase object based on the
        /// 'default' ConnectionFactory object.
        /// </summary>
        /// <param name="Default">
        /// The values to be populated.
        /// </param>
        public static void populateDefaults(ApplicationSettingsBase Default)
        {
            // Init stays true while the values are written and is cleared just before Save.
            Default["Init"] = true;
            Welrano.Jms.Ext.ConnectionFactory connFact = new Welrano.Jms.Cf.Impl.ConnectionFactory();
            Default["ClientID"] = (connFact.getClientID() == null) ? "" : connFact.getClientID();
            // Numeric settings are stored as decimal; the loaders turn them back into integers
            // through text, so 5 round-trips as 5M, "5", 5.
            Default["ClientTransactionBufferSize"] = (decimal)connFact.getClientTransactionBufferSize();
            Default["ConnectID"] = (connFact.getConnectID() == null) ? "" : connFact.getConnectID();
            try
            {
                int currentValue = connFact.getDefaultTxnBatchSize();
                Default["DefaultTxnBatchSize"] = (decimal)connFact.getDefaultTxnBatchSize();
            }
            catch
            {
                // Stored when the library's getter throws, so the setting always has a value.
                Default["DefaultTxnBatchSize"] = -1M;
            }
            Default["DurableMessageOrder"] = connFact.getDurableMessageOrder();
            Default["FaultTolerant"] = connFact.getFaultTolerant();
            Default["FaultTolerantReconnectTimeout"] = (decimal)connFact.getFaultTolerantReconnectTimeout();
            // Stores the member name; a factory value outside the enum yields null.
            Default["FlowToDisk"] = Enum.GetName(typeof(FlowToDisk), connFact.getFlowToDisk());
            Default["InitialConnectTimeout"] = (decimal)connFact.getInitialConnectTimeout();
            Default["LoadBalancing"] = connFact.getLoadBalancing();
            Default["MonitorInterval"] = (decimal)connFact.getMonitorInterval();
            Default["PersistentDelivery"] = connFact.getPersistentDelivery();
            Default["PingInterval"] = (decimal)connFact.getPingInterval();
            Default["PrefetchCount"] = (decimal)connFact.getPrefetchCount();
            Default["PrefetchThreshold"] = (decimal)connFact.getPrefetchThreshold();
            Default["SelectorAtBroker"] = connFact.getSelectorAtBroker();
            Default["Sequential"] = connFact.getSequential();
            Default["Init"] = false;
            // Persists the defaults to the user's settings store.
            Default.Save();
        }
        
        /// <summary>
        /// Causes Connection, Producer, Session, and Consumer to be created.
        /// </summary>
        public void connect()
        {
            //The creation of the Connection triggers the events that
            //cause the Session, Producer, and Consumer to be created.
            MessageConsumer cons = Consumer;
            // Consumer comes first, creating the connection, consumer session and listen
            // destination and starting delivery; Producer then adds the producer session and
            // producer on the same connection.
            MessageProducer prod = Producer;
        }

        /// <summary>
        /// Takes as input the MessageRoot object and sends the MessageRoot.Message parameter.
        /// </summary>
        /// <param name="msgObj">
        /// The MessageRoot object.  Provides the key value that uniquely identifies the JMS message.
        /// </param>
        /// <param name="msgBuffer">
        /// The message to send.
        /// </param>
        public void sendMessage(MessageRoot msgObj, StringBuilder msgBuffer)
        {
            // Create and send message.
            Message message = ProducerSession.createTextMessage(msgBuffer.ToString());
            // MessageKey carries the key unchanged; the correlation ID uses the same key with
            // spaces turned to '0', e.g. "AB 12" becomes "AB012". A null key throws on Replace.
            message.setStringProperty("MessageKey", msgObj.Key);
            message.setJMSCorrelationID(msgObj.Key.Replace(' ', '0'));
            // Every message names the same fixed reply-to topic.
            message.setJMSReplyTo(ProducerSession.createTopic("dev.Exit"));
            // Reading Dest here rebuilds it if DestChanged is set, so a changed destination
            // applies from this send.
            Producer.send(Dest, message);

        }

        /// <summary>
        /// Takes as input a JMS message and extracts the known JMS headers,
        /// putting the results into a dictionary for display.
        /// </summary>
        /// <param name="msg">
        /// The JMS message to be evaluated.
        /// </param>
        /// <returns>
        /// The dictionary containing the JMS headers and their values.
        /// </returns>
        public static Dictionary<String, Object> GetJMSHeaderProps(Message msg)
        {
            Dictionary<String, Object> hdrProps = new Dictionary<string, object>();
            // Each enum member name selects a getter called "get" plus that name; headers whose
            // getter is missing or returns null are left out.
            String[] names = Enum.GetNames(typeof(JMSHeaderProps));
            Object rslt;
            foreach (String name in names)
            {
                rslt = mirador.garnovex.utilities.Utilities.GetPropertyValue(msg, name);
                if (rslt != null)
                {
                    hdrProps.Add(name, rslt);
                }
            }
            return hdrProps;
        }

        /// <summary>
        /// Takes as input a JMS message and extracts the user properties,
        /// putting the results into the provided dictionary for display.
        /// </summary>
        /// <param name="Message">
        /// The JMS message to be evaluated.
        /// </param>
        /// <param name="headers">
        /// The dictionary containing the JMS headers and their values, and parameter
        /// for dictionary containing user properties.
        /// </param>
        /// <returns>
        /// A dictionary containing the JMS headers and user properties.
        /// </returns>
        public static Dictionary<String, Object> GetUserProps(Message message, Dictionary<String, Object> headers)
        {
            String propName = "";
            IEnumerator IEnum = message.getPropertyNames();
            while (IEnum.MoveNext())
            {
                propName = IEnum.Current.ToString();
                // Adds into the caller's dictionary and returns it; a name already present, such
                // as one equal to a header name, throws ArgumentException.
                headers.Add(propName, message.getObjectProperty(propName));
            }
            return headers;
        }

        /// <summary>
        /// Cleans up all JMS objects to cause JMS subsystem to close out.
        /// </summary>
        public void cleanUp()
        {
            try
            {
                // Teardown runs consumer first, so delivery stops before the sessions close, and
                // the connection last, since the sessions and producer belong to it. One try block
                // covers every step, so an exception escaping a setter skips the steps after it.
                log.Debug("Clean Consumer ...");
                Consumer = null;
                log.Debug("Done");
                log.Debug("Clean ConsumerSession ...");
                ConsumerSession = null;
                log.Debug("Done");
                log.Debug("Clean Producer ...");
                Producer = null;
                log.Debug("Done");
                log.Debug("Clean ProducerSession ...");
                ProducerSession = null;
                log.Debug("Done");
                log.Debug("Clean Connection ...");
                Connection = null;
                log.Debug("Done");
                log.Debug("Clean Factory ...");
                Factory = null;
                log.Debug("Done");
            }
            catch (Exception e)
            {
                log.Debug("Caught exception in cleanup ...", e);
            }
        }
        
        #region MessageListener
        /// <summary>
        /// Implements callback for consumer messages.
        /// </summary>
        /// <param name="message">
        /// The consumer read message.
        /// </param>
        public void onMessage(Message message)
        {
            // The message is logged before Parent handlers run, so it is recorded even if a
            // handler throws.
            log.InfoFormat("message : {0}", message.ToString());
            Parent.RaiseJMSMessage(this, new JMSMessageEventArgs(message));
        }
        #endregion

        #region ExceptionListener Members
        /// <summary>
        /// Implements callback for exceptions from consumer.
        /// </summary>
        /// <param name="exception">
        /// Trapped JMSException
        /// </param>
        public void onException(JMSException exception)
        {
            // Handlers run before logging here; if a handler throws, this exception is not logged.
            Parent.RaiseJMSException(this, new JMSExceptionEventArgs(exception));
            log.Error("JMSException detected : " + exception .Message, exception);
        }
        #endregion

        #region ConnectionStateChangeListener Members
        /// <summary>
        /// Callback for connection factory changes.
        /// </summary>
        /// <param name="state">
        /// The state of the connection.
        /// </param>
        public void connectionStateChanged(int state)
        {
            // The library reports an int; a value outside JmsConnectionStates gives a null name
            // but is still passed on as the cast enum.
            String newState = Enum.GetName(typeof(JmsConnectionStates), (JmsConnectionStates) state);
            Parent.RaiseJMSConnectionState(this, new JMSConnectionStateEventArgs((JmsConnectionStates)state));
            log.InfoFormat("ConnectionStateChange detected : {0}", newState);
        }
        #endregion - ConnectionStateChangeListener Members

        /// <summary>
        /// Shared Log4Net Log object for use with log messages from within this
        /// class.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
     }
}
