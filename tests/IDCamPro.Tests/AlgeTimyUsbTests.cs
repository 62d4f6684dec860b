/*
 * Tests the Alge Timy USB timing class in two ways. One test feeds a whole session of unit lines
 * through Connect and checks the impulses, heartbeat, raw lines and connection states it raises.
 * The other calls the class's private line handler through reflection, once per Timy program and
 * printed line, and checks which event, if any, comes out.
 */
using System.Globalization;
using System.Reflection;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using AlgeTimyUsbTiming = evdaro.Communication.AlgeTimyUsb.AlgeTimyUsb;

namespace IDCamPro.Tests;

public class AlgeTimyUsbTests
{
    [Fact]
    public void ConnectTurnsTheUnitsLinesIntoImpulsesTaggedWithItsSerial()
    {
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, [
            " 0007 C0  10:00:00.1234 00",
            " 0007 c0  10:00:00.2234 00",
            "HB 10:00:01.0000",
            "DEVNR 4711",
            " 0007 C1  10:00:12.3456 00",
            " 0007 RT       12.2222 00"]);
        // The unit's lines go into a temporary file, and that file's path goes into
        // ALGE_TIMY_USB_LINES before the timing object is made.
        Environment.SetEnvironmentVariable("ALGE_TIMY_USB_LINES", file);
        var timy = new AlgeTimyUsbTiming(new AlgeTimyUsbTimingSettings { Program = TimyUsbPrograms.Alge_TimyPcTimer });
        var impulses = new List<string>();
        var lines = new List<string>();
        var states = new List<ConnectionState>();
        var heartbeat = new TaskCompletionSource<string>();
        var lastLine = new TaskCompletionSource<bool>();
        timy.ImpulseReceived += (_, e) => impulses.Add($"{e.Channel} {e.Bib} {e.Timestamp} {e.FlankeIsReleased} {e.Source}");
        timy.HeartbeatReceived += (_, e) => heartbeat.TrySetResult(e.Time.ToString());
        timy.ConnectionStateChanged += (_, e) => states.Add(e.NewState);
        timy.LineReceived += (_, e) =>
        {
            lines.Add(e.Line);
            // The RT line is the file's last, so once it is raised the test can disconnect and
            // check what was collected.
            if (e.Line.Contains(" RT "))
                lastLine.TrySetResult(true);
        };

        timy.Connect();
        lastLine.Wait();
        timy.Disconnect();
        File.Delete(file);

        // Lowercase c0 comes out released and uppercase pressed; impulses carry serial 00001 until
        // the DEVNR 4711 line, then 4711; under the PC-timer program the RT line gives no impulse.
        Assert.Equal(["C0 7 10:00:00.1234 False 00001", "C0 7 10:00:00.2234 True 00001", "C1 7 10:00:12.3456 False 4711"], impulses);
        // The first line raised reports serial 00001, and six lines are raised in all.
        Assert.Equal("DEVNR 00001", lines[0]);
        Assert.Equal(6, lines.Count);
        Assert.Equal("10:00:01.0000", heartbeat.Wait());
        Assert.Equal([ConnectionState.Connecting, ConnectionState.Connected, ConnectionState.Disconnected], states);
    }

    /// <summary>
    /// Each row gives a program, one printed line and the event it should raise, or empty when
    /// none; for example, the stopwatch turns RT 1:02.34 into a runtime of 00:01:02.3400, and only
    /// the backup program reads 45,678 as a speed.
    /// </summary>
    [Theory]
    [InlineData(TimyUsbPrograms.Alge_TimyPcTimer, " 0012 C1M 12:34:56.7890 00", "Impulse C1M 12 12:34:56.7890 pressed")]
    [InlineData(TimyUsbPrograms.Alge_TimyPcTimer, " 0012 RT      1:02.34 00", "")]
    [InlineData(TimyUsbPrograms.Alge_TimyStopwatch, " 0012 RT      1:02.34 00", "Runtime RT 12 00:01:02.3400")]
    [InlineData(TimyUsbPrograms.Alge_TimyStopwatch, " 0012 TT   1:00:02.34 00", "Totaltime TT 12 01:00:02.3400")]
    [InlineData(TimyUsbPrograms.Alge_TimyStopwatch, " 0012 SP     45.678 km/h", "")]
    [InlineData(TimyUsbPrograms.Alge_TimyBackup, " 0012 SP     45,678 km/h", "Speed SP 12 45.678")]
    [InlineData(TimyUsbPrograms.Alge_TimyBackup, " 0012 C1  12:xx:56.78 00", "")]
    [InlineData(TimyUsbPrograms.Alge_TimyBackup, "DEVNR 4711", "")]
    public void EachProgramParsesTheLinesItsTimyPrints(TimyUsbPrograms program, string line, string expected)
    {
        var timy = new AlgeTimyUsbTiming(new AlgeTimyUsbTimingSettings { Program = program });
        var seen = "";
        timy.ImpulseReceived += (_, e) => seen = $"Impulse {e.Channel} {e.Bib} {e.Timestamp} {(e.FlankeIsReleased ? "released" : "pressed")}";
        timy.RuntimeReceived += (_, e) => seen = $"Runtime {e.Channel} {e.Bib} {e.Runtime}";
        timy.TotaltimeReceived += (_, e) => seen = $"Totaltime {e.Channel} {e.Bib} {e.Totaltime}";
        // Invariant culture, so the speed prints with a point whatever the machine's culture.
        timy.SpeedReceived += (_, e) => seen = string.Create(CultureInfo.InvariantCulture, $"Speed {e.Channel} {e.Bib} {e.Speed}");

        // The driver's line event (its assembly is resolved at run time), as the driver raises it.
        var handler = typeof(AlgeTimyUsbTiming).GetMethod("timyUsb_LineReceived", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // The argument type is taken from the handler's second parameter, so the test needs no
        // reference to the driver's assembly.
        var args = Activator.CreateInstance(handler.GetParameters()[1].ParameterType)!;
        args.GetType().GetProperty("Data")!.SetValue(args, line);
        handler.Invoke(timy, [null, args]);

        Assert.Equal(expected, seen);
    }
}
