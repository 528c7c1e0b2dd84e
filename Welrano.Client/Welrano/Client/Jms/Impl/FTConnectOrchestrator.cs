using System;
using System.Threading;

using Connection = Welrano.Client.Jms.Impl.Connection;
using ENotConnected = Welrano.Client.SonicSystem.ENotConnected;
using ENetworkFailure = Welrano.Client.SonicSystem.ENetworkFailure;
using EBrokerRedirected = Welrano.Client.SonicSystem.EBrokerRedirected;
using EBrokerFailoverRedirected = Welrano.Client.SonicSystem.EBrokerFailoverRedirected;
using EInterrupted = Welrano.Client.SonicSystem.EInterrupted;
using EUserAlreadyConnected = Welrano.Client.SonicSystem.EUserAlreadyConnected;
using EConnectionNotResumable = Welrano.Client.SonicSystem.EConnectionNotResumable;
using EGeneralException = Welrano.Client.SonicSystem.EGeneralException;
using EIOException = Welrano.Client.IO.EIOException;
using EAssertFailure = Welrano.Client.Util.EAssertFailure;
using IOBrokerConnection = Welrano.Client.IO.Broker.IOBrokerConnection;
using IIOBrokerConnectionProperties = Welrano.Client.IO.IIOBrokerConnectionProperties;
using JIOConnection = Welrano.Client.Jms.IO.JIOConnection;


namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	///  This class takes care of connecting to FT enabled broker and 
	///  reconnecting while failing over. And it returns the next URL to connect to 
	///  for failover-enabled brokers using weighted round robin
	///  algorithm. It accepts array of items and weights the items for each update
	///  of specified item with given weight. While fetching the URL for connection,
	///  it compares total weight with the total number of attempts made to connect.
	///  If the number of attempts made is more than the total weight, then it 
	///  resets the number of attempts to start with the first URL and returns back URL
	///  from the URL list.
	/// </summary>
	public class FTConnectOrchestrator
	{
		/// <summary>
		/// Every URL entry gets weight 1 in the shown code. connect walks this table in sorted
		/// order.
		/// </summary>
		private WeightedItemTable m_weightedURLTable;

		private Connection m_connection = null;
		private System.Collections.Hashtable m_props = null;
		private System.String[] m_brokers = null;
		private int[] m_factors = null;
		private bool m_enableRandomize = false;

		/// <summary>
		/// Set by reloadURLListTable after each successful connect.
		/// </summary>
		public System.String m_connectedURL = null;
		public System.String[] m_reconnectURLs = null;
		public System.String[] m_standbyURLs = null;
		
		// Connection Orchestration Constants
		private static long INITIAL_RETRY_INTERVAL = 1000L; // 1sec
		/// <summary>
		/// Added to the retry interval after each full pass over the table.
		/// </summary>
		private static long RETRY_INTERVAL_INCREMENT = 1000L; // 1sec
		private static long MAX_RETRY_INTERVAL_RECONNECT = 5000L; // 5sec
		private static long MAX_RETRY_INTERVAL_NORMAL = 1000L; // 1sec

		#region constructor
		/// <summary>
		/// constructor creates weighted URL table
		/// </summary>
		/// <param name="connection">JMS connection</param>
		/// <param name="brokers">brokers list</param>
		/// <param name="connectionProperties">connection properties</param>
		/// <param name="factors">weights</param>
		/// <param name="enableRandomize">randomize flag</param>
		public FTConnectOrchestrator(Connection connection, System.String[] brokers, System.Collections.Hashtable connectionProperties, int[] factors, bool enableRandomize)
		{
			m_connection = connection;
			m_props = connectionProperties;
			m_brokers = brokers;
			m_factors = factors;
			m_enableRandomize = enableRandomize;
			// brokers must be non-null.
			int numberOfBrokers = m_brokers.Length;


			// We randomize the start point of the url table, only if we have more than one item 
			// and the enableRandomize flag is on. Otherwise, just start at the first of the url table.

			int startIndex = 0;        
			// A random start is used only with more than one broker and randomizing enabled;
			// otherwise it starts at index 0.
			if (numberOfBrokers > 1 && m_enableRandomize) 
			{
				// If the factor array is provided, use it as the weight for each broker to 
				// decide the start point. Otherwise, we can always distribute the URLs evenly
				// by do a computation based on the broker size, so we don't need to explicitly
				// set or generate any factors here.
				startIndex = m_connection.computeWeightedRandom(m_factors, numberOfBrokers);
			}

			// Load our initial weightedURL Table
			m_weightedURLTable = new WeightedItemTable();
			m_weightedURLTable.loadInitialItems(brokers, startIndex, 1L); // default weight == 1 
		}
		#endregion


		#region connect
		/// <summary>
		/// Connects (or reconnects when recovering) to one of the brokers in the URL table.
		/// </summary>
		/// <param name="recovery"></param>
		public void connect(bool recovery) 
		{

			// Sort the broker list so that highest priority-weighted items are first and randomly
			// sort those with equal priority weight.
			System.Collections.ArrayList workingTable = m_weightedURLTable.sort();
			// Each failed attempt uses up one unit of weight. With three URLs of weight 1, the
			// table restarts after three failures.
			long originalTotalWeight = m_weightedURLTable.totalWeight();

			// We need to make the "working" total weight a "current total weight 
			// since we might be skipping brokers along the way. For every
			// attempt, we'll need to decrement this count by one
			long currTotalWeight = originalTotalWeight;

			bool lbEnabled = m_connection.isLoadBalancingEnabled();
			System.Exception exception = null;
			bool isSecondAttemptAtHosts = false;

			// Retrieve initialConnectTimeout property from JMS Connection
			// Retrieve faultTolerantReconnectTimeout from JMS Connection
			long timeout = (recovery == true)? 
				m_connection.getFailoverReconnectTimeout() * 1000: 
				m_connection.getInitialConnectTimeout();

			// Setup our retry interval
			// This is 1sec (to start) for a reconnect (failover), otherwise 0
			long retryInterval = INITIAL_RETRY_INTERVAL; 
			if (recovery == false) 
			{
				retryInterval = 0;
			}

			// In a normal connection (!recovery) the retryInterval will start at 0
			// and it will grow by 1sec every pass over the list to a maximum of 1sec.
      
			// In a reconnect (failover or redirection of failover), the retryInterval will
			// start at 1sec and will grow by 1 sec to a maximum of 5sec until the timeout
			// is reached. Remember if the timeout is -1 we retry forever. 
			long maxRetryInterval = MAX_RETRY_INTERVAL_NORMAL; // Default = 1sec  
			if (recovery) 
			{
				maxRetryInterval = MAX_RETRY_INTERVAL_RECONNECT; // Default = 5sec
			}
      
			WeightedItem weightedURL = null;
			System.Collections.IEnumerator iter = workingTable.GetEnumerator();


			// Milliseconds since 1970 on the local clock. Only differences from it are used.
			long now = (DateTime.Now.Ticks-621355968000000000)/TimeSpan.TicksPerMillisecond;
			// Calculate least time that reconnect[ion] [attempts] must respect
			long breakAfterMillis = (timeout <= 0) ? long.MaxValue : now+timeout;
			// Indicates that reconnection [attempts] must try forever. 
			bool retryForever = (timeout == -1);

			// The URL of the broker we end up connected to.
			System.String connectedURL = null;

			// The standby reconnect URL's and broker reconnect URL's hold the reconnection URL's
			// reported by the broker we connected to.
			System.String [] standbyURLs = null; // Standby Reconnection URL's
			System.String [] reconnectURLs = null; // Broker[s] Reconnection URL's


			IOBrokerConnection.ClientConnectParms clientConnectParms;
			

			// On recovery, ask the broker to resume the previous session.
			if (recovery) 
			{
				try 
				{
					clientConnectParms = (IOBrokerConnection.ClientConnectParms)
						m_props[IIOBrokerConnectionProperties.CLIENT_PARMS];
					// Recovery
					// Inform the broker that we want to resume a previous session
					clientConnectParms.setClientResumeSeqNr(0);

					// The broker is asked to resume the socket of the current connection.
					clientConnectParms.setResumeSocketId(m_connection.m_ioChannel.m_brokerConnection.getSocketId());

					// The resume API requires an extra connection property
					m_props[IIOBrokerConnectionProperties.IS_RECOVERING] = true; 

					// we will use the appid associated with 
					// the recovery connection. 
					m_props.Remove(IIOBrokerConnectionProperties.APPID);
					// The application id of the connection being recovered replaces any configured
					// one.
					m_props[IIOBrokerConnectionProperties.APPID] = m_connection.m_ioChannel.m_brokerConnection.getAppId();	
				} 
				catch (System.Exception e)
				{
					// A failure preparing resume parameters is only printed; the connection
					// attempts still go ahead.
					System.Console.WriteLine(e.StackTrace);
				}
			}


			// Try all brokerURL's in the weighted URL list (at least once)

			while (true) 
			{
				if (recovery) 
				{
					/*
					* Failing over doesn't respect initialInboundLB property
					* You don't necessarily get the most advantageous locator list. 
					* Under HTF, getting a redirection to an entirely different broker 
					* will negate providing a highly available broker.
					*/
					m_props.Remove(IIOBrokerConnectionProperties.LB_ENABLED);
					// During recovery, load balancing is forced off on every attempt. The finally
					// block below restores it only after a failed attempt.
					m_props[IIOBrokerConnectionProperties.LB_ENABLED] = false;
				}
				// Running off the end of the table before currTotalWeight reaches zero ends
				// connect with EAssertFailure.
				if (!iter.MoveNext())
				{
					throw new EAssertFailure("No more hosts to try");
				}

				weightedURL = (WeightedItem)iter.Current;

				System.Object local_url = weightedURL.getItem();
				System.String url = (System.String)local_url;
				long weight = weightedURL.getWeight();

				// Zero-weight entries are skipped without sleeping and without using up weight.
				if (weight == 0) // Failover: Primary list | Normal Reconn.: Initial Between Failover
					continue;

				try
				{
                    if (!recovery)
                    {
                        m_props.Remove(IIOBrokerConnectionProperties.BROKER_URL);
                        m_props[IIOBrokerConnectionProperties.BROKER_URL] = (System.Object)url;

                        // A normal connect builds a fresh JIOConnection for each URL. Recovery
                        // reuses the existing one with connect(true).
                        m_connection.m_jioConnection = JIOConnection.create(m_props);
						m_connection.m_jioConnection.connect(false);
                    }
                    else
                    {
                        m_props.Remove(IIOBrokerConnectionProperties.BROKER_URL);
                        m_props[IIOBrokerConnectionProperties.BROKER_URL] = (System.Object)url;

                        m_connection.m_jioConnection.connect(true);
                    }

					connectedURL = m_connection.getBrokerURL();
					reconnectURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getBrokerReconnectURLs();
					standbyURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getStandbyBrokerReconnectURLs();

					// The table is rebuilt from the URLs this broker reports, so later failovers
					// use them.
					reloadURLListTable(connectedURL, reconnectURLs, standbyURLs);

					m_props.Remove(IIOBrokerConnectionProperties.IS_RECOVERING);

					return; // success				

				} 
				catch (EBrokerFailoverRedirected efr)
				{
					// Exactly one attempt is made at the redirect target. Exceptions thrown inside
					// a catch block are not handled by the sibling catches, so they leave connect
					// without retry.
					System.String newBrokerURL = efr.NewBrokerURL;
					m_connection.m_jioConnection = null;
					m_props.Remove(IIOBrokerConnectionProperties.BROKER_URL);
					m_props[IIOBrokerConnectionProperties.BROKER_URL] = (System.Object)newBrokerURL;

					m_connection.m_jioConnection = JIOConnection.create(m_props);
					m_connection.m_jioConnection.connect(recovery);

					connectedURL = m_connection.getBrokerURL();
					reconnectURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getBrokerReconnectURLs();
					standbyURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getStandbyBrokerReconnectURLs();

					//rebuild standby URL's here
					reloadURLListTable(connectedURL, reconnectURLs, standbyURLs); 
					
					break; // out of while loop, success
				} 
				catch (EBrokerRedirected er)
				{		
					System.String newBrokerURL = er.NewBrokerURL;
					m_connection.m_jioConnection = null;
					m_props.Remove(IIOBrokerConnectionProperties.BROKER_URL);
					m_props[IIOBrokerConnectionProperties.BROKER_URL] = (System.Object)newBrokerURL;

					m_connection.m_jioConnection = JIOConnection.create(m_props);
					m_connection.m_jioConnection.connect(recovery);
					
					connectedURL = m_connection.getBrokerURL();
					reconnectURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getBrokerReconnectURLs();
					standbyURLs = m_connection.m_jioConnection.getDefaultChannel().m_brokerConnection.getStandbyBrokerReconnectURLs();
					// rebuild standby URL's from here
					reloadURLListTable(connectedURL, reconnectURLs, standbyURLs); // Rebuild standby hosts/weights
					
					break; // Success
				} 
				catch (EUserAlreadyConnected uac) 
				{
					// These exceptions are rethrown at once, with no retry.
					throw uac;
				} 
				catch (EConnectionNotResumable cnr) 
				{
					// JIOConnection will handle recover/resink, but we can't resink with
					// a broker failover redirect.
					throw cnr;
				} 
				catch (ENetworkFailure d) 
				{
					// Network, general and IO failures are recorded and retried. The last one
					// recorded is what is thrown on giving up.
					exception = d;
				} 
				catch (EInterrupted i) 
				{
					throw i;
				} 
				catch (EGeneralException ee) 
				{
					exception = ee;
				} 
				catch (EIOException ioe) 
				{
					exception = ioe;
				}

				// Connection attempt has failed, time to retry
				try 
				{
					try 
					{
						// Decrement this count to make sure we retry the broker list
						currTotalWeight--;

						// Same millisecond clock as now above.
						long now2 = (DateTime.Now.Ticks-621355968000000000)/TimeSpan.TicksPerMillisecond;
						// The deadline only stops retries once the second pass has begun, so every
						// URL gets at least one full pass even after the timeout has passed.
						if (!retryForever && now2 > breakAfterMillis) 
						{
							if (isSecondAttemptAtHosts) 
							{
								// Done trying - all host:port broker pairs have been tried twice
								throw exception;
							}
						}

						// Sleep for a while so that we are not in a tight loop
						if (retryInterval > 0)
						{
							// With no retry interval, a normal connect does not sleep during the
							// first pass.
							Thread.Sleep((int)retryInterval);
						}

						// Repeat until all the failover brokers have been retried the first time
						if (currTotalWeight == 0) 
						{ 
							// we'll put back the original weight since we are retrying the entire table again
							currTotalWeight = originalTotalWeight;
							isSecondAttemptAtHosts = true;
							iter = workingTable.GetEnumerator();

							// The retry interval starts small and becomes gradually more conservative,
							// trying less often when the specified host:port is not what we expected

							// We, however, place some limits our retry interval
							if (retryInterval < maxRetryInterval)
							{
								// The interval grows by 1s per pass up to the cap: a normal
								// connect goes 0 then 1s, a reconnect goes 1s, 2s, ... up to 5s.
								retryInterval += RETRY_INTERVAL_INCREMENT;
							}

						}
					}
					catch (ThreadInterruptedException) 
					{
						// An interrupted sleep surfaces as EInterrupted, which the loop itself
						// never retries.
						throw new EInterrupted();
					}
				}
				finally
				{
					// Restoring Random Attachment Connection property
					m_props.Remove(IIOBrokerConnectionProperties.LB_ENABLED);
					// The caller's load-balancing setting is put back before the next attempt.
					m_props[IIOBrokerConnectionProperties.LB_ENABLED] = (System.Object)lbEnabled;
				}
			}
		}
		#endregion


		#region reload URL list table
		/// <summary>
		/// method setup standby URL's
		/// </summary>
    	public void reloadURLListTable(System.String[] reconnectURLs, System.String[] standbyURLs)
        {
			// Keeps the URL recorded by the last reload.
			reloadURLListTable(m_connectedURL, reconnectURLs, standbyURLs);
		}


		/// <summary>
		/// reloads URL (connected, reconnect and standby)
		/// </summary>
		/// <param name="connectedURL">connected URL</param>
		/// <param name="reconnectURLs">reconnect URL</param>
		/// <param name="standbyURLs">standby URL</param>
		public void reloadURLListTable(System.String connectedURL, System.String[] reconnectURLs, System.String[] standbyURLs)
		{
			// Update the URL's for later failover/reconnects
			m_connectedURL = connectedURL;
			m_reconnectURLs = reconnectURLs;
			m_standbyURLs = standbyURLs;

			// Rebuild the weightedTable; reconnect, standby and connected URL's
			// all get a weight of 1.

			m_weightedURLTable.clear();

			if (reconnectURLs != null) 
			{            
				if (reconnectURLs.Length > 0) 
				{
					for (int i=0; i<reconnectURLs.Length; i++) 
					{
						m_weightedURLTable.updateItem((System.Object)reconnectURLs[i], 1);
					}
				}
			}

			if (standbyURLs != null) 
			{            
				if (standbyURLs.Length > 0) 
				{
					for (int i=0; i<standbyURLs.Length; i++) 
					{
						m_weightedURLTable.updateItem((System.Object)standbyURLs[i], 1);
					}
				}
			}

			// The connected URL is always added, so the table is never empty even when the broker
			// reports no URLs.
			WeightedItem weightedItem = m_weightedURLTable.updateItem((System.Object)connectedURL, 1);
			weightedItem.setSecondaryWeight(-1); // randomized weight is set to -1 so that we can move the current URL to the end after the table is sorted.
		}
		#endregion
    

		#region getter methods
		/// <summary>
		/// method returns standby broker reconnection URL's
		/// </summary>
		/// <returns></returns>
		public System.String[] getStandbyBrokerReconnectURLs() 
		{
			return m_standbyURLs;
		}


		/// <summary>
		/// method returns broker reconnection URL's
		/// </summary>
		/// <returns></returns>
		public System.String[] getBrokerReconnectURLs() 
		{
			return m_reconnectURLs;
		}
		#endregion
	}
}
