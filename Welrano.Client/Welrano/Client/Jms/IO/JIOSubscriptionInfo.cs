using System;
/// <summary>
/// JIOSubscriptionInfo is a class that is used to package up all of the 
/// subscription specific details for a subject subscription so that jclient 
/// can restablish all of the subscriptions required when a connection or a 
/// broker failover occurs.
/// </summary>
namespace Welrano.Client.Jms.IO
{
  /// <summary>
  /// JIOSubscriptionInfo is a class that is used to package up all of the 
  /// subscription specific details for a subject subscription so that jclient 
  /// can restablish all of the subscriptions required when a connection or a 
  /// broker failover occurs.
  /// </summary>
  public sealed class JIOSubscriptionInfo
  {
    /// <summary>
    /// Persistent subscription with file persistence but guranteed message 
    /// processing
    /// </summary>
    private bool m_persistent = false;

    /// <summary>
    /// Persistent subscription with JDBC persistence and guranteed message 
    /// processing
    /// </summary>
    private bool m_guranteed = false;

    /// <summary>
    /// Expiratoin date after which the subscription will not be established.
    /// Expired subscriptions will be removed during reconnect processing.
    /// </summary>
    private long m_expiration = -1;

    /// <summary>
    /// Specifies the message routed hop count subscription filter.
    /// </summary>
    private long m_routeLimit = 0;

    /// <summary>
    /// Selectors specify message filters on message properties.
    /// </summary>
    private string m_selector = null;

    /// <summary>
    /// Specifies whether the selector processing occurs on the broker or on client.
    /// Some selectors can not be processed on the broker and so must be 
    /// sent to the client.
    /// </summary>
    private bool m_isSelectorAtBroker = false;

    /// <summary>
    /// Specifies the subscriber name as is the Durable Subscriber Name used for 
    /// the client's subscription handle.
    /// </summary>
    private string m_subName = null;

    /// <summary>
    /// Specifies that the client requests strict ordering of message delivery 
    /// on persistent subscriptions
    /// </summary>
    private bool m_enforceStrictMessageOrder = false;

    /// <summary>
    /// Specifies the limit for in flight messages from the broker.
    /// </summary>
    private int m_flowToDisk = 0;

    /// <summary>
    /// Subjet that the client's subscription is for.
    /// </summary>
    private string m_subject = null;

    /// <summary>
    /// Internal constructor for factory creation.
    /// </summary>
    internal JIOSubscriptionInfo()
    {
    }

    /// <summary>
    /// Specifies the subject that this subscription is for.
    /// </summary>
    public void setSubject(string subj)
    {
      // Stored exactly as given. The setters in this class do not validate their input.
      m_subject = subj;
    }
    /// <summary>
    /// Returns the subject that this subscription is for.
    /// </summary>
    public string getSubject()
    {
      return m_subject;
    }

    /// <summary>
    /// Specifies whether this subscription is persistent.
    /// </summary>
    public void setPersistent(bool persistent)
    {
      m_persistent = persistent;
    }
    /// <summary>
    /// Returns whether this subscription is persistent.
    /// </summary>
    public bool getPersistent()
    {
      return m_persistent;
    }

    /// <summary>
    /// Specifies whether this subscription is a guranteed subscription.
    /// </summary>
    public void setGuranteed(bool guranteed)
    {
      m_guranteed = guranteed;
    }
    /// <summary>
    /// Returns whether this subscription is a guranteed subscription.
    /// </summary>
    public bool getGuranteed()
    {
      return m_guranteed;
    }

    /// <summary>
    /// Specifies the subscription's expiration.
    /// </summary>
    public void setExpiration(long expiration)
    {
      // Until this is called, the expiration keeps the default of -1.
      m_expiration = expiration;
    }
    /// <summary>
    /// Returns the subscription's expiration.
    /// </summary>
    public long getExpiration()
    {
      return m_expiration;
    }

    /// <summary>
    /// Specifies the subscription's route limit.
    /// </summary>
    public void setRouteLimit(long routeLimit)
    {
      m_routeLimit = routeLimit;
    }
    /// <summary>
    /// Returns the subscription's route limit.
    /// </summary>
    public long getRouteLimit()
    {
      return m_routeLimit;
    }

    /// <summary>
    /// Specifies the subscription's selector string.
    /// </summary>
    public void setSelector(string selector)
    {
      m_selector = selector;
    }
    /// <summary>
    /// Returns the subscription's selector string.
    /// </summary>
    public string getSelector()
    {
      return m_selector;
    }

    /// <summary>
    /// Specifies whether the selector processing occurs at the broker.
    /// </summary>
    public void setSelectorAtBroker(bool isSelectorAtBroker)
    {
      m_isSelectorAtBroker = isSelectorAtBroker;
    }
    /// <summary>
    /// Returns whether the selector processing occurs at the broker.
    /// </summary>
    public bool getSelectorAtBroker()
    {
      return m_isSelectorAtBroker;
    }

    /// <summary>
    /// Specifies the subcriber name as is the Durable Subscriber Name used for 
    /// the client's subscription handle.
    /// </summary>
    public void setSubscriberName(string subscriberName)
    {
      m_subName = subscriberName;
    }
    /// <summary>
    /// Returns the subcriber name as is the Durable Subscriber Name used for 
    /// the client's subscription handle.
    /// </summary>
    public string getSubscriberName()
    {
      return m_subName;
    }

    /// <summary>
    /// Specifies that the client requests strict ordering of message delivery 
    /// on persistent subscriptions.
    /// </summary>
    public void setEnforceStrictMessageOrder(bool enforceStrictMessageOrder)
    {
      m_enforceStrictMessageOrder = enforceStrictMessageOrder;
    }
    /// <summary>
    /// Returns whether the client requests strict ordering of message delivery 
    /// on persistent subscriptions.
    /// </summary>
    public bool getEnforceStrictMessageOrder()
    {
      return m_enforceStrictMessageOrder;
    }

    /// <summary>
    /// Specifies the limit for in flight messages from the broker.
    /// </summary>
    public void setFlowToDisk(int flowToDisk)
    {
      // Until this is called, the value stays 0.
      m_flowToDisk = flowToDisk;
    }
    /// <summary>
    /// Returns the limit for in flight messages from the broker.
    /// </summary>
    public int getFlowToDisk()
    {
      return m_flowToDisk;
    }

    /// <summary>
    /// Utility method to dump out a subscription.
    /// </summary>
    public void dump()
    {
      // Writes to standard output rather than a log. A null string field prints as nothing after
      // the "=".
      Console.WriteLine("Subscription Info === ");
      Console.WriteLine("                 m_subject = " + m_subject);
      Console.WriteLine("                 m_subName = " + m_subName);
      Console.WriteLine("                 m_selector = " + m_selector);
      Console.WriteLine("                 m_expiration = " + m_expiration);
      Console.WriteLine("                 m_isSelectorAtBroker = " + m_isSelectorAtBroker);
      Console.WriteLine("                 m_flowToDisk = " + m_flowToDisk);
      Console.WriteLine("                 m_guranteed = " + m_guranteed);
      Console.WriteLine("                 m_persistent = " + m_persistent);
      Console.WriteLine("                 m_enforceStrictMessageOrder = " + m_enforceStrictMessageOrder);
      Console.WriteLine("                 m_routeLimit = " + m_routeLimit);
    }
  }
}
