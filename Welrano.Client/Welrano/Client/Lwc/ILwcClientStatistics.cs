namespace Welrano.Client.Lwc
{
    using Welrano.Client.Sys;

    /// <summary>
    /// Statistics dump control, see ISysStatistics.
    /// </summary>
    public interface ILwcClientStatistics : ISysStatistics
    {
    }
}
