using System.Collections;

namespace Welrano.Client.Jms.IO {
	/// <summary>
	/// <p>
	/// <b>Title:</b>Encapsulates a destination to which messages have
	/// been blocked/cannot be delivered.
	/// </p>
	/// <p>
	/// <b>Description:</b>This contains a destination name, a stack for
	/// nacked messages, a stack for unsent messages, and the resuming
	/// value.
	/// </p>
	/// </summary>
	internal sealed class JIOBlockedDestList 
	{
		/// <summary>
		/// Blocked dest
		/// </summary>
		private string m_dest;

		/// <summary>
		/// Nacked stack
		/// </summary>
		private Stack m_nacked;

		/// <summary>
		/// Unsent stack
		/// </summary>
		private Stack m_unsent;

		/// <summary>
		/// Resuming
		/// </summary>
		private bool m_resuming;

		/// <summary>
		/// Whether this dest is for a routing queue
		/// </summary>
		private bool m_forRoutingQueue;

		/// <summary>
		/// Create a new empty list for a destination
		///
		/// </summary>
		/// <param name="destination">the destination
		/// </param>
		internal JIOBlockedDestList(string destination) {
			m_dest = destination;
			m_nacked = new Stack();
			m_unsent = new Stack();
		}

		/// <summary>
		/// Determine if the destination list is empty
		///
		/// </summary>
		/// <returns> true if both stacks are empty; false otherwise
		/// </returns>
		internal bool isEmpty() {
			// Both counts are read under the same lock that the add, build and empty methods take,
			// so a caller never sees one stack in the middle of being drained.
			lock (this) {
				if (m_nacked.Count == 0 && m_unsent.Count == 0)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Get the blocked destination
		///
		/// </summary>
		/// <returns> the blocked destination
		/// </returns>
		internal string getBlockedDestination() {
			return m_dest;
		}

		/// <summary>
		/// Get the resuming flag
		///
		/// </summary>
		/// <returns> true if resuming; false otherwise
		/// </returns>
		internal bool getResuming() {
			// Unlike the stacks, the resuming flag is read and written without taking the lock.
			return m_resuming;
		}

		/// <summary>
		/// Set the resuming flag
		///
		/// </summary>
		/// <param name="val">new value of the resuming flag
		/// </param>
		internal void setResuming(bool val) {
			m_resuming = val;
		}

		/// <summary>
		/// Build an ordered stack. Items are popped from the unsent stack
		/// and then from the nacked stack.
		///
		/// </summary>
		/// <returns> an ordered stack
		/// </returns>
		internal Stack buildOrderedStack() {
			// Example: unsent u1,u2,u3 and nacked n1,n2 are added in that order. Popping the
			// result yields n1, n2, u1, u2, u3, with each group in the order it was added. Both
			// source stacks are left empty.
			lock (this) {
				Stack results = new Stack();
				while (m_unsent.Count != 0)
					results.Push(m_unsent.Pop());
				// Nacked items are pushed last, so they sit on top and come out before any unsent
				// item.
				while (m_nacked.Count != 0)
					results.Push(m_nacked.Pop());
				return results;
			}
		}

		/// <summary>
		/// Build a stack of the unsent messages
		///
		/// </summary>
		/// <returns> an ordered stack of unsent messages
		/// </returns>
		internal Stack buildOrderedUnsentStack() {
			lock (this) {
				Stack results = new Stack();
				// Draining reverses the stack, so popping the result yields unsent messages in the
				// order they were added. m_unsent is left empty.
				while (m_unsent.Count != 0)
					results.Push(m_unsent.Pop());
				return results;
			}
		}

		/// <summary>
		/// Build a stack of nacked messages
		///
		/// </summary>
		/// <returns> an ordered stack of nacked messages
		/// </returns>
		internal Stack buildOrderedNackStack() {
			lock (this) {
				Stack results = new Stack();
				// The same reversal as for unsent messages applies here, and m_nacked is left
				// empty.
				while (m_nacked.Count != 0)
					results.Push(m_nacked.Pop());
				return results;
			}
		}

		/// <summary>
		/// Add a nacked message
		///
		/// </summary>
		/// <param name="obj">the message
		/// </param>
		internal void addNacked(object obj) {
			lock (this) {
				m_nacked.Push(obj);
			}
		}

		/// <summary>
		/// Add an unsent message
		///
		/// </summary>
		/// <param name="obj">the message
		/// </param>
		internal void addUnsent(object obj) {
			lock (this) {
				m_unsent.Push(obj);
			}
		}

		/// <summary>
		/// Empty nacked and unsent stacks
		/// </summary>
		internal void emptyBlockedList() {
			// Only the two stacks are cleared. The resuming and routing-queue flags keep their
			// values.
			lock (this) {
				while (m_unsent.Count != 0)
					m_unsent.Pop();
				while (m_nacked.Count != 0)
					m_nacked.Pop();
			}
		}

		/// <summary>
		/// Determine if destination represents routing queue.
		///
		/// </summary>
		/// <returns> true if this object is for routing queue.
		/// </returns>
		internal bool isForRoutingQueue() {
			return m_forRoutingQueue;
		}

		/// <summary>
		/// Mark this destination as a routing queue.
		/// </summary>
		internal void setForRoutingQueue() {
			m_forRoutingQueue = true;
		}
	}
}
