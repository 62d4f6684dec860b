using System.Text.Json;
using System.Text.Json.Serialization;
using evdaro.Settings;

namespace evdaro.Wpf.Application;

/// <summary>
/// The files of an application: the user-wide settings and the current configuration (JSON,
/// read with the given converters), the documents folder (by default Documents/&lt;appName&gt;)
/// with the competitions, keyboard bindings and the log.
/// </summary>
public class ApplicationHelper<TSettings, TConfig>
    where TSettings : class, ISettingsWithConfig, new()
    where TConfig : class, IConfig, new()
{
    private const string ConfigFilter = "Configuration files (*.json)|*.json";

    private readonly string _appName;
    private global::evdaro.Logging.Logging? _logging;

    /// <param name="args">The command line; its first existing file is loaded as the configuration.</param>
    /// <param name="documentsPath">The folder of all files; null for Documents/&lt;appName&gt;.</param>
    /// <param name="converters">JSON converters for the settings and configuration types.</param>
    /// <param name="createSettings">Makes the settings when there is no file; null for new().</param>
    /// <param name="createConfig">Makes a configuration when there is no file; null for new().</param>
    public ApplicationHelper(string appName, string settingsFileName, string[] args, string? documentsPath, List<JsonConverter> converters, Func<TSettings>? createSettings, Func<TConfig>? createConfig)
    {
        _appName = appName;
        DocumentsPath = documentsPath ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), appName);
        CompetitionsPath = Path.Combine(DocumentsPath, "Competitions");
        Directory.CreateDirectory(CompetitionsPath);

        var options = new JsonSerializerOptions { WriteIndented = true };
        foreach (var converter in converters ?? new List<JsonConverter>())
            options.Converters.Add(converter);

        Settings = new SettingsFile<TSettings>(GetDocumentsFilename(settingsFileName + ".json"), options, createSettings ?? (() => new TSettings()));

        // A configuration named on the command line comes before the one loaded last time.
        var configFilename = args?.FirstOrDefault(File.Exists)
            ?? Settings.Value.LastLoadedConfigFilename
            ?? Path.Combine(DocumentsPath, "Configurations", "Default.json");
        Config = new SettingsFile<TConfig>(configFilename, options, createConfig ?? (() => new TConfig()));
        RememberConfig();
    }

    public SettingsFile<TSettings> Settings { get; }

    public SettingsFile<TConfig> Config { get; }

    public string DocumentsPath { get; }

    public string CompetitionsPath { get; }

    public string KeyboardBindingsFilename => GetDocumentsFilename("KeyboardBindings.json");

    /// <summary>
    /// &lt;CompetitionsPath&gt;/&lt;name&gt;.idc
    /// </summary>
    public string GetCompetitionsFilename(string name) => Path.Combine(CompetitionsPath, name + ".idc");

    public string GetDocumentsFilename(string name) => Path.Combine(DocumentsPath, name);

    /// <summary>
    /// The file in <paramref name="directory"/>, or the one shipped beside the program when the
    /// directory has none.
    /// </summary>
    public string GetFilename(string directory, string name)
    {
        var filename = Path.Combine(directory, name);
        return File.Exists(filename) ? filename : Path.Combine(AppContext.BaseDirectory, name);
    }

    /// <summary>
    /// The application log (one for all calls), written to &lt;DocumentsPath&gt;/&lt;appName&gt;.log.
    /// </summary>
    public global::evdaro.Logging.Logging GetLogging() => _logging ??= new global::evdaro.Logging.Logging(GetDocumentsFilename(_appName + ".log"));

    /// <summary>
    /// Saves the settings and the configuration.
    /// </summary>
    public void Close()
    {
        Settings.Serialize();
        Config.Serialize();
    }

    /// <summary>
    /// Asks for a file and starts a new configuration with its defaults there, after saving the
    /// current one. True when the configuration changed.
    /// </summary>
    public bool PromptForNewConfig()
    {
        var filename = AskForConfigFilename(save: true);
        if (filename == null)
            return false;
        Config.Serialize();
        Config.Filename = filename;
        Config.Reset();
        Config.Serialize();
        RememberConfig();
        return true;
    }

    /// <summary>
    /// Asks for a configuration file and loads it, after saving the current one. A file that
    /// cannot be loaded leaves the current one and its name in place.
    /// </summary>
    public bool PromptForLoadConfig()
    {
        var filename = AskForConfigFilename(save: false);
        if (filename == null)
            return false;
        Config.Serialize();
        var current = Config.Filename;
        Config.Filename = filename;
        try
        {
            Config.Load();
        }
        catch
        {
            Config.Filename = current;
            throw;
        }
        RememberConfig();
        return true;
    }

    /// <summary>
    /// Asks for a file and saves the configuration there; it is kept under the new name.
    /// </summary>
    public bool PromptForSaveConfigAs()
    {
        var filename = AskForConfigFilename(save: true);
        if (filename == null)
            return false;
        Config.Filename = filename;
        Config.Serialize();
        RememberConfig();
        return true;
    }

    private string? AskForConfigFilename(bool save)
    {
        Microsoft.Win32.FileDialog dialog = save ? new Microsoft.Win32.SaveFileDialog() : new Microsoft.Win32.OpenFileDialog();
        dialog.Filter = ConfigFilter;
        dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(Config.Filename));
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    /// <summary>
    /// Puts the current configuration first in the settings' list of loaded ones and saves the
    /// settings.
    /// </summary>
    private void RememberConfig()
    {
        var settings = Settings.Value;
        settings.LastLoadedConfigFilename = Config.Filename;
        settings.LastLoadedConfigFilenames ??= new List<string>();
        settings.LastLoadedConfigFilenames.RemoveAll(f => string.Equals(f, Config.Filename, StringComparison.OrdinalIgnoreCase));
        settings.LastLoadedConfigFilenames.Insert(0, Config.Filename);
        Settings.Serialize();
    }
}
