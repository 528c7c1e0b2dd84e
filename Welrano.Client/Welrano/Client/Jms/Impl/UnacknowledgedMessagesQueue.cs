using System;
using System.Collections;   //ArrayList

using Welrano.Client.Util;    //Queue
using Welrano.Jms;            //JMSException



namespace Welrano.Client.Jms.Impl
{
  /// <summary>
  /// Holds delivered but unacknowledged messages in arrival order. Two entries match only if they
  /// are Equal and share the same consumer reference, so one message delivered to two consumers
  /// counts as two entries.
  /// </summary>
  public class UnacknowledgedMessagesQueue : Welrano.Client.Util.Queue
  {
    public virtual void addMessage(Message msg)
    {
      try
      {
        // Any message held here is marked redelivered, so a later redelivery from this queue
        // reports it as such.
        msg.setJMSRedelivered(true);
      }
      catch (JMSException e)
      {
        // shouldn't happen.
        throw new System.ApplicationException();
      }
      // Every method that changes the queue locks on this instance, so they do not interleave.
      lock (this)
      {
        enqueue(msg);
      }
    }

    /// <summary>
    /// Called when client explicitly acks a message and/or closes a consumer.
    /// The message popped is garanteed to be valid. If msg passed in is the
    /// same msg popped, true is returned; otherwise, false. In false case,
    /// queue order is perserved.
    /// </summary>
    /// <param name="msg">
    /// The message to pop if valid.
    /// </param>
    /// <returns>
    /// True if msg is popped; otherwise, false.
    /// </returns>
    public virtual bool removeMessage(Message msg)
    {
      Message msgPopped = null;
      
			lock (this)
      {
        // The check must come first: the loop below dequeues until it finds a match, so it needs
        // the match to be present.
        if (!contains(msg))
        {
          return false;
        }

        Message msgClient;
        // Entries ahead of the match are dequeued and dropped, not put back. Acknowledging one
        // message also clears every earlier one.
        do
        {
          msgClient = (Message) msg;
          msgPopped = (Message) dequeue();
        }
        while (!msgClient.Equals(msgPopped) ||
               msgPopped.getConsumer() != msg.getConsumer());
        
        return true;
      }
    }

    /// <summary>
    /// Structured after the function above.
    ///
    /// When a rollblack happens, we need to pop the messages till the 
    /// mesaage that is to be rolled back and add the popped messages to
    /// a recovery queue.
    /// </summary>
    /// <param name="msg">
    /// The first message of the rollback set.
    /// </param>
    /// <param name="msgs">
    /// An arraylist that will be filled with messages.
    /// </param>
    public virtual bool removeMessage(Message msg, ArrayList msgs)
    {
      Message msgPopped = null;
      
			lock (this)
      {
        // Same reason as above: the loop needs the match to be present before it starts dequeuing.
        if (!contains(msg))
        {
          return false;
        }

        msgPopped = (Message) dequeue();
        while (!msg.Equals(msgPopped) ||
               msgPopped.getConsumer() != msg.getConsumer())
        {
          // Earlier entries are collected in queue order, oldest first, ahead of the matched
          // message.
          msgs.Add(msgPopped);
          msgPopped = (Message) dequeue();
        }
        
        // also add in the last message
        msgs.Add(msg);
        return true;
      }
    }

    /// <summary>
    /// Called when remove single messages from the queue. This routine removes
    /// all messages in the queue, and reenters the rest of messages to the 
    /// queue.
    /// </summary>
    /// <param name="msg">
    /// Message to be removed from this list.
    /// </param>
    /// <returns>
    /// true if remove success.
    /// </returns>
    public virtual bool removeSingleMessage(Message msg)
    {
      lock (this)
      {
        bool bSuccess = false;
        // The queue is drained and rebuilt so that only the first match is removed. Later
        // duplicates and all other entries go back in their original order.
        Message [] arrMsg = removeAllMessages();

        foreach (Message msgDequeue in arrMsg)
        {
          if (bSuccess ||
              !msgDequeue.Equals(msg) ||
              msgDequeue.getConsumer() != msg.getConsumer())
          {
            enqueue(msgDequeue);
          }
          else
          {
            bSuccess = true;
          }
        }

        return bSuccess;
      }
    }

    public virtual Message[] removeAllMessages()
    {
      lock (this)
      {
        // The size is read once because each dequeue lowers it. An empty queue gives a zero-length
        // array.
        int currSize = size();
        Message[] removedMessages = new Message[currSize];

        for (int i = 0; i < currSize; i++)
        {
          removedMessages[i] = (Message) dequeue();
        }

        return removedMessages;
      }
    }

    /// <summary>
    /// This drops every message, and nothing is handed to the caller.
    /// </summary>
    public virtual void clearAllMessages()
		{
			lock(this)
			{
				int currSize = size();
				for(int i = 0; i < currSize; i++)
				{
					Message msgRemoved = (Message) dequeue();
					// when we use msgRemoved for anything, the ClearAllMessage will be different than
					// the java-side, i.e., the messages will be placed in different sequence.
				}
			}
		}


    /// <summary>
    /// This method will remove all messages in this queue and add them to
    /// the list "messages" passed in.
    /// </summary>
    /// <param name="messages">
    /// The list of messages will be added.
    /// </param>
    /// <returns>
    /// True if messages are added; otherwise, false.
    /// </returns>
    internal virtual bool removeAllMessages(ArrayList messages)
    {
      lock (this)
      {
        Message[] removedMessages = removeAllMessages();

        // On an empty queue, messages is left untouched.
        if (removedMessages.Length == 0)
        {
          return false;
        }

        int iSize = removedMessages.Length;
        // Entries are appended newest first. A queue holding A, B, C adds C, B, A.
        for (int i = iSize - 1; i >= 0; i--)
        {
          messages.Add(removedMessages[i]);
        }
        return true;
      }
    }

    // need to compare consumers now.
    public virtual bool contains(Message msg)
    {
      // Walks the circular buffer from m_head to m_tail, wrapping to 0 at the array end. With a
      // length of 4, m_head 3 and m_tail 1, it checks slots 3 and 0. m_head equal to m_tail means
      // nothing is left to check. This method takes no lock itself. The remove methods call it
      // while already holding the lock on this, and that lock can be re-entered by the same
      // thread.
      int searchedLoc = m_head;

      while (searchedLoc < m_array.Length && searchedLoc != m_tail)
      {
        if (msg.Equals(m_array[searchedLoc]) &&
            msg.getConsumer() == ((Message) m_array[searchedLoc]).getConsumer())
        {
          return true;
        }

        if (++searchedLoc == m_array.Length)
        {
          searchedLoc = 0;
        }
      }
      return false;
    }

    public virtual bool contains(MessageConsumer consumer)
    {
      // The same walk as contains(Message), but it matches on the consumer reference alone.
      int searchedLoc = m_head;

      while (searchedLoc < m_array.Length && searchedLoc != m_tail)
      {
        if (consumer == ((Message) m_array[searchedLoc]).getConsumer())
        {
          return true;
        }

        if (++searchedLoc == m_array.Length)
        {
          searchedLoc = 0;
        }
      }
      return false;
    }
  }
}
