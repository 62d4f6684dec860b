using System.Diagnostics;

namespace evdaro.Extensions;

public static class ProcessExtensions
{
    /// <summary>
    /// Opens a file, folder or address with the program the system has for it.
    /// </summary>
    public static void StartProcess(string fileName) => Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true })?.Dispose();
}

/// <summary>
/// Filters of the file dialogs.
/// </summary>
public static class FileExtensions
{
    public const string XML = "XML files (*.xml)|*.xml";

    public const string EXCEL = "Excel Worksheet (*.xlsx)|*.xlsx";
}
