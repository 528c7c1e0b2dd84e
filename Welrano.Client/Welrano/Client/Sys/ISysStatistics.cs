namespace Welrano.Client.Sys
{
    /// <summary>
    /// Any interval of zero or less, such as 0 or -5, falls back to 30000 ms, which is one dump
    /// every 30 seconds.
    /// </summary>
    public interface ISysStatistics
    {
	/// <summary>
	/// starts a separate thread to dump diagnostic output
	/// </summary>
	/// <param name="interval">in milliseconds. &lt;= 0 for default(30000)</param>
        void startDump(int interval);

	/// <summary>
	/// stop a separate diagnostic dump thread if started
	/// </summary>
        void stopDump();
    }
}
