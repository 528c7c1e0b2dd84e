namespace Welrano.Client.Sys
{
	/// <summary> Provides atomic operations for integer instances.
	/// The optional argument indicates whether the instance needs to
	/// be treated in a multithreaded/sychronous manner. If true, the
	/// value is updated with interlocked operations.
	/// </summary>
	public sealed class SysAtomicInteger:SysAtomicVariable
	{
		public int value = 0;
		
		private SysAtomicInteger(bool isThreaded, int value):base(isThreaded)
		{
			this.value = value;
		}
		
		public static SysAtomicInteger create(bool isThreaded, int value)
		{
			return new SysAtomicInteger(isThreaded, value);
		}
		
		/// <summary>
		/// Returns this so calls can be chained. Both branches wrap on overflow, so int.MaxValue
		/// steps to int.MinValue without an exception.
		/// </summary>
		public SysAtomicInteger increment()
		{
			// isThreaded comes from SysAtomicVariable. When it is false, the plain ++ and -- are
			// not atomic.
			if (isThreaded == true)
				System.Threading.Interlocked.Increment(ref value);
			else
				value++;
			return this;
		}
		
		public SysAtomicInteger decrement()
		{
			if (isThreaded == true)
				System.Threading.Interlocked.Decrement(ref value);
			else
				value--;
			return this;
		}
	}
}
