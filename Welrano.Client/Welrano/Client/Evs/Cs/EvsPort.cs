using System;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {
  /// <summary>Public interface to an event port </summary>
  /// <remarks> Not threadsafe. </remarks>
  public abstract class EvsPort : EvsObject, IEvsPort {
    
    private int type;
    /// <summary>
    /// Counts fires still waiting for their handler. The port is hot while the count is above zero.
    /// </summary>
    private SysAtomicInteger heatLevel; 

    // EvsDispatcher calls subclasses here for their events
    internal abstract void handleEvent(EvsDispatcherEvent event_);

    // ------------------------------------------------------------------
    // These are defined to prevent instantiating this class directly by 
    // anyone other than a subclass.
    // ------------------------------------------------------------------
    protected EvsPort(int type, bool threaded) { 
      // isThreaded returns this flag, and it decides whether the timer port locks.
      this.q = threaded;
      this.type = type;
      this.heatLevel = SysAtomicInteger.create(threaded, 0);
    }

    // ------------------------------------------------------------------
    // Port heat methods 
    // ------------------------------------------------------------------

    // Increment the hot count 
    internal void setHot() { 
      this.heatLevel.increment();
    }

    // Decrement the hot counter 
    internal void setCold() { 
      // Only checked mode refuses to go below zero. Unchecked builds decrement without this test.
      if (isChecked && (this.heatLevel.value == 0))
        throw new SystemException("Internal error - Heat level being set to negative");
      this.heatLevel.decrement();
    }

    // ------------------------------------------------------------------
    // Port event dispatch methods 
    // ------------------------------------------------------------------

    // Dispatch a hot port event (port remains hot)
    internal void dispatch(EvsPortEvent event_) {
      // The heat level is left unchanged, and an event without a handler is dropped.
      if (event_.getEventHandler() != null) 
        event_.getEventHandler().handleEvent(event_);
    }

    // Dispatch a cold port event (port becomes cold  *before* event  
    // dispatched to event handler).
    internal void setColdAndDispatch(EvsPortEvent event_) {

      // Get the event handler before the port becomes cold.
      IEvsPortEventHandler eventHandler = event_.getEventHandler();
      // Going cold first means the handler sees isHot() false, so it can restart the port from
      // inside the callback.
      this.setCold();

      // Call the event handler, if any.
      if (eventHandler != null) 
        eventHandler.handleEvent(event_);
    }
    
    // ------------------------------------------------------------------
    // IEvsPort methods 
    // ------------------------------------------------------------------

    // Returns true if port is fired and pending processing by the event handler 
    public bool isHot() {
      return (this.heatLevel.value > 0);
    }

    // Returns true if port is threaded 
    public bool isThreaded() {
      return this.q;
    }

    // Returns the 'type' of this event port: 
    public int getType() {
      return this.type;
    }
  }
}
