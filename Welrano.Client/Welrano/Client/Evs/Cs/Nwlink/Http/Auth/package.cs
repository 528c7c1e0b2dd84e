namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	// Contains classes associated with authentication of the HTTP network link.
}
