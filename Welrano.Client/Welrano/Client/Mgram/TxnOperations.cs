/*
 * Integer codes 0 through 7 for the XA transaction operations start, end, prepare, commit, join,
 * resume, suspend and abort.
 */
namespace Welrano.Client.Mgram
{
	public class TxnOperations
	{
		public const int XA_START   = 0;
		public const int XA_END     = 1;
		public const int XA_PREPARE = 2;
		public const int XA_COMMIT  = 3;
		public const int XA_JOIN    = 4;
		public const int XA_RESUME  = 5;
		public const int XA_SUSPEND = 6;
		public const int XA_ABORT   = 7;
	}
}
