/*
 * Specialises Connection only by adding topic-session creation. The constructors forward to
 * Connection, with the four-argument form passing null for the client id and the environment.
 */
using System;
using System.Collections;

using Welrano.Client.IO;
using Welrano.Client.Mgram;
using Welrano.Client.IO.Broker;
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

        /// <summary>
        /// checkClosed runs before the session is built, so whatever it does on a closed connection
        /// happens before any session exists.
        /// </summary>
        public virtual Welrano.Jms.TopicSession createTopicSession(bool transacted, int acknowledgeMode)
        {
            checkClosed();
            return new TopicSession(this, transacted, acknowledgeMode);
        }
    }
}
