/*
 * Tracks pending asynchronous network operations, so a wait handle signalled in the selector can
 * be mapped back to its channel and event. Each interest is indexed twice: by event for removal
 * and by wait handle for lookup. Its handle is registered with the selector when the interest is
 * added. Removal drops both index entries at once but only queues the handle; flushCloseQueue
 * unregisters the queued handles later, in one pass.
 */
using System;
using System.Collections;
using System.Threading;

namespace Welrano.Client.Evs.Cs {
  /// <summary> Pending network events of a dispatcher, one per event, found by the wait handle
  /// of their asynchronous operation. Handles of removed events are unregistered from the
  /// selector by flushCloseQueue(), before the next select. </summary>
  internal sealed class EvsChannelInterestHeap {

    internal sealed class Interest {
      private object channel;
      private EvsDispatcherEvent evnt;
      internal IAsyncResult result;

      internal Interest(object channel, EvsDispatcherEvent evnt, IAsyncResult result) {
        this.channel = channel;
        this.evnt = evnt;
        this.result = result;
      }

      /// <summary>
      /// Ready means the event is of the requested class and its operation has completed. An
      /// interest carries one event, so the four event getters below return the same object.
      /// </summary>
      private bool isReady(int clazz) {
        return evnt.getClazz() == clazz && result.IsCompleted; }

      internal object getChannel() { return channel; }
      internal EvsDispatcherEvent getAcceptEvent() { return evnt; }
      internal EvsDispatcherEvent getConnectEvent() { return evnt; }
      internal EvsDispatcherEvent getReadEvent() { return evnt; }
      internal EvsDispatcherEvent getWriteEvent() { return evnt; }
      internal bool isAcceptReady() { return isReady(EvsDispatcherEvent.DISPATCHER_EVENT_CLASS_ACCEPT_READY); }
      internal bool isConnectReady() { return isReady(EvsDispatcherEvent.DISPATCHER_EVENT_CLASS_CONNECT_READY); }
      internal bool isReadReady() { return isReady(EvsDispatcherEvent.DISPATCHER_EVENT_CLASS_READ_READY); }
      internal bool isWriteReady() { return isReady(EvsDispatcherEvent.DISPATCHER_EVENT_CLASS_WRITE_READY); }
    }

    private EvsSelector selector;
    private Hashtable byEvent = new Hashtable();
    private Hashtable byHandle = new Hashtable();
    private ArrayList closeQueue = new ArrayList();

    private EvsChannelInterestHeap(EvsSelector selector) {
      this.selector = selector;
    }

    internal static EvsChannelInterestHeap create(EvsSelector selector) {
      return new EvsChannelInterestHeap(selector);
    }

    internal void addInterest(object channel, EvsDispatcherEvent evnt, IAsyncResult result) {
      Interest interest = new Interest(channel, evnt, result);
      byEvent[evnt] = interest;
      byHandle[result.AsyncWaitHandle] = interest;
      selector.register(result.AsyncWaitHandle);
    }

    internal bool removeInterest(object channel, EvsDispatcherEvent evnt) {
      Interest interest = (Interest) byEvent[evnt];
      // Reference comparison: the event must belong to this very channel object, otherwise nothing
      // is removed and false is returned.
      if (interest == null || interest.getChannel() != channel)
        return false;
      byEvent.Remove(evnt);
      byHandle.Remove(interest.result.AsyncWaitHandle);
      // The handle is only queued here, so it stays registered with the selector until
      // flushCloseQueue runs; getCloseQueueSize counts these handles.
      closeQueue.Add(interest.result.AsyncWaitHandle);
      return true;
    }

    internal Interest lookupInterest(WaitHandle handle) {
      return (Interest) byHandle[handle];
    }

    /// <summary>
    /// Counts interests by event, so handles waiting in the close queue are not included.
    /// </summary>
    internal int getSize() {
      return byEvent.Count;
    }

    internal int getCloseQueueSize() {
      return closeQueue.Count;
    }

    internal void flushCloseQueue() {
      foreach (WaitHandle handle in closeQueue)
        selector.unregister(handle);
      closeQueue.Clear();
    }
  }
}
