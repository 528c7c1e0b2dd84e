/*
 * Both constructors pass the IO configuration to SysObject; the bool overload then stores its flag
 * in inherited q.
 */
using Welrano.Client.Sys;

namespace Welrano.Client.Jms.IO
{
	public abstract class JIOObject : SysObject
	{
		protected JIOObject() 
			: base(JIOConfig.getConfig()) 
		{
		}

		protected JIOObject(bool threaded) : this()
		{
			this.q = threaded;
		}
	}
}
