using System.Globalization;

namespace evdaro.Competition;

/// <summary>
/// A bib as it was typed or received, with its number when the text is a whole number.
/// </summary>
public class Bib
{
    public string OriginalBibString { get; }

    public int BibInteger { get; }

    public bool WasParsedSuccessfully { get; }

    private Bib(string text)
    {
        OriginalBibString = text;
        WasParsedSuccessfully = int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var number);
        BibInteger = number;
    }

    public static Bib FromString(string? text) => new Bib(text ?? "");

    public override string ToString() => OriginalBibString;
}
