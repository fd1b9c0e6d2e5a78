using System;
using ObroDor.Models;

namespace ObroDor;

/// <summary>
/// It enables to connect to NATS server easily without providing servers url, number of servers, options etc.
/// </summary>
public class IstdNatsFactory
{
    /// <summary>
    /// Lazy&lt;T&gt; without a factory creates the instance through the parameterless constructor
    /// on first access to Instance.
    /// </summary>
    private static Lazy<IstdNatsFactory> _instance = new Lazy<IstdNatsFactory>();
    public static IstdNatsFactory Instance => _instance.Value;
    /// <summary>
    /// The scopes here use ports 4222, 4223, 4224, 4225, 4227 and 4229.
    /// </summary>
    public NatsScope LocalScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4222,
            };
        }
    }

    public NatsScope CiScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4223,
            };
        }
    }

    public NatsScope LocalJsScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4224,
            };
        }
    }

    public NatsScope CiJsScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4225,
            };
        }
    }

    public NatsScope JwtScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4227,
            };
        }
    }

    public NatsScope CiMonitoringScope
    {
        get
        {
            return new NatsScope()
            {
                ServerUrl = "127.0.0.1",
                Port = 4229,
            };
        }
    }
}
