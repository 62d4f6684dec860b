namespace evdaro.RaceResult.WebServer;

/// <summary>
/// The credentials for the RaceResult web API: an API key, or a user name and password.
/// </summary>
public interface IRaceResultClientSettings : IEquatable<IRaceResultClientSettings>
{
    string ApiKey { get; set; }
    string Username { get; set; }
    string Password { get; set; }

    public static bool Equals(IRaceResultClientSettings? x, IRaceResultClientSettings? y)
    {
        return x?.ApiKey == y?.ApiKey && x?.Username == y?.Username && x?.Password == y?.Password;
    }
}
