namespace Welrano.Client.Sys
{
	
	
	/// <summary> Provides thread safe operations for atomic datatypes.</summary>
	public abstract class SysAtomicVariable:SysObject
	{
		protected bool isThreaded;
		protected System.Object syncObject = null;
		
		protected SysAtomicVariable(bool isThreaded):base(null)
		{
			// The assignment both stores the flag and tests it. syncObject stays null when not
			// threaded.
			if ((this.isThreaded = isThreaded) == true)
				syncObject = new System.Object();
		}
	}
}
