using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {
  /// <summary> Element of an EvsListHead. </summary>
  public abstract class EvsListElement : SysListElement {
    /// <summary>
    /// Every element is constructed with the configuration returned by EvsConfig.getConfig().
    /// </summary>
    protected EvsListElement() : base(EvsConfig.getConfig()) {
    }
  }
}
