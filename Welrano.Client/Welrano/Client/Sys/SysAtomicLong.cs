namespace Welrano.Client.Sys
{
	/// <summary> Provides atomic operations for long instances.
	/// The optional argument indicates whether the instance needs to
	/// be treated in a multithreaded/sychronous manner. If true, the
	/// value is updated with interlocked operations.
	/// </summary>
	
	public sealed class SysAtomicLong:SysAtomicVariable
	{
		public long value_Renamed;
		
		private SysAtomicLong(bool isThreaded, long value_Renamed):base(isThreaded)
		{
			this.value_Renamed = value_Renamed;
		}
		
		public static SysAtomicLong create(bool isThreaded, long value_Renamed)
		{
			return new SysAtomicLong(isThreaded, value_Renamed);
		}
		
		public SysAtomicLong increment()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Increment(ref value_Renamed);
			else
				value_Renamed++;
			return this;
		}
		
		public SysAtomicLong decrement()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Decrement(ref value_Renamed);
			else
				value_Renamed--;
			return this;
		}
	}
}
