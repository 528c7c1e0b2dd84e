namespace Welrano.Client.Sys
{
	/// <summary> Provides atomic operations for integer instances.
	/// The optional argument indicates whether the instance needs to
	/// be treated in a multithreaded/sychronous manner. If true, the
	/// value is updated with interlocked operations.
	/// </summary>
	public sealed class SysAtomicInteger:SysAtomicVariable
	{
		public int value_Renamed = 0;
		
		private SysAtomicInteger(bool isThreaded, int value_Renamed):base(isThreaded)
		{
			this.value_Renamed = value_Renamed;
		}
		
		public static SysAtomicInteger create(bool isThreaded, int value_Renamed)
		{
			return new SysAtomicInteger(isThreaded, value_Renamed);
		}
		
		public SysAtomicInteger increment()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Increment(ref value_Renamed);
			else
				value_Renamed++;
			return this;
		}
		
		public SysAtomicInteger decrement()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Decrement(ref value_Renamed);
			else
				value_Renamed--;
			return this;
		}
	}
}
