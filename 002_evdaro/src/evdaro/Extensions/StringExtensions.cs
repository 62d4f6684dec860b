using System.Globalization;

namespace evdaro.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    public static bool IsNotNullOrEmpty(this string? value) => !string.IsNullOrEmpty(value);

    /// <summary>
    /// The text with <paramref name="ending"/> appended unless it already ends with it.
    /// </summary>
    public static string WithEnding(this string? value, string ending)
    {
        value ??= "";
        return value.EndsWith(ending, StringComparison.Ordinal) ? value : value + ending;
    }

    /// <summary>
    /// <see cref="string.Format(IFormatProvider, string, object[])"/> in the current culture, with
    /// the text as the format.
    /// </summary>
    public static string Format(this string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);

    /// <summary>
    /// Opens the address in the user's default browser.
    /// </summary>
    public static void StartBrowser(this string url) => ProcessExtensions.StartProcess(url);
}
