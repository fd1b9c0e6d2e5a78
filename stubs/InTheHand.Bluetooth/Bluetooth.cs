// Stand-in for the InTheHand.BluetoothLE package (32feet, not served here), with the members the provisioning files
// call: the phone's Bluetooth, its device picker, and the GATT client (services, characteristics, their user
// descriptions, read and write). The phone here has no radio: the devices in range are objects in this process
// (Esp32Gateway), whose characteristics answer what is written to them.
namespace InTheHand.Bluetooth;

public static class Bluetooth
{
    /// <summary>
    /// Stand-in only: whether the phone's Bluetooth is on and the app may use it.
    /// </summary>
    public static bool IsAvailable { get; set; } = true;

    /// <summary>
    /// Stand-in only: the devices in range of the phone.
    /// </summary>
    public static List<BluetoothDevice> DevicesInRange { get; } = [];

    /// <summary>
    /// Stand-in only: the user's choice in the system's device picker, among the devices in range; null when the user
    /// leaves the picker without one. The first device unless set.
    /// </summary>
    public static Func<IReadOnlyList<BluetoothDevice>, BluetoothDevice?> ChooseDevice { get; set; } = devices => devices.FirstOrDefault();

    public static Task<bool> GetAvailabilityAsync() => Task.FromResult(IsAvailable);

    /// <summary>
    /// Shows the system's device picker; the device chosen, or null.
    /// </summary>
    public static Task<BluetoothDevice?> RequestDeviceAsync()
    {
        return Task.FromResult(IsAvailable ? ChooseDevice(DevicesInRange.ToList()) : null);
    }
}

/// <summary>
/// A Bluetooth UUID: a GUID, or a 16-bit id of the Bluetooth SIG on the Bluetooth base UUID.
/// </summary>
public readonly record struct BluetoothUuid(Guid Value)
{
    public static implicit operator BluetoothUuid(Guid uuid) => new(uuid);

    public static implicit operator BluetoothUuid(ushort shortId) => new(new Guid(shortId, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB));

    public override string ToString() => Value.ToString();
}

public class BluetoothDevice
{
    /// <summary>
    /// Stand-in only: a device with its name; its GATT services are added by it.
    /// </summary>
    protected BluetoothDevice(string name)
    {
        Name = name;
        Gatt = new RemoteGattServer(this);
    }

    public string Name { get; }

    public RemoteGattServer Gatt { get; }

    /// <summary>
    /// Stand-in only: adds a GATT service to the device.
    /// </summary>
    protected void AddService(GattService service)
    {
        service.Device = this;
        Gatt.Services.Add(service);
    }

    /// <summary>
    /// Stand-in only: the device's side of a GATT connection opened or closed.
    /// </summary>
    protected internal virtual void OnConnectionChanged(bool connected)
    {
    }
}

public sealed class RemoteGattServer
{
    internal RemoteGattServer(BluetoothDevice device)
    {
        Device = device;
    }

    public BluetoothDevice Device { get; }

    public bool IsConnected { get; private set; }

    internal List<GattService> Services { get; } = [];

    /// <summary>
    /// Connects when the device is in range; else the connection never comes.
    /// </summary>
    public Task ConnectAsync()
    {
        if (!IsConnected && Bluetooth.DevicesInRange.Contains(Device))
        {
            IsConnected = true;
            Device.OnConnectionChanged(true);
        }

        return Task.CompletedTask;
    }

    public void Disconnect()
    {
        if (IsConnected)
        {
            IsConnected = false;
            Device.OnConnectionChanged(false);
        }
    }

    public Task<List<GattService>> GetPrimaryServicesAsync(BluetoothUuid? service = null)
    {
        ThrowIfNotConnected();
        return Task.FromResult(Services.Where(s => service == null || s.Uuid == service).ToList());
    }

    internal void ThrowIfNotConnected()
    {
        if (!IsConnected)
        {
            throw new InvalidOperationException($"{Device.Name}: GATT server not connected");
        }
    }
}

public sealed class GattService
{
    private readonly GattCharacteristic[] _characteristics;

    public GattService(BluetoothUuid uuid, params GattCharacteristic[] characteristics)
    {
        Uuid = uuid;
        _characteristics = characteristics;
        foreach (var characteristic in characteristics)
        {
            characteristic.Service = this;
        }
    }

    internal BluetoothDevice Device { get; set; } = null!;

    public BluetoothUuid Uuid { get; }

    public Task<IReadOnlyList<GattCharacteristic>> GetCharacteristicsAsync()
    {
        Device.Gatt.ThrowIfNotConnected();
        return Task.FromResult<IReadOnlyList<GattCharacteristic>>(_characteristics);
    }
}

public sealed class GattCharacteristic(string userDescription, Func<byte[], byte[]> onWrite)
{
    private byte[] _value = [];

    internal GattService Service { get; set; } = null!;

    /// <summary>
    /// The Characteristic User Description descriptor (0x2901), the only descriptor here.
    /// </summary>
    public Task<GattDescriptor?> GetDescriptorAsync(BluetoothUuid descriptor)
    {
        return Task.FromResult(descriptor == (BluetoothUuid)(ushort)0x2901 ? new GattDescriptor(System.Text.Encoding.UTF8.GetBytes(userDescription)) : null);
    }

    public Task<byte[]> ReadValueAsync()
    {
        Service.Device.Gatt.ThrowIfNotConnected();
        return Task.FromResult(_value);
    }

    public Task WriteValueWithResponseAsync(byte[] value)
    {
        ArgumentNullException.ThrowIfNull(value);
        if (value.Length > 512)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "A GATT value holds 512 bytes at most");
        }

        Service.Device.Gatt.ThrowIfNotConnected();
        _value = onWrite(value);
        return Task.CompletedTask;
    }
}

public sealed class GattDescriptor(byte[] value)
{
    public Task<byte[]> ReadValueAsync() => Task.FromResult(value);
}
