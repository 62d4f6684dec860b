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
}
