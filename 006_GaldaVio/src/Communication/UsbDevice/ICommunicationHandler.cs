namespace GaldaVio.Communication.UsbDevice
{
    /// <summary>
    /// A handler that talks to a device in its own way; a DeviceInfo can carry one.
    /// </summary>
    public interface ICommunicationHandler
    {
    }
}
