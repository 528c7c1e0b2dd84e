namespace Welrano.Client.IO
{
    using Welrano.Client.Sys;

    /// <summary>
    /// Statistics dump control, see ISysStatistics.
    /// </summary>
    public interface IIOConnectionStatistics : ISysStatistics
    {
    }
}
