namespace evdaro.Competition;

/// <summary>
/// How many digits of the second a time shows.
/// </summary>
public enum Precision
{
    Seconds
}
