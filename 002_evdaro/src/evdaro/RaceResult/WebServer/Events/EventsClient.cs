/*
 * Manages an authenticated session against the event server's public API. StartAsync must run
 * first: it creates the HttpClient from EventSettings.BaseUri and stores the session id that
 * GetEventsAsync and GetUserInfoAsync add to every query string. Before that call, _httpClient is
 * null. The static GetLinkedAccountsAsync needs no session: it posts the login form on its own
 * short-lived client to find out whether an account must be chosen. Dispose releases the session's
 * client.
 */
#pragma warning disable CS8618, CS0649, CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Headers;
using System.Web;
using Newtonsoft.Json.Linq;
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.RaceResult.WebServer.Event;

namespace evdaro.RaceResult.WebServer.Events
{
	[Serializable]
	public class EventsClient : IDisposable
	{
		private readonly RaceResultClient _clientFactory;
		private HttpClient _httpClient;
		private string _sessionId;
		private bool _isDisposed = false;

		public IRaceResultClientSettings ClientSettings { get; }
		public IRaceResultEventSettings EventSettings { get; }

		public EventsClient(RaceResultClient clientFactory, IRaceResultClientSettings clientSettings, IRaceResultEventSettings eventSettings)
		{
			_clientFactory = clientFactory;
			ClientSettings = clientSettings.DeepCopy();
			EventSettings = eventSettings.DeepCopy();
		}

		public async Task StartAsync()
		{
			_httpClient = new HttpClient { BaseAddress = EventSettings.BaseUri };
			// Authentication is delegated to EventClient; the returned id is kept for all later
			// requests on this instance.
			_sessionId = await EventClient.RefreshAuthenticationAsync(_httpClient, ClientSettings, EventSettings);
		}

		public async Task<List<EventModel>> GetEventsAsync()
		{
			try
			{
				var response = await _httpClient.GetAsync("api/public/eventlist?lang=en&AddSettings=EventName,EventDate&sessid=" + _sessionId);
				if (response.IsSuccessStatusCode)
				{
					// The second OrderBy replaces the first ordering, so the list ends up sorted
					// by date, newest first. Because null compares lowest, events without a date
					// come last.
					return JsonSerializer.Deserialize<List<EventModel>>(await response.Content.ReadAsStringAsync()).OrderBy(r => !r.Date.HasValue).OrderByDescending(r => r.Date).ToList();
				}
				else
				{
					// A failed status is logged here and then logged again by the catch below
					// before the exception reaches the caller.
					var message = $"Error loading events from server: {response.StatusCode} {response.ReasonPhrase}";
					Logging.Logging.Default?.Log(LogTypes.Error, message);
					throw new Exception(message);
				}
			}
			catch (Exception exc)
			{
				Logging.Logging.Default?.Log(exc, "Exception loading events from server: " + exc.Message);
				throw;
			}
		}

		public async Task<UserInfoModel> GetUserInfoAsync()
		{
			try
			{
				var response = await _httpClient.GetAsync("api/public/userinfo?sessid=" + _sessionId);
				if (response.IsSuccessStatusCode)
				{
					// Success returns the deserialized model directly; any other status throws
					// after logging.
					return JsonSerializer.Deserialize<UserInfoModel>(await response.Content.ReadAsStringAsync());
				}
				else
				{
					var message = $"Error loading user info from server: {response.StatusCode} {response.ReasonPhrase}";
					Logging.Logging.Default?.Log(LogTypes.Error, message);
					throw new Exception(message);
				}
			}
			catch (Exception exc)
			{
				Logging.Logging.Default?.Log(exc, "Exception loading events from server: " + exc.Message);
				throw;
			}
		}

		public static async Task<List<AccountModel>> GetLinkedAccountsAsync(IRaceResultClientSettings clientSettings, IRaceResultEventSettings eventSettings)
		{
			// Use the HTTP POST request to log in with the content-type application/x-www-form-urlencoded:
			using var client = new HttpClient();
			client.BaseAddress = eventSettings.BaseUri;

			// An API key takes precedence. Without one, both username and password are required,
			// and the first check gives a separate message when both are missing.
			var hasApikey = clientSettings.ApiKey.IsNotNullOrEmpty();
			if (!hasApikey)
			{
				if (clientSettings.Username.IsNullOrEmpty() && clientSettings.Password.IsNullOrEmpty())
				{
					throw new Exception("Api Key and Username and password are empty, please enter either.");
				}
			}
			if (!hasApikey)
			{
				if (clientSettings.Username.IsNullOrEmpty() || clientSettings.Password.IsNullOrEmpty())
				{
					throw new Exception("Username or password is empty, please enter both in File - Settings first.");
				}
			}

			FormUrlEncodedContent content = null;
			if (hasApikey)
			{
				content = new FormUrlEncodedContent(new[]
				{
				new KeyValuePair<string, string>("apikey", clientSettings.ApiKey)
			});
			}
			else
			{
				content = new FormUrlEncodedContent(new[]
				{
				new KeyValuePair<string, string>("user", clientSettings.Username),
				new KeyValuePair<string, string>("pw", clientSettings.Password),
			});
			}

			// The leading slash makes this path resolve from the host root, whereas the other
			// requests resolve relative to BaseUri.
			using var response = await client.PostAsync("/api/public/login?forceNew=2", content);
			// When we need to supply account name
			if (response.IsSuccessStatusCode) 
			{
				// Null means the login needed no account choice. Callers must tell null apart from
				// a list.
				return null;
			}
			else if (response.StatusCode == System.Net.HttpStatusCode.Ambiguous)
			{
				return await JsonSerializer.DeserializeAsync<List<AccountModel>>(await response.Content.ReadAsStreamAsync());
			}
			else
			{
				var responseMsg = await response.Content.ReadAsStringAsync();
				var message = $"Error logging into Race Results: {response.StatusCode} {response.ReasonPhrase} ({responseMsg})";
				Logging.Logging.Default?.Log(LogTypes.Warning, $"Not successful logging into RR12: {response.StatusCode} {response.ReasonPhrase} ({responseMsg})");
				throw new Exception(message);
			}
		}

		public void Dispose()
		{
			// Repeated calls do nothing after the first.
			if (_isDisposed)
			{
				return;
			}

			_httpClient?.Dispose();
			_isDisposed = true;
		}
	}
}
#pragma warning disable
