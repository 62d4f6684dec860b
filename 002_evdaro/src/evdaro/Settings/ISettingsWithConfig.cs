namespace evdaro.Settings;

/// <summary>
/// User-wide settings that remember which configuration files were loaded, the last one first.
/// </summary>
public interface ISettingsWithConfig
{
    string LastLoadedConfigFilename { get; set; }

    List<string> LastLoadedConfigFilenames { get; set; }
}

/// <summary>
/// A configuration (one per event or setup), kept in its own file apart from the user-wide settings.
/// </summary>
public interface IConfig
{
}
