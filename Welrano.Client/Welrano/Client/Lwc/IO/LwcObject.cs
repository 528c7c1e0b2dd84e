/*
 * Base for LWC I/O objects, building the system object from LwcConfig.getConfig().
 */
namespace Welrano.Client.Lwc.IO
{
	public abstract class LwcObject : Welrano.Client.Sys.SysObject
	{
		protected LwcObject() : base(LwcConfig.getConfig())
		{
		}

		protected LwcObject(bool threaded) : this()
		{
			this.q = threaded;
		}
	}
}
