namespace Welrano.Client.Mgram
{
	/// <summary>A replicated (saved) broker operation; the client only passes it through.</summary>
	public interface ISaverOp
	{
	}
}
