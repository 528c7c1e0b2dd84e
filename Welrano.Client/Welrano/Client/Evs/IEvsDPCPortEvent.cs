namespace Welrano.Client.Evs
{
    /// <summary>
    /// Event delivered by a DPC port.
    /// </summary>
    public interface IEvsDPCPortEvent : IEvsPortEvent
    {
    }
}
