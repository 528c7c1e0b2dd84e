/*
 * Three byte states, numbered 0, 1 and 2 in order.
 */
namespace Welrano.Client.Mgram
{
	public struct IMgramStatusListener_Fields
	{
		public static readonly byte WAITING = 0;
		public static readonly byte READ_FIRST_BYTE = 1;
		public static readonly byte FINISHED_READING = 2;
	}
}
