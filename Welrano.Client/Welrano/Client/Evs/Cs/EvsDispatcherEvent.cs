/*
 * Holds the routing and timing state of one dispatcher event: its class, the dispatcher that is
 * its source, the port that is its sink, a priority, an optional attachment and two millisecond
 * timestamps. The constructor and init share one reset path, so a freshly built event and a
 * reinitialised one start with a null attachment and zero timestamps. The no-argument time setters
 * stamp the current clock, and getElapsedTime reports the gap between the two stamps.
 */
using System;

namespace Welrano.Client.Evs.Cs {
  
  /// <summary>EvsDispatcherEvent: event serviced by EvsDispatcher </summary>
  internal class EvsDispatcherEvent : EvsListElement {

    // ------------------------------------------------------------------
    // Class fields 
    // ------------------------------------------------------------------
    internal const int DISPATCHER_EVENT_CLASS_USER        = 0; 
    internal const int DISPATCHER_EVENT_CLASS_TIMER       = 1; 
    internal const int DISPATCHER_EVENT_CLASS_ACCEPT_READY = 2; 
    internal const int DISPATCHER_EVENT_CLASS_CONNECT_READY = 3; 
    internal const int DISPATCHER_EVENT_CLASS_READ_READY    = 4; 
    internal const int DISPATCHER_EVENT_CLASS_WRITE_READY = 5; 

    /// <summary>
    /// The valid priority range is 0 to 31 inclusive, with 15 in the middle. EvsDPCPort.post
    /// rejects values outside this range when checking is on.
    /// </summary>
    internal static readonly byte MINIMUM_EVENT_PRIORITY = 0; 
    internal static readonly byte MAXIMUM_EVENT_PRIORITY = 31; 
    internal static readonly byte NORMAL_EVENT_PRIORITY = 15; 

    // Ticks between 0001-01-01 and 1970-01-01
    private const long EPOCH_TICKS_OFFSET = 621355968000000000L;
  
    // ------------------------------------------------------------------
    // Instance fields 
    // ------------------------------------------------------------------
    private int clazz; 
    /// <summary>
    /// The source is the dispatcher that services the event, and the sink is the port whose
    /// handleEvent receives it.
    /// </summary>
    private EvsDispatcher source;  
    private EvsPort sink; 
    private byte priority; 
    private Object attachement; 
    /// <summary>
    /// Both timestamps are milliseconds since 1970-01-01, taken from local time. A value of 0 means
    /// not yet stamped.
    /// </summary>
    private long scheduleTime;
    private long dispatchTime;
    /// <summary>
    /// init does not touch this flag, so a new event starts false and a reinitialised event keeps
    /// its previous value.
    /// </summary>
    private bool isCritical;

    
    // ------------------------------------------------------------------
    // Constructor 
    // ------------------------------------------------------------------
    protected EvsDispatcherEvent(int clazz, EvsDispatcher source, EvsPort sink, byte priority) { 
      // Passes a null attachment, so only callers of init directly can set one at construction.
      this.init(clazz, source, sink, priority, null);
    }
    
    // ------------------------------------------------------------------
    // Factory 
    // ------------------------------------------------------------------
    internal static EvsDispatcherEvent create(int clazz, EvsDispatcher source, EvsPort sink, byte priority) { 
      return new EvsDispatcherEvent(clazz, source, sink, priority);    
    }

    // ------------------------------------------------------------------
    // Initializer 
    // ------------------------------------------------------------------
    internal void init(int clazz, EvsDispatcher source, EvsPort sink, byte priority, Object attachement) { 
      // Resetting both timestamps to 0 keeps an earlier schedule or dispatch time from carrying
      // into getElapsedTime when init runs again on an existing event.
      this.setClazz(clazz);
      this.setSource(source);
      this.setSink(sink);
      this.setPriority(priority);
      this.setAttachement(attachement);
      this.setScheduleTime(0);
      this.setDispatchTime(0);
    }
    
    // ------------------------------------------------------------------
    // Setter and getter methods 
    // ------------------------------------------------------------------

    // Clazz 
    internal void setClazz(int val) {
      this.clazz = val; }
    internal int getClazz() {
      return this.clazz; }
    
    // Source 
    internal void setSource(EvsDispatcher val) {
      this.source = val; }
    internal EvsDispatcher getSource() {
      return this.source; }
    
    // Sink 
    internal void setSink(EvsPort val) {
      this.sink = val; }
    internal EvsPort getSink() {
      return this.sink; }
    
    // Priority 
    internal void setPriority(byte priority) {
      this.priority = priority; }
    /// <summary>
    /// Virtual so EvsPortEvent can expose it through IEvsPortEvent.
    /// </summary>
    public virtual byte getPriority() {
      return this.priority; }
    
    // ScheduleTime - timestamp when event was enqueued 
    internal void setScheduleTime() {
      // Ticks are 100 ns units from 0001-01-01. Subtracting the offset rebases them to 1970-01-01,
      // and dividing by 10000 gives milliseconds. For example, one second after local midnight on
      // 1970-01-01, Ticks is 621355968010000000, which gives 1000.
      this.scheduleTime = (DateTime.Now.Ticks - EPOCH_TICKS_OFFSET) / TimeSpan.TicksPerMillisecond; }
    internal void setScheduleTime(long scheduleTime) {
      this.scheduleTime = scheduleTime; }
    
    // DispatchTime - timestamp when event was dispatched 
    internal void setDispatchTime() {
      this.dispatchTime = (DateTime.Now.Ticks - EPOCH_TICKS_OFFSET) / TimeSpan.TicksPerMillisecond; }
    internal void setDispatchTime(long dispatchTime) {
      this.dispatchTime = dispatchTime; }
    
    // Attachment object is any related object 
    internal void setAttachement(Object object_) {
      this.attachement = object_; }
    internal Object getAttachement() {
      return this.attachement; }

    // Criticality 
    internal void setCritical(bool criticality) {
      this.isCritical = criticality; }
    internal bool getCritical() {
      return this.isCritical; }

    // Return time delta in milliseconds between enqueue and dispatch 
    public virtual int getElapsedTime() {
      // Both stamps must be set for a meaningful delay. For example, scheduled at 5000 and
      // dispatched at 5012 gives 12. The long difference is truncated to int.
      return (int) (dispatchTime - scheduleTime); }    

  }
}
