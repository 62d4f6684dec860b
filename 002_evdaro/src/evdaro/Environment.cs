using System.Runtime.InteropServices;

namespace evdaro;

/// <summary>
/// Facts about the machine and process, and keeping the system awake while the program runs.
/// </summary>
public static class Environment
{
    /// <summary>
    /// True in a 64-bit process, which loads the x64 builds of native libraries.
    /// </summary>
    public static bool IsX64 => System.Environment.Is64BitProcess;

    public static bool IsOsArm => RuntimeInformation.OSArchitecture is Architecture.Arm or Architecture.Arm64;

    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;

    /// <summary>
    /// Keeps Windows from going to sleep while the calling thread (the UI thread) runs; elsewhere it
    /// does nothing.
    /// </summary>
    public static void PreventSystemToSleep()
    {
        if (OperatingSystem.IsWindows())
            SetThreadExecutionState(EsContinuous | EsSystemRequired);
    }

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);
}
