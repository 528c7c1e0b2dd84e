/*
 * Defines the network failure raised with error id 200 when a connection is being closed.
 */
using Welrano.Client.SonicSystem;


public class EConnectionClosing : ENetworkFailure 
{
	static readonly int ERROR_ID = 200;

	public EConnectionClosing() : base( ERROR_ID, "CONN_BEING_CLOSED") {}
}
