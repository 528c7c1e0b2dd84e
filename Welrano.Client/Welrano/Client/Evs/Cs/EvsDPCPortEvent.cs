/*
 * Builds the event that an EvsDPCPort posts. Each one is a user-class dispatcher event with port
 * event type 1, carrying the posting port, the dispatcher, a priority, the handler and the
 * caller's data. The private constructor leaves create as the only way to build one.
 */
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {
  /// <summary> DPC Port Event serviced by EvsDispatcher </summary>
  internal sealed class EvsDPCPortEvent : EvsPortEvent, IEvsDPCPortEvent {

    private EvsDPCPortEvent(EvsPort port,
                            EvsDispatcher dispatcher,
                            byte priority,
                            IEvsPortEventHandler portEventHandler,
                            object data) : base(DISPATCHER_EVENT_CLASS_USER, 1, port, dispatcher, priority, portEventHandler, data) {
    }
    
    internal static EvsDPCPortEvent create(EvsPort port,
                                           EvsDispatcher dispatcher,
                                           byte priority,
                                           IEvsPortEventHandler eventHandler,
                                           object data) {
      return new EvsDPCPortEvent(port, dispatcher, priority, eventHandler, data);
    }
    
  }
}
