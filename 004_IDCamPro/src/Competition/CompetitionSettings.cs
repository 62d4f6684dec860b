using LiteDB;

namespace IDCamPro.Competition;

/// <summary>
/// Settings of a competition.
/// </summary>
public class CompetitionSettings
{
    /// <summary>
    /// LiteDB document key of the settings record.
    /// </summary>
    public ObjectId Id { get; set; }
}
