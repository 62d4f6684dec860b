namespace evdaro.Competition;

/// <summary>
/// How many digits of the second a time shows; the value is the number of digits.
/// </summary>
public enum Precision
{
    Seconds,
    Tenths,
    Hundredths,
    Thousandths,
    TenThousandths
}
