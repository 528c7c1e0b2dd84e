namespace Welrano.Client.Mgram
{
	/// <summary>Marks the default payload; its property keys are in IDefaultPayloadHandle_Fields.</summary>
	public interface IDefaultPayloadHandle
	{
	}
}
