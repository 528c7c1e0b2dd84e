/*
 * Two integer codes, 0 for NORMAL_BATCH and 1 for QUEUE_NORMAL_BATCH.
 */
namespace Welrano.Client.Mgram
{
	public struct IBatchHandle_Fields
	{
		public static readonly int NORMAL_BATCH = 0;
		public static readonly int QUEUE_NORMAL_BATCH = 1;
	}
}
