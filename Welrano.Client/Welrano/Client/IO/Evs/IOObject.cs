/*
 * Abstract base that builds a SysObject from IOConfig.getConfig(); the bool constructor also sets
 * the inherited field q.
 */
using System;
namespace Welrano.Client.IO.Evs
{
	public abstract class IOObject : Welrano.Client.Sys.SysObject
	{
		internal IOObject() : base(IOConfig.getConfig())
		{
		}
		internal IOObject(bool threaded) : this()
		{
            q = threaded;
		}		
		public virtual void dump(System.String s)
		{
            base.dump(s);
        }
	}
}
