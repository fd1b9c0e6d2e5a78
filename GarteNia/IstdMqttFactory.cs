namespace GarteNia;

using GarteNia.Enums;
using System;

/// <summary>
///     Mqtt factory.
///     Use a singleton instance to build your new mqtt services.
/// </summary>
public class IstdMqttFactory
{
    #region Attributes
    private static readonly Lazy<IstdMqttFactory> _instance = new();
    #endregion

    #region Properties
    /// <summary>
    ///     Mqtt factory singleton instance.
    /// </summary>
    /// <remarks>
    ///     Usage: IstdMqttFactory.Instance.Xxx(...)
    /// </remarks>
    public static IstdMqttFactory Instance => _instance.Value;

    /// <summary>
    ///     Client connection configuration to an MQTT service installed (without authentication), on the local machine.
    /// </summary>
    public MqttScope LocalScope => new()
    {
        ConnectionType = ConnectionType.Tcp,
        Port = 1883,
        ServerUrl = "127.0.0.1"
    };

    /// <summary>
    ///     Client connection configuration to an MQTT service installed (with authentication), on the local machine.
    /// </summary>
    public MqttScope LocalAuthScope => new()
    {
        ConnectionType = ConnectionType.Tcp,
        Port = 10883,
        ServerUrl = "127.0.0.1"
    };

    /// <summary>
    ///     Client connection configuration to the unauthenticated CI MQTT service, on the local machine.
    /// </summary>
    public MqttScope CiScope => new()
    {
        ConnectionType = ConnectionType.Tcp,
        Port = 1884,
        ServerUrl = "127.0.0.1"
    };

    /// <summary>
    ///     Client connection configuration to the authenticated CI MQTT service, on the local machine.
    /// </summary>
    public MqttScope CiAuthScope => new()
    {
        ConnectionType = ConnectionType.Tcp,
        Port = 10884,
        ServerUrl = "127.0.0.1"
    };
    #endregion
}
