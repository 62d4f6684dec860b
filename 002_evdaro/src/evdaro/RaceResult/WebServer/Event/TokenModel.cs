/*
 * Token response mapped from snake_case JSON keys: access token, token type, refresh token and
 * expiry. The expiry must be a date-time string that System.Text.Json can read as a
 * DateTimeOffset.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class TokenModel
{
	private string token;
	private string tokenType;
	private string refreshToken;
	private DateTimeOffset expires;

	[JsonPropertyName("access_token")]
	public string Token { get => token; set => token = value; }

	[JsonPropertyName("token_type")]
	public string TokenType { get => tokenType; set => tokenType = value; }

	[JsonPropertyName("refresh_token")]
	public string RefreshToken { get => refreshToken; set => refreshToken = value; }

	[JsonPropertyName("expiry")]
	public DateTimeOffset ExpiresAt { get => expires; set => expires = value; }
}
