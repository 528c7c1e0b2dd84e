using System;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {

  /// <summary> deferred procedural call event port </summary>
  public sealed class EvsDPCPort : EvsPort, IEvsDPCPort {

    // ------------------------------------------------------------------
    // Private constructor: clients invoke the factory method "create"
    // to create an instance of this class. 
    // ------------------------------------------------------------------
    private EvsDPCPort(bool threaded) : base(1, threaded) { 
    }

    // ------------------------------------------------------------------
    // Factory method to create instance of this class 
    // ------------------------------------------------------------------
    public static IEvsDPCPort create(bool threaded) {
      // post() sets the port hot before the event is queued, and the dispatcher sets it cold on
      // dispatch. In threaded mode, reversing that order could let the owner thread dispatch and
      // cool the port before it turns hot, leaving it hot.
      return new EvsDPCPort(threaded);
    }

    // ------------------------------------------------------------------
    // Event handling  
    // ------------------------------------------------------------------
        
    // EvsDispatcher calls us here for DPC events
    internal override void handleEvent(EvsDispatcherEvent event_) {
      // dispatch the event: 
      this.setColdAndDispatch((EvsPortEvent) event_);
    }

    // ------------------------------------------------------------------
    // IEvsDPCPort methods 
    // ------------------------------------------------------------------
    public void post(IEvsDispatcher dispatcher,
                     byte priority,
                     IEvsPortEventHandler handler, 
                     object data) {

      // Check invariants: 
      if (isChecked) {
        // These checks run only when isChecked is set; otherwise the arguments are not checked
        // here.
        if (dispatcher == null)
          throw new ArgumentException("null dispatcher");
        // The valid priority range is 0 to 31.
        if ((priority < 0) || (priority > 31))
          throw new ArgumentException("Invalid priority");
        if (handler == null)
          throw new ArgumentException("null event handler");
      }

      // Update state to hot
      this.setHot();

      // Schedule it: ownership of event is passed to event dispatcer, 
      // which changes the state of this port to "cold" once it has been 
      // dispatched to its event handler.
      ((EvsDispatcher)dispatcher).scheduleUserEvent(EvsDPCPortEvent.create(this, ((EvsDispatcher)dispatcher), priority, handler, data));
    }
  }
}
