using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using evdaro.Logging;
using evdaro.Wpf.Themes;

namespace evdaro.Wpf.Extensions;

public static class ApplicationExtensions
{
    private static Mutex? _singleInstanceMutex;
    private static bool _languageSet;

    /// <summary>Merges the theme's resource dictionary into the application's resources, replacing an earlier theme.</summary>
    public static void SetTheme(this System.Windows.Application application, ThemeSettings settings) =>
        ThemeSettings.Merge(application.Resources, ThemeSettings.GetSource(settings.Theme));

    /// <summary>
    /// Uses <paramref name="locale"/> (for example "de-DE"; empty keeps the system's) for texts,
    /// number and date formats, also in WPF bindings. An unknown locale is logged and ignored.
    /// </summary>
    public static void SetLanguage(this System.Windows.Application application, string locale)
    {
        var culture = CultureInfo.CurrentCulture;
        if (!string.IsNullOrWhiteSpace(locale))
        {
            try
            {
                culture = CultureInfo.GetCultureInfo(locale);
            }
            catch (CultureNotFoundException)
            {
                Logging.Logging.Default?.Log(LogTypes.Warning, $"Unknown locale '{locale}'.");
                return;
            }
        }
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
        // the language of WPF elements can be set once per process
        if (!_languageSet)
        {
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            _languageSet = true;
        }
    }

    /// <summary>
    /// False, after telling the user and shutting the application down, when another instance of
    /// the program runs in this session (a named mutex per entry assembly).
    /// </summary>
    public static bool EnsureIsSingleInstance(this System.Windows.Application application)
    {
        var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "evdaro";
        _singleInstanceMutex = new Mutex(true, $@"Local\{name}.SingleInstance", out var createdNew);
        if (createdNew)
            return true;
        _singleInstanceMutex.Dispose();
        _singleInstanceMutex = null;
        MessageBox.Show($"{name} is already running.", name, MessageBoxButton.OK, MessageBoxImage.Information);
        application.Shutdown();
        return false;
    }

    /// <summary>
    /// Logs every unhandled exception; those of the UI thread and fatal ones are also shown, and
    /// the UI thread's are marked handled so the program keeps running.
    /// </summary>
    public static void AttachExceptionHandler(this System.Windows.Application application)
    {
        application.DispatcherUnhandledException += (_, e) =>
        {
            Report(e.Exception, true);
            e.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Report(e.ExceptionObject as Exception, true);
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Report(e.Exception, false);
            e.SetObserved();
        };
    }

    private static void Report(Exception? exception, bool show)
    {
        if (exception == null)
            return;
        Logging.Logging.Default?.Log(exception, "Unhandled exception: " + exception.Message);
        if (show)
            MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
