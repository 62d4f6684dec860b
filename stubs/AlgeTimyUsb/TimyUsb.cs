// Stand-in for the ALGE Timy USB driver library (namespace Alge), written from its callers in
// 001_evdaroCommunication/src/AlgeTimyUsb. Only the members they use exist. There is no USB here:
// Start attaches one simulated unit, which sends the lines of the text file named by the environment
// variable ALGE_TIMY_USB_LINES (when set), answers "DEVNR?" with "DEVNR <serial>" and reports lines
// "HB <time of day>" as heartbeats.

using System.Collections.Concurrent;
using System.Text;

namespace Alge;

public class TimyUsbDevice
{
    public int Id { get; init; }

    public string SerialNumber => Id.ToString("D5");
}

public class DataReceivedEventArgs : EventArgs
{
    public string Data { get; init; } = "";
    public TimyUsbDevice Device { get; init; } = null!;
}

public class DeviceChangedEventArgs : EventArgs
{
    public TimyUsbDevice Device { get; init; } = null!;
}

public class HeartbeatReceivedEventArgs : EventArgs
{
    public string Time { get; init; } = "";
}

public class DeviceNeedsToBeDisconnectedEventArgs : EventArgs
{
}

public class TimyUsb : IDisposable
{
    public const string LinesVariable = "ALGE_TIMY_USB_LINES";

    private readonly List<TimyUsbDevice> _devices = new();
    private readonly BlockingCollection<string> _output = new();
    private readonly StringBuilder _input = new();
    private bool _playing;

    public event EventHandler<DataReceivedEventArgs>? LineReceived;
    public event EventHandler<DataReceivedEventArgs>? RawReceived;
    public event EventHandler<DeviceChangedEventArgs>? DeviceConnected;
    public event EventHandler<DeviceChangedEventArgs>? DeviceDisconnected;
    public event EventHandler<HeartbeatReceivedEventArgs>? HeartbeatReceived;
    public event EventHandler<DeviceNeedsToBeDisconnectedEventArgs>? DeviceNeedsToBeDisconnected;

    public int ConnectedDevicesCount => _devices.Count;

    public IEnumerable<TimyUsbDevice> GetConnectedDevices() => _devices.ToList();

    /// <summary>
    /// Attaches the unit and starts the thread that delivers what it sends.
    /// </summary>
    public void Start()
    {
        var device = new TimyUsbDevice { Id = 1 };
        _devices.Add(device);
        new Thread(() => Deliver(device)) { IsBackground = true, Name = "Timy USB" }.Start();
    }

    public void Stop()
    {
        _output.CompleteAdding();
        _devices.Clear();
    }

    public void Dispose() => Stop();

    public void Send(string text) => SendWithoutCarriageReturn(text + "\r");

    /// <summary>
    /// The unit executes each command at its carriage return. It starts sending once the host has
    /// sent its first command, so no line goes out before anyone listens.
    /// </summary>
    public void SendWithoutCarriageReturn(string text)
    {
        lock (_input)
        {
            var commands = _input.Append(text).ToString().Split('\r');
            _input.Clear().Append(commands[^1]);
            foreach (var command in commands[..^1])
            {
                if (_output.IsAddingCompleted || _devices.Count == 0)
                    return;
                if (command.Trim() == "DEVNR?")
                    _output.Add("DEVNR " + _devices[0].SerialNumber);
                if (_playing)
                    continue;
                _playing = true;
                var file = System.Environment.GetEnvironmentVariable(LinesVariable);
                if (!string.IsNullOrEmpty(file))
                    foreach (var line in File.ReadAllLines(file))
                        _output.Add(line);
            }
        }
    }

    private void Deliver(TimyUsbDevice device)
    {
        foreach (var line in _output.GetConsumingEnumerable())
        {
            if (line.StartsWith("HB "))
                HeartbeatReceived?.Invoke(this, new HeartbeatReceivedEventArgs { Time = line[3..].Trim() });
            else
                LineReceived?.Invoke(this, new DataReceivedEventArgs { Data = line, Device = device });
        }
    }
}
