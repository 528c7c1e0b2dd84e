namespace Welrano.Client.Security.Cs
{
	/**
	* This is a "marker" class, with nothing in it.
	* An <code>AlgorithmParametersSpec</code> is used to
	* specify an algorithm parameter specification. An example of a
	* derived class is <code>IvParameterSpec</code>.
	*/
	
	public class AlgorithmParametersSpec
	{
		//initializer
		public AlgorithmParametersSpec()
		{
		}
	}
}
