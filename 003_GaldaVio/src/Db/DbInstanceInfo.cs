using System;

namespace GaldaVio.Db;

/// <summary>
///     Container for info of a running database instance.
/// </summary>
internal sealed class DbInstanceInfo
{
    /// <summary>
    ///     Name of database instance.
    /// </summary>
    public string InstanceName { get; }
    /// <summary>
    ///     Name of database service.
    /// </summary>
    public string ServiceName { get; }
    /// <summary>
    ///     Edition identification.
    /// </summary>
    public string Edition { get; }
    /// <summary>
    ///     Software version.
    /// </summary>
    public string Version { get; }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="instanceName">Instance name.</param>
    /// <param name="serviceName">Service name.</param>
    /// <param name="edition">Service edition.</param>
    /// <param name="version">Version of running instance.</param>
    public DbInstanceInfo(string instanceName,
                          string serviceName,
                          string edition,
                          string version)
    {
        // All four values are stored as given and cannot change afterwards, because the properties
        // have getters only.
        InstanceName = instanceName;
        ServiceName = serviceName;
        Edition = edition;
        Version = version;
    }
}
