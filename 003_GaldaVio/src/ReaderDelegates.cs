using GaldaVio.Communication;

namespace GaldaVio;

/// <summary>
///     Data input / output event.
/// </summary>
public delegate void DataIoEventHandler(object sender, DataIoEventArgs e);

// DataReadCompletedEventHandler (reading of data has completed) is built once, in 002 Communication/Events.cs.

/// <summary>
///     Database integrity check has detected failures.
/// </summary>
public delegate void DatabaseIntegrityFailureEventHandler(object sender, DatabaseIntegrityFailureEventArgs e);

/// <summary>
///     Device configuration has been read.
/// </summary>
public delegate void DeviceConfigurationReadEventHandler(object sender, GaldaVio.Communication.StationConfigurationEventArgs e);

/// <summary>
///     Execution of an instruction has completed.
/// </summary>
internal delegate void InstructionCompleteEventHandler(object sender, InstructionEventArgs e);

/// <summary>
///     Reader device has changed.
/// </summary>
public delegate void ReaderDeviceChangedEventHandler(object sender, ReaderDeviceChangedEventArgs e);

/// <summary>
///     State of reader device has changed.
/// </summary>
public delegate void ReaderDeviceStateChangedEventHandler(object sender, ReaderDeviceStateChangedEventArgs e);

/// <summary>
///     Query of events has completed.
/// </summary>
public delegate void ReaderEventsQueryCompleteEventHandler(object sender, ReaderEventsQueryCompleteEventArgs e);

/// <summary>
///     Query of events has failed.
/// </summary>
public delegate void ReaderEventsQueryErrorEventHandler(object sender, GaldaVio.Common.FileLoggerEventArgs e);

/// <summary>
///     Query of SiLive SOAP service has completed.
/// </summary>
public delegate void ReaderSiLiveSoapQueryCompleteEventHandler(object sender, ReaderSiLiveSoapQueryCompleteEventArgs e);

/// <summary>
///     SRR dongle configuration has been read.
/// </summary>
public delegate void SrrDongleConfigReadEventHandler(object sender, SrrDongleConfigReadEventArgs e);

/// <summary>
///     UDP client has received data.
/// </summary>
public delegate void UdpClientDataReceivedEventHandler(object sender, UdpClientDataReceivedEventArgs e);

/// <summary>
///     USB device has received data.
/// </summary>
internal delegate void UsbDataReceivedEventHandler(object sender, byte deviceIndex, DataEventArgs e);
