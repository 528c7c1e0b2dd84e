namespace Welrano.Client.Sys
{
	/// <summary> Provides atomic operations for long instances.
	/// The optional argument indicates whether the instance needs to
	/// be treated in a multithreaded/sychronous manner. If true, the
	/// value is updated with interlocked operations.
	/// </summary>
	
	public sealed class SysAtomicLong:SysAtomicVariable
	{
		public long value;
		
		private SysAtomicLong(bool isThreaded, long value):base(isThreaded)
		{
			this.value = value;
		}
		
		public static SysAtomicLong create(bool isThreaded, long value)
		{
			return new SysAtomicLong(isThreaded, value);
		}
		
		/// <summary>
		/// Returns this so calls can be chained. Interlocked keeps a 64-bit update atomic even on
		/// 32-bit runtimes, where a plain long ++ is not.
		/// </summary>
		public SysAtomicLong increment()
		{
			// isThreaded comes from SysAtomicVariable. When it is false, the value must be touched
			// by one thread only.
			if (isThreaded == true)
				System.Threading.Interlocked.Increment(ref value);
			else
				value++;
			return this;
		}
		
		public SysAtomicLong decrement()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Decrement(ref value);
			else
				value--;
			return this;
		}
	}
}
