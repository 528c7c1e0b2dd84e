using System;
using System.Collections;
using Welrano.Client.JDBC;
using Welrano.Client.Support;

using Welrano.Client.Broker;
using Welrano.Client.Mtf;
using Welrano.Client.IO;
using Welrano.Client.Mgram;
using Welrano.Client.IO.Broker;
using Welrano.Client.Messages;
using DurableSubAttributes = Welrano.Client.Messages.DestinationAttributes.DurableSubAttributes;
using Sonic.UMessaging.ConnFactory;
using LogCommand = Progress.SonicMQ.AppLog.LogCommand;
using Welrano.Client.Messages.Admin;
namespace Welrano.Client.Jms.Impl
{
    public class TopicConnection : Connection, Welrano.Jms.TopicConnection, Welrano.Jms.Ext.TopicConnection
    {
        public TopicConnection(string brokerURL, string connectID, string username, string password) :
            base(brokerURL, connectID, username, password, null, null)
        {
        }

        public TopicConnection(string brokerURL, string connectID, string username, string password, string clientID, System.Collections.Hashtable env) :
            base(brokerURL, connectID, username, password, clientID, env)
        {
        }

        public virtual Welrano.Jms.TopicSession createTopicSession(bool transacted, int acknowledgeMode)
        {
            checkClosed();
            return new TopicSession(this, transacted, acknowledgeMode);
        }
    }
}
