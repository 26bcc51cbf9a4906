using System;
using System.Data;
using GaldaVio;
using GaldaVio.Common;

namespace GaldaVio.Db;

/// <summary>
///     State of the db connection has changed.
/// </summary>
/// <param name="sender">object, which posted the event.</param>
/// <param name="e">Payload arguments of the event.</param>
internal delegate void DbConnectStateChangedEventHandler(object sender, DbConnectionStateEventArgs e);
/// <summary>
///     Postinng another event for any error inside database accessing thread.
/// </summary>
/// <param name="sender">object, which posted the event.</param>
/// <param name="e">Payload arguments of the event.</param>
internal delegate void DbConnectionErrorEventHandler(object sender, DbConnectionErrorEventArgs e);

/// <summary>
///     Payload of a database connection error event.
/// </summary>
internal class DbConnectionErrorEventArgs
{
    private readonly string _message;
    private readonly Exception _exception;

    /// <summary>
    ///     Error message.
    /// </summary>
    public string Message
    {
        get { return _message; }
    }

    /// <summary>
    ///     Exception which caused the error.
    /// </summary>
    public Exception Exception
    {
        get { return _exception; }
    }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="message">Error message.</param>
    public DbConnectionErrorEventArgs(string message)
    {
        // Only the message is set here; Exception stays null, so handlers must check it before
        // use.
        _message = message;
    }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="exception">Exception which caused the error.</param>
    public DbConnectionErrorEventArgs(Exception exception)
    {
        // Only the exception is set here; Message stays null, so handlers must check it before
        // use.
        _exception = exception;
    }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="message">Error message.</param>
    /// <param name="exception">Exception which caused the error.</param>
    public DbConnectionErrorEventArgs(string message, Exception exception)
    {
        _message = message;
        _exception = exception;
    }
}

/// <summary>
///     Payload of a database connection state change event.
/// </summary>
internal class DbConnectionStateEventArgs
{
    /// <summary>
    /// Both fields are fixed at construction, so a handler cannot change the states reported to
    /// other subscribers.
    /// </summary>
    private readonly ConnectionState _connectionState;
    private readonly ConnectionState _previousState;

    /// <summary>
    ///     Current connection state.
    /// </summary>
    public ConnectionState State
    {
        get { return _connectionState; }
    }

    /// <summary>
    ///     Connection state before the change.
    /// </summary>
    public ConnectionState PreviousState
    {
        get { return _previousState; }
    }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="currentState">Current connection state.</param>
    /// <param name="previousState">Connection state before the change.</param>
    public DbConnectionStateEventArgs(ConnectionState currentState, ConnectionState previousState)
    {
        // The parameter order is current state first, then previous state. Swapping the arguments
        // at a call site would report the change backwards.
        _previousState = previousState;
        _connectionState = currentState;
    }
}
