using System;
using System.Collections.Generic;
using GaldaVio.Db;

namespace GaldaVio;

/// <summary>
///     Payload of the Reader's InputDeviceChanged / OutputDeviceChanged events: the device before and after the change.
/// </summary>
public sealed class ReaderDeviceChangedEventArgs : EventArgs
{
    public ReaderDeviceInfo PreviousDevice { get; }

    public ReaderDeviceInfo CurrentDevice { get; }

    public ReaderDeviceChangedEventArgs(ReaderDeviceInfo oldDevice, ReaderDeviceInfo newDevice)
    {
        PreviousDevice = oldDevice;
        CurrentDevice = newDevice;
    }
}

/// <summary>
///     Payload of the SiLive SOAP query complete event: the server's error code and result count.
/// </summary>
public sealed class ReaderSiLiveSoapQueryCompleteEventArgs : EventArgs
{
    public int ErrorCode { get; }

    public int ResultCount { get; }

    public ReaderSiLiveSoapQueryCompleteEventArgs(int errorCode, int resultCount)
    {
        ErrorCode = errorCode;
        ResultCount = resultCount;
    }
}

/// <summary>
///     Payload of the database integrity failure event: the issues the check found.
/// </summary>
public sealed class DatabaseIntegrityFailureEventArgs : EventArgs
{
    public List<DbIntegrityIssue> Items { get; }

    public DatabaseIntegrityFailureEventArgs(IEnumerable<DbIntegrityIssue> items)
    {
        Items = new List<DbIntegrityIssue>(items ?? new DbIntegrityIssue[0]);
    }
}

/// <summary>
///     Payloads of delegates in ReaderDelegates.cs that nothing in this version raises.
/// </summary>
public class DataIoEventArgs : EventArgs
{
}

public sealed class ReaderEventsQueryCompleteEventArgs : EventArgs
{
}

public sealed class SrrDongleConfigReadEventArgs : EventArgs
{
}
