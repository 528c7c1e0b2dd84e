/*
 * Extends a dispatcher event with what a port's handler needs: a port event type, opaque caller
 * data and the handler to call. The interface getters map onto the base fields: getPort returns
 * the sink and getDispatcher returns the source. Subclasses such as EvsDPCPortEvent choose the
 * event class and type.
 */
namespace Welrano.Client.Evs.Cs {

  ///<summary> Superclass for port events (DPC, IO, timer) </summary>
  internal abstract class EvsPortEvent : EvsDispatcherEvent, IEvsPortEvent {

    private int type; 
    private object data;
    private IEvsPortEventHandler eventHandler; 

    // ------------------------------------------------------------------
    // Constructor 
    // ------------------------------------------------------------------
    protected EvsPortEvent(int clazz,
                           int type, 
                           EvsPort port, 
                           EvsDispatcher dispatcher,
                           byte priority,
                           IEvsPortEventHandler portEventHandler,
                           object data) : base(clazz, dispatcher, port, priority) {
      this.type = type; 
      this.eventHandler = portEventHandler;
      this.data = data;
    }
    
    // ------------------------------------------------------------------
    // IEvsPortEvent methods 
    // ------------------------------------------------------------------

    internal IEvsPortEventHandler getEventHandler() {
      // EvsPort.dispatch and setColdAndDispatch read the handler here. If it is null, no handler
      // is called, although setColdAndDispatch still lowers the port's heat level.
      return this.eventHandler; }

    public int getType() {
      return this.type; }

    public object getData() {
      return this.data; }

    public IEvsPort getPort() {
      return getSink(); }
    
    public IEvsDispatcher getDispatcher() {
      return getSource();}

    /// <summary>
    /// Only defers to the base getter, so the priority given to the constructor is returned
    /// unchanged.
    /// </summary>
    public override byte getPriority() { 
      return base.getPriority(); }
  }
}
