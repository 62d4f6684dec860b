namespace evdaro.Licensing.Xml;

/// <summary>
/// A feature of a licence file.
/// </summary>
public class FeatureInfo
{
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public bool IsExpired { get; set; }
    /// <summary>The feature's data as UTF-8 text; null when it has none.</summary>
    public string? Data { get; set; }
}
