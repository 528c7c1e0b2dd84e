using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {
  /// <summary> Superclass of the Evs objects: trace and settings of the Evs package. </summary>
  public abstract class EvsObject : SysObject {
    /// <summary>
    /// Every Evs object is built with the settings returned by EvsConfig.getConfig(), so the whole
    /// package shares one configuration.
    /// </summary>
    protected EvsObject() : base(EvsConfig.getConfig()) {
    }
  }
}
