using System;
using System.Threading;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Sys;
namespace Welrano.Client.Evs.Cs
{
	/// <summary>
	/// Network port over an IEvsNetworkLink. Connect, accept and read allow one outstanding post
	/// each. Writes queue on a pending list and go out together through a buffer array. Every
	/// completion or readiness notice arrives as an EvsDispatcherEvent and is matched back to its
	/// operation by reference in handleEvent.
	/// </summary>
	public sealed class EvsNetworkPort : EvsPort, IEvsNetworkPort
	{
		public static String PROPNAME_LINK_CLASS = "linkClass";
		public static String PROPNAME_LINK_PROPS = "linkProps";

		/*
		 * abstract base class for post() blocks of different types of
		 * network port I/O operations
		 */

		private abstract class Post: EvsListElement {
			/*
			 * attributes
			 */

			internal bool active;

			internal EvsDispatcher dispatcher;
			internal byte priority;
			internal IEvsPortEventHandler handler;
			internal EvsDispatcherEvent evnt; /* event block */
			internal Object data; /* any application data */

			/*
			 * abstract methods
			 */

			internal abstract void prepareCompletionEvent ();

			/*
			 * private methods
			 */

			internal void activate (
				EvsDispatcher	dispatcher,
				byte		priority,
				IEvsPortEventHandler	handler,
				Object			data
			)
			{
				// Clearing evnt here keeps a completion from an earlier use of this block from
				// matching the reference checks in the event handlers.
				active     = true;

				this.dispatcher = dispatcher;
				this.priority   = priority;
				this.handler    = handler;
				this.data       = data;

				evnt = null;   /* no events prepared on startup */
			}

			/// <summary>
			/// Marking the block inactive is what allows the next post of the same kind. The
			/// connect, accept and read handlers call this just before delivering the completion to
			/// the user.
			/// </summary>
			internal virtual void deactivate ()
			{
				active     = false;

				dispatcher = null;
				handler    = null;
				data       = null;

				evnt = null;   /* no events prepared on startup */

				priority   = 0;
			}
		}

		/*
		 * abstract class for post() blocks of port connect/accept operations
		 */

		private class ConnectAcceptPost: Post {
			/*
			 * attributes
			 */

			EvsNetworkPort networkPort;
			bool isConnect; /* true if connect, false if accept */

			/*
			 * constructor
			 */

			internal ConnectAcceptPost(EvsNetworkPort networkPort, bool isConnect)
			{
				this.networkPort = networkPort;
				this.isConnect   = isConnect;
			}

			/*
			 * methods
			 */

			internal override void prepareCompletionEvent ()
			{
				evnt = EvsNetworkPortPortEvent.create(
					isConnect ? 2 : 3,
					networkPort, dispatcher, priority, handler, data);
			}

			/// <summary>
			/// Builds the completion, then overwrites its port and status; a null e means success.
			/// For accept the port is the newly accepted port, or null on failure. For connect it
			/// is this port.
			/// </summary>
			internal void prepareCompletionEvent (
				IEvsNetworkPort	port,
				EEvsIOException	e
			)
			{
				prepareCompletionEvent();

				((EvsNetworkPortPortEvent)evnt).setNetworkPort(port);
				((EvsNetworkPortPortEvent)evnt).setStatus(e);
			}

			/// <summary>
			/// Only the status changes to cancelled; the event object itself stays as scheduled. A
			/// cancelled accept delivers no accepted port, while a connect keeps its port
			/// reference.
			/// </summary>
			internal virtual void cancelCompletionEvent ()
			{
				((EvsNetworkPortPortEvent)evnt).setStatus(
					new EEvsIOCancelledException());

				if (!isConnect)
				((EvsNetworkPortPortEvent)evnt).setNetworkPort(null);
			}
		}

		private sealed class ConnectPost: ConnectAcceptPost {
			internal ConnectPost (EvsNetworkPort networkPort): base(networkPort, true)
			{}
		}

		private sealed class AcceptPost: ConnectAcceptPost {
			internal AcceptPost (EvsNetworkPort networkPort): base(networkPort, false)
			{}
		}

		/*
		 * class for post() blocks of port I/O read operations
		 */

		private sealed class ReadPost: Post {
			/*
			 * attributes
			 */

			EvsNetworkPort networkPort;

			internal EvsIOBuf iobuf; /* I/O buffer to read into */

			/*
			 * constructor
			 */

			internal ReadPost (EvsNetworkPort networkPort)
			{
				this.networkPort = networkPort;
			}

			/*
			 * methods
			 */

			internal void activate (
				EvsIOBuf		iobuf,
				EvsDispatcher		dispatcher,
				byte			priority,
				IEvsPortEventHandler		handler,
				Object			data
			)
			{
				/* activate as usual */

				activate(dispatcher, priority, handler, data);

				/* then set user I/O buffer too */

				this.iobuf = iobuf;
			}

			internal override void deactivate ()
			{
				base.deactivate();

				iobuf = null;
			}

			internal override void prepareCompletionEvent ()
			{
				evnt = EvsNetworkPortDataEvent.create(
					4,
					networkPort, dispatcher, priority, iobuf, handler, data);
			}

			/// <summary>
			/// bytesRead is passed through as the link reported it, including 0 when a retry after
			/// readiness failed.
			/// </summary>
			internal void prepareCompletionEvent (
				int		bytesRead,
				EEvsIOException	e
			)
			{
				prepareCompletionEvent();

				/* set number of bytes read on I/O buffer? */

				((EvsNetworkPortDataEvent)evnt).setBytesTransferred(bytesRead);
				((EvsNetworkPortDataEvent)evnt).setStatus(e);
			}

			internal void cancelCompletionEvent ()
			{
				((EvsNetworkPortDataEvent)evnt).setStatus(
					new EEvsIOCancelledException());
			}
		}

		/*
		 * class for post() blocks of port I/O write operations
		 */

		private sealed class WritePost: Post {
			/*
			 * attributes
			 */

			EvsNetworkPort networkPort;

			internal EvsIOBufList iobufList; /* I/O buffer list to write from */
			internal int bytesTotal;   /* total bytes to write */
			internal int bytesWritten; /* bytes written at any time */

			/*
			 * constructor
			 */

			internal WritePost (
				EvsNetworkPort networkPort,
				EvsIOBufList		iobufList,
				EvsDispatcher		dispatcher,
				byte			priority,
				IEvsPortEventHandler		handler,
				Object			data
			)
			{
				/* activate as usual */

				activate(dispatcher, priority, handler, data);

				/* then set what is unique to write */

				this.networkPort = networkPort;
				this.iobufList  = iobufList;
				// -1 marks a post whose size has not been measured yet.
				// BufferArray.setFromPendingList measures it the first time it builds an array
				// that includes this post.
				bytesTotal      = -1;   /* not a whole lot to write yet */
			}

			/*
			 * methods
			 */

			internal bool isInitialized ()
			{
				return (bytesTotal != -1);
			}

			/// <summary>
			/// Valid only after measurement; calling it earlier throws.
			/// </summary>
			internal int bytesRemaining ()
			{
				if (bytesTotal == -1)
				throw new SystemException("Bytes remaining called for an uninitialized write post!");

				return (bytesTotal - bytesWritten);
			}

			internal void incrementBytesTotal (int count)
			{
				// The first increment turns the -1 marker into 0, so incrementBytesTotal(0) alone
				// marks an empty post as measured with a total of 0.
				if (bytesTotal == -1)
				bytesTotal = 0;

				bytesTotal += count;
			}

			internal void resetBytesWritten ()
			{
				bytesWritten = 0;
			}

			internal void incrementBytesWritten (int count)
			{
				bytesWritten += count;
			}

			internal override void prepareCompletionEvent ()
			{
				evnt = EvsNetworkPortDataEvent.create(
					5,
					networkPort, dispatcher, priority, iobufList,
					handler, data);
			}

			/// <summary>
			/// Reports the bytes accumulated so far, so even a failed write tells how much of this
			/// post went out.
			/// </summary>
			internal void prepareCompletionEvent (
				EEvsIOException	e
			)
			{
				prepareCompletionEvent();

				/* set number of bytes written on I/O buffer list? */

				((EvsNetworkPortDataEvent)evnt).setBytesTransferred(bytesWritten);
				((EvsNetworkPortDataEvent)evnt).setStatus(e);
			}

			internal void cancelCompletionEvent ()
			{
				((EvsNetworkPortDataEvent)evnt).setStatus(
					new EEvsIOCancelledException());
			}
		}

		/*
		 * class for event handling operations
		 */

		private class Context: EvsObject {
			/*
			 * attributes
			 */

			private EvsNetworkPort networkPort;

			/// <summary>
			/// Each context has at most one outstanding ready event, so one event object is
			/// allocated up front and reused for every readiness wait.
			/// </summary>
			private EvsDispatcherEvent storedEvent; /* stored event block */

			internal EvsDispatcherEvent evnt; /* ready event */
			/// <summary>
			/// Unlike the reused ready event, a fresh fuse event is allocated on each prepareFuse.
			/// </summary>
			internal EvsDispatcherEvent fuse; /* fuse event */
			internal IAsyncResult asyncResult; /* completion handle */

			/*
			 * constructor
			 */

			internal Context (EvsNetworkPort networkPort)
			{
				trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWPORT_TRACE_LEVEL);
				trace.updatePrefix("Network Port");

				/* save network port that this context caters to */

				this.networkPort = networkPort;

				/* pre-allocate ready event for efficiency */

				storedEvent = EvsDispatcherEvent.create(
					0, 
					null, networkPort, EvsDispatcherEvent.NORMAL_EVENT_PRIORITY);
			}

			/*
			 * methods
			 */

			internal void prepareReadyEvent (int clazz, EvsDispatcher dispatcher, byte priority)
			{
				/* 
				 * use pre-allocated ready event for efficiency.
				 * some thread could have jumped in and cannibalized
				 * the pre-allocated event from having been the same 
				 * dispatcher.  nevermind.  its a small price to
				 * pay compared to effort of locking that protects
				 * against such a scenario.
				 */

				this.evnt = storedEvent;
				// getSource() and getAttachement() are read before init overwrites them. The
				// attachment therefore survives only when the same dispatcher re-arms the event; a
				// different dispatcher starts with a null attachment.
				evnt.init(clazz, dispatcher, networkPort, priority,
					(evnt.getSource() == dispatcher) ? evnt.getAttachement() : null);
			}

			/// <summary>
			/// Dropping the reference makes a late arrival of this event fail the reference match
			/// in the handlers until it is prepared again.
			/// </summary>
			internal void clearReadyEvent ()
			{
				evnt = null;
			}

			internal void prepareFuse (EvsDispatcher dispatcher, byte priority)
			{
				fuse = EvsDispatcherEvent.create(0, 
					dispatcher, networkPort, priority);
			}

			internal void clearFuse ()
			{
				fuse = null;
			}

			internal void clearAsyncResult ()
			{
				asyncResult = null;
			}
		}

		/*
		 * abstract class for event handling port connect/accept operations
		 */

		private class ConnectAcceptContext: Context {
			/*
			 * attributes
			 */

			internal bool isConnect; /* true throughout lifetime */

			/*
			 * references (to centralized data)
			 */

			internal ConnectAcceptPost post;

			/*
			 * constructor
			 */

			internal ConnectAcceptContext (EvsNetworkPort networkPort, bool isConnect) : base(networkPort)
			{
				this.isConnect = isConnect;
				this.post      = isConnect ? 
					(ConnectAcceptPost) new ConnectPost(networkPort) :
					(ConnectAcceptPost) new AcceptPost(networkPort);
			}

			/*
			 * methods
			 */

			internal void prepareReadyEvent ()
			{
				// The ready class is 3 (connect ready) or 2 (accept ready), matching the checks in
				// the connect and accept handlers. Readiness always runs at priority 31, whatever
				// priority the user gave.
				prepareReadyEvent(
					isConnect ? 3 : 2,
					post.dispatcher,
					EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY);
			}
		}

		private sealed class ConnectContext: ConnectAcceptContext {
			internal ConnectContext (EvsNetworkPort networkPort): base(networkPort, true)
			{}
		}

		private sealed class AcceptContext: ConnectAcceptContext {
			internal AcceptContext (EvsNetworkPort networkPort): base(networkPort, false)
			{}
		}

		/*
		 * class for event handling port I/O read operations  
		 */

		private sealed class ReadContext: Context {
			/*
			 * references (to centralized data)
			 */

			internal ReadPost post;

			/*
			 * constructor
			 */

			internal ReadContext (EvsNetworkPort networkPort): base(networkPort)
			{
				this.post = new ReadPost(networkPort);
			}

			/*
			 * methods
			 */

			internal void prepareReadyEvent ()
			{
				// 4 is the read-ready class that readPostEventHandler checks for. Like the other
				// ready events, it runs at priority 31.
				prepareReadyEvent(4,
				post.dispatcher, EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY);
			}
		}

		/*
		 * class for event handling port I/O write operations  
		 */

		private sealed class WriteContext: Context {
			/*
			 * attributes
			 */

			internal PendingList	pendingList;
			internal CompleteList	completeList;
			internal BufferArray	bufferArray;

			/*
			 * constructor
			 */

			internal WriteContext (EvsNetworkPort networkPort) :base (networkPort)
			{
				pendingList  = new PendingList();
				completeList = new CompleteList();
				bufferArray  = new BufferArray();
			}

			/*
			 * methods
			 */

			internal bool isBusy ()
			{
				// The context is busy while any post is queued, any completion is not yet cleaned
				// up, or a ready event is outstanding. close refuses while this is true. An
				// outstanding fuse is not counted.
				return (!pendingList.isEmpty() ||
					!completeList.isEmpty() ||
					(evnt != null));
			}

			internal void prepareReadyEvent (WritePost post, bool isCritical)
			{
				// 5 is the write-ready class. The criticality flag must be set each time because
				// init leaves it unchanged on the reused event.
				prepareReadyEvent(5,
					post.dispatcher, EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY);

				evnt.setCritical(isCritical);
			}

			internal void prepareFuse (WritePost post)
			{
				prepareFuse(post.dispatcher, EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY);
			}

			/*
			 * nested class for the pending queue
			 */

			internal class PendingList: EvsObject {
				/*
				 * attributes
				 */

				internal EvsListHead	list;	/* write pending list */
				/// <summary>
				/// Sum of buffer counts over all queued posts. It sizes BufferArray, so add and
				/// remove must stay paired, and a post's buffer list must not change length while
				/// queued.
				/// </summary>
				internal int		bufferCount;	/* count of total bufs in queue */

				/*
				 * constructor
				 */

				internal PendingList()
				{
					trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWPORT_TRACE_LEVEL);
					trace.updatePrefix("Network Port");

					list = EvsListHead.create();
				}

				/*
				 * methods
				 */

				internal void add (WritePost post)
				{
					list.append(post);
					bufferCount += post.iobufList.getBufferList().getListSize();
				}

				internal void remove (WritePost post)
				{
					// The count is reduced by the post's current buffer list size before the post
					// is unlinked.
					bufferCount -= post.iobufList.getBufferList().getListSize();
					post.remove();
				}

				internal WritePost lookup (EvsIOBufList iobufList)
				{
					// Walks from the list head. Matching is by reference to the buffer list, and
					// the first hit wins.
					SysListElement iter = list;

					while ((iter = iter.getNext()) != null) {
						if (iobufList == ((WritePost)iter).iobufList)
						return ((WritePost)iter);
					}

					return null;
				}

				internal bool isEmpty ()
				{
					return (list.getListSize() == 0);
				}
			}

			/*
			 * nested class for the complete queue
			 */

			internal class CompleteList: EvsObject {
				internal EvsListHead[]	list;		/* complete list per priority */

				/*
				 * constructor
				 */

				internal CompleteList()
				{
					trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWPORT_TRACE_LEVEL);
					trace.updatePrefix("Network Port");

					// One list per priority 0..31, giving 32 lists indexed directly by the post's
					// priority.
					list = new EvsListHead[EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY + 1];

					for (int p = 0; p < list.Length; p++)
					list[p] = EvsListHead.create();
				}

				/*
				 * methods
				 */

				internal void add (WritePost post)
				{
					list[post.priority].append(post);
				}

				internal void remove (WritePost post)
				{
					post.remove();
				}

				internal bool remove (EvsDispatcherEvent evnt)
				{
					// Only the list for the event's priority is searched, so a completion event
					// must carry the priority its post was filed under. The result is true only
					// when a match was found: the loop ends with iter null when nothing matched.
					SysListElement iter = list[evnt.getPriority()];

					while ((iter = iter.getNext()) != null) {
						if (evnt == ((WritePost)iter).evnt) {
							iter.remove();
							break;
						}
					}

					return (iter != null);
				}

				internal WritePost lookup (EvsIOBufList iobufList)
				{
					SysListElement iter;

					for (int p = 0; p < list.Length; p++) {
						iter = list[p];

						while ((iter = iter.getNext()) != null) {
						if (iobufList == ((WritePost)iter).iobufList)
						return ((WritePost)iter);
						}
					}

					return null;
				}

				internal bool isEmpty ()
				{
					int	p;

					for (p = 0; p < list.Length; p++)
					if (list[p].getListSize() > 0)
					break;

					// p reaches list.Length only when no list had an entry.
					return (p == list.Length);
				}
			}

			/*
			 * nested class for buffer array
			 */

			internal class BufferArray: WriteBufferArray {
				/// <summary>
				/// Bytes from all buffers placed in the array that no link write has yet reported
				/// as written.
				/// </summary>
				internal int bytesPending; /* bytes in array still to be written */

				/*
				 * methods
				 */
  
				internal bool isSet ()
				{
					return (array != null);
				}

				internal void setFromPendingList (PendingList pendingList)
				{
					int	bufIndex = 0;

					// The array is built once per batch, and reset must clear it before the next
					// build.
					if (array != null)
						throw new SystemException("Array initialize when non-null");

					/* allocate array for all buffers to write */
					array     = new EvsByteBuffer[pendingList.bufferCount];
					offset       = 0;
					bytesPending = 0;

					SysListElement	iter = pendingList.list;
					while ((iter = iter.getNext()) != null) {
						WritePost	post = (WritePost)iter;

						// Posts measured in an earlier batch keep their total; only newly seen
						// posts have their totals summed here.
						bool	firstTime = (post.bytesTotal == -1);

						/* collect info */
						if (firstTime)
							post.incrementBytesTotal(0);

						SysListElement	iter2 = post.iobufList.getBufferList();
						while ((iter2 = iter2.getNext()) != null) {
							EvsIOBuf	iobuf = (EvsIOBuf)iter2;

							// Example: two posts, the first with one buffer of 100 bytes left and
							// the second with buffers of 50 and 30. The array gets length 3,
							// bytesPending becomes 180, and the totals are 100 and 80.
							int	count = iobuf.getLimit() - iobuf.getPos();

							array[bufIndex++] = iobuf.getBuffer();

							bytesPending += count;

							if (firstTime)
							post.incrementBytesTotal(count);
						}
					}
				}

				internal void decrementBytesPending (int decrement)
				{
					bytesPending -= decrement;
				}

				internal void reset ()
				{
					array         = null;
					offset         = 0;
					bytesPending   = 0;
				}
			}
		}
		public static IEvsNetworkPort create (
			int	type,
			System.Collections.Hashtable properties,
			bool	threaded
		)
		{
			String	linkClass;
			System.Collections.Hashtable	linkProperties;

			// Both link settings are optional. Without a property table the factory receives a
			// null class and null properties.
			if (properties != null) {
				linkClass      = (String) properties[PROPNAME_LINK_CLASS];
				linkProperties = (System.Collections.Hashtable) properties[PROPNAME_LINK_PROPS];
			}
			else {
				linkClass      = null;
				linkProperties = null;
			}

			// Only PORT_TYPE_ACTIVE maps to an active link; any other type value yields a passive
			// link.
			return new EvsNetworkPort(linkClass,
				type==IEvsNetworkPortConstants.PORT_TYPE_ACTIVE ?
				IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE :
				IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE,
				linkProperties, threaded);
		}

		public IEvsNetworkPortStatistics getStatistics ()
		{
			return (IEvsNetworkPortStatistics) statistics;
		}
    
		/*
		 * attributes
		 */

		private String linkClass; /* class of network link */
		private int linkType; /* type of network link */
		private System.Collections.Hashtable linkProperties; /* properties of network link */

		private ConnectContext	connectContext;
		private AcceptContext	acceptContext;
		private ReadContext	readContext;
		private WriteContext	writeContext; /* one for all posted written operations */

		private Statistics statistics;

		internal IEvsNetworkLink link; /* the implementor link */

		/*
		 * constructor 
		 */

		private EvsNetworkPort (
			IEvsNetworkLink	link,
			bool		threaded
		):
		base(2, threaded)
		{
			init(link, threaded);
		}

		private EvsNetworkPort (
			String		linkClass,
			int		linkType,
			System.Collections.Hashtable		linkProperties,
			bool		threaded
		):
		base(2, threaded)
		{
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWPORT_TRACE_LEVEL);
			trace.updatePrefix("Network Port");

			init(EvsNetworkLinkFactory.create(linkClass, linkType, linkProperties), threaded);

			// init has already set linkType from link.getType(); the requested linkType assigned
			// here replaces it. Ports made from an accepted link keep the link's own type.
			this.linkClass      = linkClass;
			this.linkType       = linkType;
			this.linkProperties = linkProperties;
		}

		private void init (IEvsNetworkLink link, bool threaded)
		{
			/* create context pointers */

			connectContext = new ConnectContext(this);
			acceptContext  = new AcceptContext(this);
			readContext    = new ReadContext(this);
			writeContext   = new WriteContext(this);

			/* initialize the link & its type */

			this.link = link;
			linkType = this.link.getType();

			/* handle statistics first */

			statistics = new Statistics(
				SysTrace.create(SysConfigParams.PARAM_EVS_NWPORT_STATS_TRACE_LEVEL));

			// The interval is read as a double and truncated, so 2.5 becomes 2. Counters are still
			// updated when the dump is disabled.
			if (SysConfig.getConfigValue(SysConfigParams.PARAM_EVS_NWPORT_STATS_ENABLE,
			false)) {
				int	period =
				(int) SysConfig.getConfigValue(SysConfigParams.PARAM_EVS_NWPORT_STATS_INTERVAL,
					1.0);
				statistics.startDump(period);
			}
		}

		/// <summary>
		/// The dump is stopped before the contexts are dropped. The null contexts are what the
		/// public methods test to report a closed port.
		/// </summary>
		private void fin ()
		{
			/*
			 * since this is really the application compectent for this
			 * implementation, the application gets to destroy it as well.
			 */

			statistics.stopDump();

			connectContext = null;
			acceptContext = null;
			readContext = null;
			writeContext = null;

			link.close();
			link = null;
		}

		/*
		 * connect internal methods
		 */

		private bool connectInternal ()
		{
			try {
				// true means the connect finished synchronously with no completion handle. false
				// means it is pending, and asyncResult holds the handle passed to the dispatcher.
				return link.connect(ref connectContext.asyncResult);
			} catch (EEvsNetworkLinkException ex) {
				// A failed link call leaves no handle behind; the checked-mode assertions after
				// failures rely on this.
				connectContext.clearAsyncResult();

				throw new EEvsIOException(ex);
			}
		}

		/* post completion handling */

		private void connectPostScheduleCompletion (EEvsIOException e, bool immediateDispatch)
		{
			connectContext.post.prepareCompletionEvent(this, e);

			// With immediate dispatch the completion is handled inline within this call. Otherwise
			// it is queued on the post's dispatcher as a user event.
			if (immediateDispatch)
				connectPostEventHandler(connectContext.post.evnt);
			else
				connectContext.post.dispatcher.scheduleUserEvent(
					connectContext.post.evnt);
		}

		private void connectPostCancelCompletion ()
		{
			connectContext.post.cancelCompletionEvent();
		}

		/* post ready handling */

		private void connectPostScheduleReady ()
		{
			connectContext.prepareReadyEvent();

			connectContext.post.dispatcher.scheduleNetworkEvent(link, connectContext.evnt,
				connectContext.asyncResult);
		}

		private void connectPostUnscheduleReady ()
		{
			// The event is unscheduled on the dispatcher it was armed with, taken from its source.
			connectContext.evnt.getSource().unscheduleNetworkEvent(link,
				connectContext.evnt);

			connectContext.clearReadyEvent();
		}

		/* post core internal operations */

		private void connectPostInternalCore (bool immediateDispatch)
		{
			if (connectInternal()) {
				if (isChecked && connectContext.asyncResult != null)
				throw new SystemException(
					"connect completed but completion handle is non-null");

				connectPostScheduleCompletion(null, immediateDispatch);
			} else {
				if (isChecked && connectContext.asyncResult == null)
				throw new SystemException(
					"connect pending but completion handle is null");

				connectPostScheduleReady();
			}
		}

		/* post event handling */

		private bool connectPostEventHandler (EvsDispatcherEvent evnt)
		{
			// Events are claimed by reference: either the completion event of the current post or
			// the outstanding ready event. Anything else is left for the other handlers.
			if ((evnt == connectContext.post.evnt) || (evnt == connectContext.evnt)) {
				if (evnt == connectContext.post.evnt) {
					/* deal with the scenario: connect completion */

					if (isChecked && (evnt.getClazz() != 0))
					throw new SystemException(
						"connect completion event is not a USER event");

					/* no longer engaged with I/O */

					connectContext.post.deactivate();

					/* deliver user event */

					setColdAndDispatch((EvsPortEvent) evnt);
				} else {
					/* deal with the scenario: connect ready */

					if (isChecked && (3 !=
					evnt.getClazz()))
					throw new SystemException(
						"connect ready event is not a CONNECT_READY event");

					try {
						// The ready reference is cleared before the retry. A retry that is still
						// pending re-arms it through prepareReadyEvent, and a finished one
						// delivers its completion inline.
						connectContext.clearReadyEvent();

						/* try performing the operation again */

						connectPostInternalCore(true);
					} catch (EEvsIOException e) {
						if (isChecked &&
						connectContext.asyncResult != null)
						throw new SystemException(
							"connect completed (with failure) but completion handle is non-null");

						/* request completion handling to clear out pending list */

						connectPostScheduleCompletion(e, true);
					}
				}

				return true;
			}

			return false;
		}

		/* post state handling */

		private void connectPostInternal (EvsDispatcher	dispatcher, byte		priority, IEvsPortEventHandler	handler, Object			data, int flags)
		{
			// Only one connect may be outstanding. A second post before the completion is
			// delivered throws EEvsIOPendingException.
			if (!connectContext.post.active) {
				try {
					/* set port to "engaged" */

					setHot();

					/* have post block get activated */

					connectContext.post.activate(dispatcher, priority, handler, data);

					/* proceed to do the operation */

					connectPostInternalCore(((flags & IEvsNetworkPortConstants.IOFLAG_IMMEDIATE_DISPATCH) > 0));

				} catch (EEvsIOException e) {
					// Unwinds in reverse order: the block is freed, then the port is marked not
					// engaged, and then the original exception is rethrown.
					connectContext.post.deactivate();

					/* set port to "not engaged" */

					setCold();

					/* pass on the exception */

					throw e;
				}
			} else {
				throw new EEvsIOPendingException();
			}
		}

		/* cancel */

		private void connectCancelInternalCore ()
		{
			throw new NotSupportedException(
				"connect cancel functionality is not supported");
		}

		private void connectCancelInternal ()
		{
			/* first check whether connect has been posted */

			if (connectContext.post.active) {
				/* alright: cancel the pending operation */

				if (isChecked && connectContext.post.dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
				throw new SystemException(
					
					"calling thread is not dispatcher owner");

				connectCancelInternalCore();
			} else {
				/* wait a minute, connect has not been posted */

				throw new EEvsIONotPendingException();
			}
		}

		/*
		    * accept internal methods
		    */

		private EvsNetworkPort acceptInternal ()
		{
			try {
				IEvsNetworkLink implLink;

				// A non-null link means a connection was accepted now; it becomes a new port with
				// the same threading mode. null means the accept is pending.
				if ((implLink = link.accept(ref acceptContext.asyncResult)) != null) {
					/* create an active network port with link context */

					return (new EvsNetworkPort(implLink, isThreaded()));
				}
			} catch (EEvsNetworkLinkException ex) {
				acceptContext.clearAsyncResult();

				throw new EEvsIOException(ex);
			}

			return null;
		}

		/* post completion handling */

		private void acceptPostScheduleCompletion (IEvsNetworkPort port, EEvsIOException e, bool immediateDispatch)
		{
			acceptContext.post.prepareCompletionEvent(port, e);

			if (immediateDispatch)
				acceptPostEventHandler(acceptContext.post.evnt);
			else
				acceptContext.post.dispatcher.scheduleUserEvent(
					acceptContext.post.evnt);
		}

		private void acceptPostCancelCompletion ()
		{
			acceptContext.post.cancelCompletionEvent();
		}

		/* post ready handling */

		private void acceptPostScheduleReady ()
		{
			acceptContext.prepareReadyEvent();

			acceptContext.post.dispatcher.scheduleNetworkEvent(link, acceptContext.evnt,
				acceptContext.asyncResult);
		}

		private void acceptPostUnscheduleReady ()
		{
			acceptContext.evnt.getSource().unscheduleNetworkEvent(link,
				acceptContext.evnt);

			acceptContext.clearReadyEvent();
		}

		/* post core internal operations */

		private void acceptPostInternalCore (bool immediateDispatch)
		{
			EvsNetworkPort	port;

			if ((port = acceptInternal()) != null) {
				if (isChecked && acceptContext.asyncResult != null)
				throw new SystemException(
					"accept completed but completion handle is non-null");

				acceptPostScheduleCompletion(port, null, immediateDispatch);
			} else {
				if (isChecked && acceptContext.asyncResult == null)
				throw new SystemException(
					"accept pending but completion handle is null");

				acceptPostScheduleReady();
			}
		}

		/* post event handling */

		private bool acceptPostEventHandler (EvsDispatcherEvent evnt)
		{
			if ((evnt == acceptContext.post.evnt) || (evnt == acceptContext.evnt)) {
				if (evnt == acceptContext.post.evnt) {
					/* deal with the scenario: accept completion */

					if (isChecked && (evnt.getClazz() != 0))
					throw new SystemException(
						"accept completion event is not a USER event");

					/* no longer engaged with I/O */

					acceptContext.post.deactivate();

					/* deliver user event */

					setColdAndDispatch((EvsPortEvent) evnt);
				} else {
					/* deal with the scenario: accept ready */

					if (isChecked &&
					(2 != evnt.getClazz()))
					throw new SystemException(
						"accept ready event is not a ACCEPT_READY event");

					try {
						acceptContext.clearReadyEvent();

						/* try performing the accept again */

						acceptPostInternalCore(true);
					} catch (EEvsIOException e) {
						/* request completion handling to clear out pending list */

						acceptPostScheduleCompletion(null, e, true);
					}
				}

				return true;
			}

			return false;
		}

		/* post state handling */

		private void acceptPostInternal (EvsDispatcher	dispatcher, byte		priority, IEvsPortEventHandler	handler, Object			data, int flags)
		{
			if (!acceptContext.post.active) {
				try {
					/* set port to "engaged" */

					setHot();

					/* have post block get activated */

					acceptContext.post.activate(dispatcher, priority, handler, data);

					/* proceed to do the operation */

					acceptPostInternalCore(((flags & IEvsNetworkPortConstants.IOFLAG_IMMEDIATE_DISPATCH) > 0));
				} catch (EEvsIOException e) {
					acceptContext.post.deactivate();

					/* set port to "not engaged" */

					setCold();

					/* pass on the exception */

					throw e;
				}
			} else {
				throw new EEvsIOPendingException();
			}
		}

		/* cancel */

		private void acceptCancelInternalCore ()
		{
			throw new NotSupportedException(
				"accept cancel functionality is not supported");
		}

		private void acceptCancelInternal ()
		{
			/* first check whether accept has been posted */

			if (acceptContext.post.active) {
				if (isChecked && acceptContext.post.dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
				throw new InvalidOperationException(
					
					"calling thread is not dispatcher owner");

				/* alright: cancel the pending operation */

				acceptCancelInternalCore();
			} else {
				/* wait a minute, accept has not been posted */

				throw new EEvsIONotPendingException();
			}
		}

		/*
		    * read internal methods
		    */

		private int readInternal ()
		{
			int bytesRead = 0;

			try {
				if ((bytesRead = 
						link.read(readContext.post.iobuf.getBuffer(), ref readContext.asyncResult)) != -1) {
					// A result of -1 is not added to the statistics. Bytes are counted as bits.
					statistics.numBitsRead += (bytesRead * 8);
				}
			} catch (EEvsNetworkLinkException ex) {
				readContext.clearAsyncResult();

				throw new EEvsIOException(ex);
			}

			return bytesRead;
		}

		/* post completion handling */

		private void readPostScheduleCompletion (int bytesRead, EEvsIOException e, bool immediateDispatch)
		{
			readContext.post.prepareCompletionEvent(bytesRead, e);

			if (immediateDispatch)
				readPostEventHandler(readContext.post.evnt);
			else
				readContext.post.dispatcher.scheduleUserEvent(readContext.post.evnt);
		}

		private void readPostCancelCompletion ()
		{
			readContext.post.cancelCompletionEvent();
		}

		/* post ready handling */

		private void readPostScheduleReady ()
		{
			readContext.prepareReadyEvent();

			readContext.post.dispatcher.scheduleNetworkEvent(link, readContext.evnt,
				readContext.asyncResult);
		}

		private void readPostUnscheduleReady ()
		{
			readContext.evnt.getSource().unscheduleNetworkEvent(link,
				readContext.evnt);

			readContext.clearReadyEvent();
		}

		/* post core internal operations */

		private void readPostInternalCore (bool immediateDispatch)
		{
			/*
			 * try to perform the native methods immediately instead of
			 * waiting for the dispatcher to do it:
			 * - this improves performance;
			 * - this also helps in scenarios where a debugging library
			 * may try to perform blocking I/O on the owning thread itself!
			 */

			int bytesRead;

			// Any nonzero result, including -1, or a missing completion handle counts as finished.
			// Only 0 with a handle means waiting for readiness.
			if ((bytesRead = readInternal()) != 0 || readContext.asyncResult == null) {
				/* finished immediately so hand over to dispatcher */

				readPostScheduleCompletion(bytesRead, null, immediateDispatch);
			} else {
				/* read pending - wait with dispatcher for it to become ready */

				readPostScheduleReady();
			}
		}

		/* post event handling */

		private bool readPostEventHandler (EvsDispatcherEvent evnt)
		{
			if ((evnt == readContext.post.evnt) || (evnt == readContext.evnt)) {
				if (evnt == readContext.post.evnt) {
					/* deal with the scenario: read completion */

					if (isChecked && (evnt.getClazz() != 0))
					throw new SystemException(
						"read completion event is not a USER event");

					/* no longer engaged with I/O */

					readContext.post.deactivate();

					/* deliver user event */

					setColdAndDispatch((EvsPortEvent) evnt);
				} else {
					/* deal with the scenario: read ready */

					if (isChecked && (4 !=
					evnt.getClazz()))
					throw new SystemException(
						"read ready event is not a READ_READY event");

					try {
						readContext.clearReadyEvent();

						/* try performing the read again */

						readPostInternalCore(true);
					} catch (EEvsIOException e) {
						if (isChecked &&
						readContext.asyncResult != null)
						throw new SystemException(
							"read completed (with failure) but completion handle is non-null");

						/* request completion handling to clear out pending list */

						readPostScheduleCompletion(0, e, true);
					}
				}

				return true;
			}

			return false;
		}

		/* post state handling */

		private void readPostInternal (EvsIOBuf	iobuf, EvsDispatcher	dispatcher, byte	priority, IEvsPortEventHandler		handler, Object		data, int flags)
		{
			if (!readContext.post.active) {
				try {
					/* set port to "engaged" */

					setHot();

					/* have post block get activated */

					readContext.post.activate(iobuf, dispatcher, priority, handler, data);

					/* proceed to do the read operation */

					readPostInternalCore(((flags & IEvsNetworkPortConstants.IOFLAG_IMMEDIATE_DISPATCH) > 0));
				} catch (EEvsIOException e) {
					readContext.post.deactivate();

					/* set port to "not engaged" */

					setCold();

					/* pass on the exception */

					throw e;
				}
			} else {
				throw new EEvsIOPendingException();
			}
		}

		/* cancel */

		private void readCancelInternalCore ()
		{
			/* call shot of evidence for the possible state */

			if (readContext.post.evnt != null) {
				if (isChecked && readContext.evnt != null)
				throw new SystemException(
					"both completion AND ready event set on read cancel");

				// A completion is already prepared, so only its status becomes cancelled, and that
				// event is still delivered.
				readPostCancelCompletion();
			} else if (readContext.evnt != null) {
				if (isChecked && readContext.post.evnt != null)
				throw new SystemException(
					"both completion AND ready event set on read cancel");

				// The read is still waiting, so the ready event is withdrawn. A cancelled
				// completion with 0 bytes is then queued through the dispatcher rather than
				// delivered inline.
				readPostUnscheduleReady();

				readPostScheduleCompletion(0, new EEvsIOCancelledException(),
					false);
			} else {
				throw new SystemException(
					"one of completion and ready event must be set on read cancel");
			}
		}

		/// <summary>
		/// Cancel applies only to the buffer of the active read. Any other buffer throws
		/// EEvsIONotPendingException.
		/// </summary>
		private void readCancelInternal (EvsIOBuf iobuf)
		{
			/* first check whether there really is a pending read post */

			if (readContext.post.active && readContext.post.iobuf == iobuf) {
				/* alright: cancel the pending operation */

				if (isChecked && readContext.post.dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
				throw new InvalidOperationException(
					
					"calling thread is not dispatcher owner");

				readCancelInternalCore();
			} else {
				/* wait a minute, read has not been posted */

				throw new EEvsIONotPendingException();
			}
		}

		/*
		    * write internal methods
		    */

		/* complete a pending native write operation */

		private long writeInternal ()
		{
			long bytesWritten = 0;

			try {
				// Nothing is written when the array holds no pending bytes, and 0 is returned.
				if (writeContext.bufferArray.bytesPending > 0) {
					bytesWritten = link.write(writeContext.bufferArray,
						ref writeContext.asyncResult);
				}
			} catch (EEvsNetworkLinkException ex) {
				writeContext.clearAsyncResult();

				throw new EEvsIOException(ex);
			}

			return bytesWritten;
		}

		/* post completion handling */

		private void writePostScheduleCompletion (WritePost post, EEvsIOException e, bool immediateDispatch)
		{
			post.prepareCompletionEvent(e);

			// The post is filed on the complete list before dispatch. That way the handler, even
			// when called inline, finds and removes it and reports event kind 2.
			writeContext.completeList.add(post);

			if (immediateDispatch)
				writePostEventHandler(post.evnt);
			else
				post.dispatcher.scheduleUserEvent(post.evnt);
		}

		private void writePostCancelCompletion (WritePost post)
		{
			post.cancelCompletionEvent();
		}

		/* post ready handling */

		private void writePostScheduleReady (WritePost post)
		{
			// Write readiness events are flagged critical.
			writeContext.prepareReadyEvent(post, true); /* critical event */

			post.dispatcher.scheduleNetworkEvent(link, writeContext.evnt,
				writeContext.asyncResult);
		}

		private void writePostUnscheduleReady ()
		{
			writeContext.evnt.getSource().unscheduleNetworkEvent(link,
				writeContext.evnt);

			writeContext.clearReadyEvent();
		}

		/* post fuse handling */
		private void writePostScheduleFuse (WritePost	post)
		{
			writeContext.prepareFuse(post);

			// The fuse is a user event to the post's dispatcher; handling it runs the write loop
			// again on that dispatcher.
			post.dispatcher.scheduleUserEvent(writeContext.fuse);
		}

		/*
		 * post state handling
		 */

		private void writePostPendingFail (
			EEvsIOException	e
		)
		{
			WritePost	post;

			// Fails every queued post, head first, with the same exception. The completions are
			// queued, not delivered inline.
			while ((post = (WritePost) writeContext.pendingList.list.getNext()) != null) {
				writeContext.pendingList.remove(post);

				writePostScheduleCompletion(post, e, false);
			}
		}


		/* post core internal operations */

		private void writePostInternalCore (
			bool	immediateDispatch
		)
		{
			if (!writeContext.pendingList.isEmpty()) {
				try {
					/*
					 * try to peform the native methods immediately
					 * instead of waiting for the dispatcher to do it:
					 * - this improves performance;
					 * - this also helps in scenarios where a Thread
					 * Debugging library may try to perform blocking
					 * I/O on the owning thread itself!  if that doesn't
					 * succeed then wait for the dispatcher to be ready.
					 */

					if (isChecked && ((WritePost) writeContext.pendingList.list.getNext()).dispatcher.getOwner() !=
					System.Threading.Thread.CurrentThread)
					throw new InvalidOperationException(
						
						"calling thread is not dispatcher owner");

					/* check if buffer array has not been set up before */

					if (!writeContext.bufferArray.isSet()) {
						/* set up buffer array */

						writeContext.bufferArray.setFromPendingList(writeContext.pendingList);
					}

					/* clear ready and fuse superficiallly */

					writeContext.clearReadyEvent();
					// Any outstanding ready or fuse reference is dropped first. Whatever this run
					// schedules below sets a fresh one, so an older event no longer matches.
					writeContext.clearFuse();

					/* call native utility to write as many as possible */

					int bytesWritten = (int) writeInternal();

					statistics.numBitsWritten += (bytesWritten * 8);

					/*
					 * update buffer array and then post queue
					 * to reflect what any native write may have done
					 */

					writeContext.bufferArray.decrementBytesPending(
						bytesWritten);

					/*
					 * schedule completion for write posts that have been
					 * written entirely and any user-transparent posts
					 * (eg. car plugs) which come after them
					 */

					WritePost	post = (WritePost)writeContext.pendingList.list.getNext();
					// This is the head post's dispatcher before completions are removed. Whether
					// it still matches the new head decides between a ready event and a fuse.
					IEvsDispatcher		prevDispatcher = post.dispatcher;

					// Reported bytes are handed to posts in queue order. Example: with 100 and 80
					// remaining and a write of 130, the first post completes with 30 left over,
					// and the second takes the 30 and keeps 50 remaining. Measured posts with
					// nothing remaining complete even when no bytes were written.
					while ((post != null) && (
							(bytesWritten > 0) ||
							((post.isInitialized()) &&
							// none left to write?
							(post.bytesRemaining() == 0))
				   ))
					{
						// A post completes only when the leftover covers all of its remaining
						// bytes.
						if (bytesWritten < post.bytesRemaining())
							break;

						bytesWritten -= post.bytesRemaining();
						post.incrementBytesWritten(
							post.bytesRemaining());

						writeContext.pendingList.remove(post);

						writePostScheduleCompletion(post, null,
							immediateDispatch);

						post = (WritePost) writeContext.pendingList.
						list.getNext(); 
					}

					// When a post remains, the code waits for write readiness only if the array
					// still has bytes and the dispatcher is unchanged. Otherwise, when the array
					// is done or the new head uses another dispatcher, a fuse re-enters the loop.
					if (post != null) {
						/* house keeping... */

						post.incrementBytesWritten(bytesWritten);

						/* schedule the event based on last situation */

						if (writeContext.bufferArray.bytesPending > 0 &&
					prevDispatcher == post.dispatcher) {
							/*
							 * native won't continue to write...
							 * ...wait for further posts to be queued?
							 */

							if (isChecked &&
							writeContext.asyncResult == null)
							throw new SystemException(
								"Write buffer array not completely written out but async result is null!");

							writePostScheduleReady(post);
						} else {
							/*
							 * ...scenario not handled by native sys_net.cc 
							 */
							writePostScheduleFuse(post);
						}
					} else {
						if (isChecked &&
						writeContext.asyncResult != null)
						throw new SystemException(
							"Nothing left in the pending list but async result is non-null!");

						if (isChecked &&
						writeContext.bufferArray.bytesPending > 0)
						throw new SystemException(
							"Nothing left in the pending list but bytes are pending to be written from buffer array!");
					}

					/* clear buffer array if all of it was written out */

					if (writeContext.bufferArray.bytesPending == 0) {
						if (isChecked &&
						writeContext.asyncResult != null)
						throw new SystemException(
							"Write buffer array  completely written out but async result is non-null!");

						// Resetting makes the next run rebuild the array from the pending list,
						// picking up posts appended since the last build.
						writeContext.bufferArray.reset();
					}
				} catch (EEvsIOException e) {
					// After a failure the array is dropped, and the callers then fail the
					// remaining pending posts.
					if (isChecked && writeContext.asyncResult != null)
					throw new SystemException(
						"Write completed (with failure) but completion handle is non-null");

					/* reset the buffer array currently in progress */

					writeContext.bufferArray.reset();

					/*
					 * throw back to caller... but after
					 * dumping all the ones in the pending list with this
					 * exception
					 */

					throw e;
				}
			} else {
				// Reached when the loop runs with an empty queue: nothing is written and only a
				// marker goes to the console.
				System.Console.Out.Write("%");
			}
		}

		/* post event handling */

		private int writePostEventHandlerCore (
			EvsDispatcherEvent	evnt
		)
		{
			// event_kind is 0 for an event that is not a write event and 1 for a handled ready or
			// fuse. It is 2 for a write completion removed from the complete list and due for
			// delivery.
			int event_kind = 0;
			int evnt_class = evnt.getClazz();

			/*
			 * (1) dispatcher event has been queued
			 * - while dispatcher was "busy"
			 * - pending posts were later written
			 * - followed by cancel() requests (one for each write post)
			 */

			if ((evnt == writeContext.evnt) || (evnt == writeContext.fuse)) {
				/* deal with the scenario: fuse or write ready */

				try {
					/*
					 * since pending list didn't get posts cleared
					 * out upon cancel requests, they will be flushed
					 * and cancel() notify/completion events will be
					 * generated for them from here...
					 */


					/* handle the next transfer with a native write */

					writePostInternalCore(false);
				} catch (EEvsIOException e) {
					if (isChecked && writeContext.asyncResult != null)
						throw new SystemException("Write completed (with failure) but completion handle is non-null");

					// A link failure during a ready or fuse run fails every queued post.
					writePostPendingFail(e);
				}

				event_kind = 1;
			}

			/*
			 * (2) dispatcher event has been processed
			 * - pending posts written: user event scheduled
			 * - delivered by dispatcher: we do clean-up here...
			 */

			else {
				// Only user-class events can be write completions; other classes fall through as
				// not claimed.
				if (evnt_class == 0) {
					/* remove from complete queue */

					if (writeContext.completeList.remove(evnt))
						event_kind = 2;
				}
			}

			return event_kind;
		}

		private bool writePostEventHandler (EvsDispatcherEvent evnt)
		{
			int event_kind;

			/* lock context object in "threaded" version */

			if (isThreaded()) {
				// Delivery to the user happens after the lock is released.
				lock(writeContext) {
					event_kind = writePostEventHandlerCore(evnt);
				}
			} else {
				event_kind = writePostEventHandlerCore(evnt);
			}

			/* cleanup from "port thread" to get synchronous callback */

			if (event_kind == 2)
				setColdAndDispatch((EvsPortEvent) evnt);

			// True for kinds 1 and 2, so handleEvent stops looking.
			return (event_kind > 0);
		}

		/* post state handling */

		private void writePostInternal (EvsIOBufList	iobufList, EvsDispatcher dispatcher, byte priority, IEvsPortEventHandler	handler, Object data, int flags)
		{
			WritePost post = null;

			try {
				/* allocate, initialize, & enlist the post block */

				setHot();

				// Each write gets its own post. Unlike connect, accept and read, several writes
				// may be queued at once.
				post = new WritePost(this, iobufList, dispatcher, priority, handler, data);

				/* 
				 * if empty then handle it now else it 
				 * will be handled on write_ready event 
				 */

				bool wasListEmpty = writeContext.pendingList.isEmpty();

				// Only a post added to an empty list starts the write loop here. Otherwise a loop
				// is already under way, and a ready or fuse event will reach the new post.
				writeContext.pendingList.add(post);

				/*
				 * post is queued but we check prior state:
				 * if the queue was empty then dispatcher thread
				 * may be unaware of activity therefore try to
				 * process the post right now...
				 */

				if (wasListEmpty)
					writePostInternalCore(((flags & IEvsNetworkPortConstants.IOFLAG_IMMEDIATE_DISPATCH) > 0));
			} catch (EEvsIOException e) {
				// The failing post is removed first so it is not failed twice. The rest of the
				// queue is failed with the same exception.
				if (post != null)
					writeContext.pendingList.remove(post);

				/* fail the complete pending list to unwind */

				writePostPendingFail(e);

				/* set port to "not engaged" */

				setCold();

				/* pass on the exception */

				throw e;
			}
		}

		/* cancel */

		private bool writeCancelInternalCore (EvsIOBufList iobufList)
		{
			throw new NotSupportedException(
				"write cancel functionality is not supported");
		}

		private void writeCancelInternal (EvsIOBufList iobufList)
		{
			/* first check whether write has been posted */

			if (writeCancelInternalCore(iobufList)) {
				/* cancel issued on a write post */
			} else {
				/* wait a minute, write has not been posted */

				throw new EEvsIONotPendingException();
			}
		}

		/*
		    * event handler
		    *
		    * this is called by dispatcher in the single-threaded version and
		    * also by event manager thread in the multi-threaded version.
		    *
		    * note: unhandled exceptions may cause the caller's thread
		    * (in the "single-threaded" case) and evs's event manager thread
		    * (in the "multi-threaded" scenario) to abort operation.
		    */

		internal override void handleEvent (EvsDispatcherEvent evnt)
		{
			// Handlers are tried in this order, and the first that claims the event by reference
			// stops the search.
			if (!readPostEventHandler(evnt) && 
			!writePostEventHandler(evnt) &&
			!acceptPostEventHandler(evnt) &&
			!connectPostEventHandler(evnt)) {
				/* inform console about possible event leakage? */

				System.Console.Out.Write("#");

				// Unclaimed user events only produce the marker. Unclaimed events of any other
				// class are an error in checked mode.
				if (isChecked &&
				evnt.getClazz() != 0)
				throw new SystemException("Received invalid orphaned event");
			}
		}

		/*
		    * user methods - virtual
		    */

		public int getNetworkPortType ()
		{
			if (linkType == IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				return IEvsNetworkPortConstants.PORT_TYPE_ACTIVE;
			else if (linkType == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
				return IEvsNetworkPortConstants.PORT_TYPE_PASSIVE;
			else
				throw new SystemException(
					"Internal error : Port type is invalid");
		}

		/*
		    * user methods - link connection & accept management
		    */

		/* post connect completion notification to dispatcher */

		public void connectPost (
			IEvsDispatcher	dispatcher,
			byte		priority,
			IEvsPortEventHandler	handler,
			Object		data,
			int		flags
		)
		{
			/* arguments check */

			if (isChecked) {
				if (dispatcher == null)
					throw new ArgumentException("null dispatcher");

				// The range 0..31 matches the dispatcher event priorities and the 32 complete
				// lists.
				if (priority < 0 || priority > 31)
					throw new ArgumentException("invalid priority");

				if (handler == null)
					throw new ArgumentException("null event handler");

				if (dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
					throw new InvalidOperationException(
						
						"calling thread is not dispatcher owner");
			}

			/* status check */

			if (connectContext == null)
				throw new InvalidOperationException("The port has been closed");

			// Connect, read and write require an active link; accept requires a passive one.
			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for connect completion */

			if (isThreaded()) {
				// In threaded mode each operation kind locks its own context, so a connect does
				// not wait on a read or a write.
				lock(connectContext) {
					connectPostInternal((EvsDispatcher) dispatcher, priority, handler,
							data, flags);
				}
			} else {
				connectPostInternal((EvsDispatcher) dispatcher, priority, handler,
						data, flags);
			}
		}
    
		/* cancel connect completion */

		public void connectCancel ()
		{
			/* status check */

			if (connectContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for connect cancel */

			if (isThreaded()) {
				lock(connectContext) {
					connectCancelInternal();
				}
			} else {
				connectCancelInternal();
			}
		}

		/* post accept completion notification to dispatcher */

		public void acceptPost (
			IEvsDispatcher	dispatcher,
			byte		priority,
			IEvsPortEventHandler	handler,
			Object		data,
			int		flags
		)
		{
			/* arguments check */

			if (isChecked) {
				if (dispatcher == null)
					throw new ArgumentException("null dispatcher");

				if (priority < 0 || priority > 31)
					throw new ArgumentException("invalid priority");

				if (handler == null)
					throw new ArgumentException("null event handler");

				if (dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
					throw new InvalidOperationException(
						"calling thread is not dispatcher owner");
			}

			/* status check */

			if (acceptContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on an active port");

			/* handle the request for accept completion */

			if (isThreaded()) {
				lock(acceptContext) {
					acceptPostInternal((EvsDispatcher) dispatcher, priority, handler,
						data, flags);
				}
			} else {
				acceptPostInternal((EvsDispatcher) dispatcher, priority, handler,
					data, flags);
			}
		}

		/* cancel accept completion */

		public void acceptCancel ()
		{
			/* status check */

			if (acceptContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on an active port");

			/* handle the request for accept cancel */

			if (isThreaded()) {
				lock(acceptContext) {
					acceptCancelInternal();
				}
			} else {
				acceptCancelInternal();
			}
		}

		/*
		    * user methods - port I/O read management
		    */

		/* post read completion notification to dispatcher */

		public void readPost (IEvsIOBuf	iobuf, IEvsDispatcher	dispatcher, byte	priority, IEvsPortEventHandler		handler, Object	data, int	flags)
		{
			/* arguments check */

			if (isChecked) {
				if (iobuf == null)
					throw new ArgumentException("null I/O buffer");

				if (dispatcher == null)
					throw new ArgumentException("null dispatcher");

				if (priority < 0 || priority > 31)
					throw new ArgumentException("invalid priority");

				if (handler == null)
					throw new ArgumentException("null event handler");

				if (dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
					throw new InvalidOperationException(
						
						"calling thread is not dispatcher owner");
			}

			/* status check */

			if (readContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for read completion */

			if (isThreaded()) {
				lock(readContext) {
					readPostInternal((EvsIOBuf) iobuf, (EvsDispatcher) dispatcher, priority,
						 handler, data, flags);
				}
			} else {
				readPostInternal((EvsIOBuf) iobuf, (EvsDispatcher) dispatcher, priority,
					 handler, data, flags);
			}
		}

		/* cancel read completion */

		public void readCancel (IEvsIOBuf	iobuf)
		{
			/* status check */

			if (readContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for read cancel */

			if (isThreaded()) {
				lock(readContext) {
					readCancelInternal((EvsIOBuf) iobuf);
				}
			} else {
				readCancelInternal((EvsIOBuf) iobuf);
			}
		}

		/*
		    * user methods - port I/O write management
		    */

		/* post write completion to dispatcher */

		public void writePost (IEvsIOBufList	iobufList, IEvsDispatcher	dispatcher, byte		priority, IEvsPortEventHandler		handler, Object	data, int	flags)
		{
			/* arguments check */

			if (isChecked) {
				if (iobufList == null)
					throw new ArgumentException("null I/O buffer list");

				if (dispatcher == null)
					throw new ArgumentException("null dispatcher");

				if (priority < 0 || priority > 31)
					throw new ArgumentException("invalid priority");

				if (handler == null)
					throw new ArgumentException("null event handler");

				if (dispatcher.getOwner() !=
				System.Threading.Thread.CurrentThread)
					throw new InvalidOperationException(
						
						"calling thread is not dispatcher owner");
			}

			/* status check */

			if (writeContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for write completion */

			if (isThreaded()) {
				lock(writeContext) {
					writePostInternal((EvsIOBufList) iobufList, (EvsDispatcher) dispatcher,
					  priority, handler, data, flags);
				}
			} else {
				writePostInternal((EvsIOBufList) iobufList, (EvsDispatcher) dispatcher,
					  priority, handler, data, flags);
			}
		}

		/* cancel write completion */

		public void writeCancel (IEvsIOBufList	iobufList)
		{
			/* status check */

			if (writeContext == null)
				throw new InvalidOperationException("The port has been closed");

			if (linkType != IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
				throw new InvalidOperationException(
					"This method cannot be invoked on a passive port");

			/* handle the request for write cancel */

			if (isThreaded()) {
				lock(writeContext) {
					writeCancelInternal((EvsIOBufList) iobufList);
				}
			} else {
				writeCancelInternal((EvsIOBufList) iobufList);
			}
		}

		/*
		    * user methods - port closing
		    */

		public void close ()
		{
			/* no activity left? */

			if (!connectContext.post.active && !acceptContext.post.active &&
		!readContext.post.active && !writeContext.isBusy()) {
				/* "stream_closed" is implicitly handled in fin() */
				fin();
			} else {
				// Any posted connect, accept or read, or a busy write context, keeps the port
				// open.
				throw new EEvsIOPendingException();
			}
		}

		/*
		    * user methods - statistics management
		    */

		sealed class Statistics: SysStatistics, IEvsNetworkPortStatistics
		{
			SysTrace trace;
			long startTime;
			long deltaStartTime;

			long numBitsWrittenLast;
			long numBitsReadLast;

			internal long numBitsWritten;
			internal long numBitsRead;

			internal Statistics (SysTrace trace)
			{
				this.trace = trace;
			}

			/* abstract methods */

			protected override void init ()
			{
				/* set up some defaults */

				startTime = deltaStartTime = 
					(DateTime.Now.Ticks - 621355968000000000L)/TimeSpan.TicksPerMillisecond;

				// The baselines start at the current totals, so the first delta covers only
				// traffic after init.
				numBitsWrittenLast = numBitsWritten;
				numBitsReadLast = numBitsRead;
			}

			protected override void dump ()
			{
				long	currTime;
				String	totalKilobitsWritten;
				String	deltaKilobitsWritten;
				String	totalKiloBitsWrittenPerSecond;
				String	deltaKiloBitsWrittenPerSecond;
				String	totalKilobitsRead;
				String	deltaKilobitsRead;
				String	totalKiloBitsReadPerSecond;
				String	deltaKiloBitsReadPerSecond;
				long	deltaTime;
				long	deltaInterval;

				DateTime	currDateTime = DateTime.Now;
				currTime      = (currDateTime.Ticks - 621355968000000000L)/TimeSpan.TicksPerMillisecond;

				long	totalBitsWritten =
					numBitsWritten;
				long	totalBitsRead =
					numBitsRead;

				// deltaTime spans from init, and deltaInterval spans from the previous dump.
				deltaTime      = currTime - startTime;
				deltaInterval  = currTime - deltaStartTime;

				// Each figure is a truncated count of 1024*1024-bit units with an M suffix, so
				// 20,971,520 bits gives 20M.
				totalKilobitsWritten = (totalBitsWritten
				/ (1024L * 1024L))+"M";

				deltaKilobitsWritten    = ((totalBitsWritten
								   - numBitsWrittenLast)
				/ (1024L * 1024L))+"M";

				// The rate is bits * 1000 / ms, which is bits per second, scaled the same way. For
				// example, 16,777,216 bits over 2,000 ms gives 8,388,608 bits/s, shown as 8M.
				totalKiloBitsWrittenPerSecond
					= ((totalBitsWritten * 1000L / deltaTime)
				/ (1024L * 1024L))+"M";

				deltaKiloBitsWrittenPerSecond
					= (((totalBitsWritten
				- numBitsWrittenLast) * 1000L / deltaInterval)
				/ (1024L * 1024L))+"M";

				totalKilobitsRead = (totalBitsRead
				/ (1024L * 1024L))+"M";

				deltaKilobitsRead    = ((totalBitsRead
								   - numBitsReadLast)
				/ (1024L * 1024L))+"M";

				totalKiloBitsReadPerSecond
					= ((totalBitsRead * 1000L / deltaTime) 
				/ (1024L * 1024L))+"M";

				deltaKiloBitsReadPerSecond
					= (((totalBitsRead
				- numBitsReadLast) * 1000L / deltaInterval)
				/ (1024L * 1024L))+"M";

				// The next dump's deltas start from here.
				deltaStartTime   = currTime;

				numBitsWrittenLast = totalBitsWritten;
				numBitsReadLast = totalBitsRead;

				String typeAsString = "<EvsNetworkPort>";

				String dumpString = "[" + typeAsString + " STATS] DT=" + deltaInterval + "\n";
				dumpString += " Read{";
				dumpString += totalKilobitsRead + "(" + deltaKilobitsRead + ") ";
				dumpString += totalKiloBitsReadPerSecond + "(" + deltaKiloBitsReadPerSecond + ")";
				dumpString += "}";
				dumpString += " Write{";
				dumpString += totalKilobitsWritten + "(" + deltaKilobitsWritten + ") ";
				dumpString += totalKiloBitsWrittenPerSecond + "(" + deltaKiloBitsWrittenPerSecond + ")";
				dumpString += "}\n";


				trace.writeln(dumpString, SysConfig.TRACE_LEVEL_INFO);
			}
		}
	}
}
