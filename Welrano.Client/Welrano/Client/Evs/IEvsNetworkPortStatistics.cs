namespace Welrano.Client.Evs
{
    using Welrano.Client.Sys;

    /// <summary>
    /// Statistics dump control, see ISysStatistics.
    /// </summary>
    public interface IEvsNetworkPortStatistics : ISysStatistics
    {
    }
}
