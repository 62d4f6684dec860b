/*
 * Wraps the HTTP API of one timing event so callers get typed results for timing points,
 * transponders, contests, lists, raw times, participant fields, certificates, exporters and
 * webhooks. StartAsync must run first: it builds the HttpClient based at the event's path and the
 * rate-limiting pipeline, and logs in when the online mode is on. Most calls then go through
 * GetAsync or PostAsync. These route the request through ExecutePipelineAsync, append the session
 * as the pw query parameter via GetUrl, and log in again once on a 401 or 440 reply. SessionId is
 * the state these calls share; re-login replaces it for every later request. Exporter status and
 * control use a separate short-lived HttpClient with a bearer token from GetTokenAsync.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.RateLimiting;
using System.Web;
using evdaro.Competition;
using evdaro.Extensions;
using evdaro.Logging;
using Newtonsoft.Json;
using Polly;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace evdaro.RaceResult.WebServer.Event;

/// <summary>
/// Connects one event with its copied client and event settings; equality compares those two
/// settings objects, so two instances for the same account and event are equal even if their
/// sessions differ.
/// </summary>
[Serializable]
public class EventClient : IEquatable<EventClient>, IDisposable
{
    public IRaceResultClientSettings ClientSettings { get; set; }
    public IRaceResultEventSettings EventSettings { get; set; }
    /// <summary>
    /// Session key sent as pw on every request; "0" in offline mode, otherwise the string returned
    /// by the login call, and replaced whenever a 401 or 440 triggers a new login.
    /// </summary>
    public string SessionId { get; set; }

    /// <summary>
    /// Appends the pw parameter with "&amp;" if the URL already has a query, otherwise with "?".
    /// With SessionId "abc", "api/chipfile/get" becomes "api/chipfile/get?pw=abc" and
    /// "api/data/list?listformat=JSON" becomes "api/data/list?listformat=JSON&amp;pw=abc". A null
    /// SessionId in online mode yields an empty pw.
    /// </summary>
    public string GetUrl(string url)
    {
        var pw = (!EventSettings.UseRaceResultOnline ? "0" : SessionId) ?? "";
        if (url.Contains("?"))
            url += "&pw=" + pw;
        else
            url += "?pw=" + pw;

        return url;
    }

    /// <summary>
    /// Created in StartAsync; stays null until then, so GetAsync and PostAsync need StartAsync to
    /// have completed.
    /// </summary>
    private HttpMessageHandler _apiHandler;
    private HttpClient _apiClient;
    /// <summary>
    /// Wraps every GetAsync and PostAsync request, but not the login call or the exporter clients,
    /// which send directly.
    /// </summary>
    private ResiliencePipeline<HttpResponseMessage> _pipeline;
    /// <summary>
    /// Kept so Dispose can release it; it is the same instance handed to the pipeline.
    /// </summary>
    private SlidingWindowRateLimiter _rateLimiter;
    private bool _isDisposed = false;

    /// <summary>
    /// Local time at construction, not refreshed by StartAsync or re-login.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// Formats seconds with a "." decimal separator no matter the current culture, e.g. 3600.5
    /// stays "3600.5" instead of "3600,5".
    /// </summary>
    private IFormatProvider _ciUs = new CultureInfo("en-US");

    private readonly RaceResultClient _clientFactory;

    /// <summary>
    /// Deep copies keep later edits to the caller's settings objects from changing this client or
    /// its equality.
    /// </summary>
    public EventClient(RaceResultClient clientFactory, IRaceResultClientSettings clientSettings, IRaceResultEventSettings eventSettings)
    {
        ClientSettings = clientSettings.DeepCopy();
        EventSettings = eventSettings.DeepCopy();
        _clientFactory = clientFactory;
    }

    /// <summary>
    /// Must be awaited before any request method. The event ID is checked after the handler is
    /// created but before the client is built, so an empty ID throws without a usable client.
    /// </summary>
    public async Task StartAsync()
    {
        _apiHandler = new HttpClientHandler();
        if (EventSettings.EventId.IsNullOrEmpty())
            throw new Exception("Event ID is empty, please select an event first.");
        // The base ends in "/" so relative calls such as "api/timingpoints/get" resolve under the
        // event: with EventId 123 they go to "/_123/api/timingpoints/get". Paths starting with "/"
        // such as the login call resolve from the host root instead.
        _apiClient = new HttpClient(_apiHandler)
        {
            BaseAddress = new Uri(EventSettings.BaseUri, "/_" + EventSettings.EventId + "/")
        };
        
        // One permit per 0.1 s window with a single segment gives at most about ten requests per
        // second for this instance. The queue is unbounded and served oldest first, so bursts are
        // delayed rather than rejected.
        _pipeline = new ResiliencePipelineBuilder<HttpResponseMessage>()
            .AddRateLimiter(_rateLimiter = new SlidingWindowRateLimiter(
                new SlidingWindowRateLimiterOptions
                {
                    PermitLimit = 1,
                    Window = TimeSpan.FromSeconds(0.1),
                    SegmentsPerWindow = 1,
                    AutoReplenishment = true,
                    QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                    QueueLimit = int.MaxValue
                }))
            .Build();
        
        // Offline mode skips the login and uses "0"; online mode throws here if the credentials
        // are missing or the login fails.
        if (EventSettings.UseRaceResultOnline)
            SessionId = await RefreshAuthenticationAsync(_apiClient, ClientSettings, EventSettings);
        else SessionId = "0";
    }

    /// <summary>
    /// Wrapper to catch 401
    /// </summary>
    public async Task<HttpResponseMessage> GetAsync(string requestUri)
    {
        // GetUrl runs inside the lambda, so the current SessionId is read when the request is
        // actually sent, after any queueing in the rate limiter.
        var response = await ExecutePipelineAsync(() => _apiClient!.GetAsync(GetUrl(requestUri)));

            // 401 and 440 both lead to one fresh login and one retry. The retried response is
            // returned as is, even if it fails again, so callers check its status code.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == (HttpStatusCode)440)
            {
                // login again
                SessionId = await RefreshAuthenticationAsync(_apiClient, ClientSettings, EventSettings);

                // The retry reads the new SessionId through GetUrl and passes through the rate
                // limiter again.
                response = await ExecutePipelineAsync(() => _apiClient.GetAsync(GetUrl(requestUri)));
            }


        return response;
    }

    /// <summary>
    /// Wrapper to catch 401
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
    {
        // Same flow as GetAsync; the same content object is passed to the first attempt and to the
        // retry.
        var response = await ExecutePipelineAsync(() => _apiClient!.PostAsync(GetUrl(requestUri), content));

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == (HttpStatusCode)440)
            {
                // login again
                SessionId = await RefreshAuthenticationAsync(_apiClient, ClientSettings, EventSettings);

                response = await ExecutePipelineAsync(() => _apiClient.PostAsync(GetUrl(requestUri), content));
            }


        return response;
    }

    /// <summary>
    /// The request is started inside the pipeline, so the rate limiter delays the sending.
    /// </summary>
    public async Task<HttpResponseMessage> ExecutePipelineAsync(Func<Task<HttpResponseMessage>> send)
    {
        // The cancellation token from the pipeline is not passed to send, so a queued request
        // waits until the rate limiter grants a permit.
        return await _pipeline.ExecuteAsync(async token => { return await send(); });
    }

    /// <summary>
    /// Static and given its own client so it can run from StartAsync and from the retry paths. The
    /// login is posted directly on the client, outside the rate limiter. It returns the session ID
    /// from the response body, or throws.
    /// </summary>
    internal static async Task<string> RefreshAuthenticationAsync(HttpClient apiClient, IRaceResultClientSettings settings, IRaceResultEventSettings eventSettings)
    {
        // Either an API key or both username and password are required. The key takes precedence:
        // when it is set, username and password are not checked at all.
        if (!settings.ApiKey.IsNotNullOrEmpty() && settings.Username.IsNullOrEmpty() && settings.Password.IsNullOrEmpty())
            throw new Exception("Api Key and Username and password are empty, please enter either.");
        else if (!settings.ApiKey.IsNotNullOrEmpty())
        {
            if (settings.Username.IsNullOrEmpty() || settings.Password.IsNullOrEmpty())
                throw new Exception("Username or password is empty, please enter both in File - Settings first.");
        }

        FormUrlEncodedContent content;

        // With an API key only "apikey" is sent. Otherwise user and pw are sent, plus signinas
        // with the linked account ID when it is above 0, or null when it is not.
        if (settings.ApiKey.IsNotNullOrEmpty())
            content = new FormUrlEncodedContent([
                new KeyValuePair<string, string>("apikey", settings.ApiKey)
            ]);
        else
            content = new FormUrlEncodedContent([
                new KeyValuePair<string, string>("user", settings.Username),
                new KeyValuePair<string, string>("pw", settings.Password),
                new KeyValuePair<string, string>("signinas", eventSettings.LinkedAccountId > 0 ? eventSettings.LinkedAccountId.ToString() : null)
            ]);
        

        // The leading "/" targets the host root rather than the event path under BaseAddress.
        var response = await apiClient!.PostAsync("/api/public/login?forceNew=2", content);
        if (response.IsSuccessStatusCode)
        {
            var sessionId = await response.Content.ReadAsStringAsync();

            // A success status can still carry a failed login in the body, detected by the
            // "INCORRECT" prefix, compared case-insensitively.
            if (sessionId.StartsWith("INCORRECT", StringComparison.CurrentCultureIgnoreCase))
                throw new Exception($"Customer ID and password do not match, login failed: {response.StatusCode} {response.ReasonPhrase} {sessionId}");

            Logging.Logging.Default?.Log(LogTypes.None, "Successfully logged into RR12.");
            return sessionId;
        }
        else
        {
            // A 300 reply carries the list of linked accounts as JSON; it is attached to the
            // exception so a caller can offer them for LinkedAccountId.
            if (response.StatusCode == HttpStatusCode.Ambiguous)
            {
                // account is linked
                var accounts = await JsonSerializer.DeserializeAsync<List<AccountModel>>(await response.Content.ReadAsStreamAsync());
                throw new AccountIsLinkedException("Account is linked, please select the linked account in the File - Settings")
                {
                    Accounts = accounts
                };
            }

            // Any other failure status is logged as critical and thrown with status, reason and
            // body text.
            var responseText = await response.Content.ReadAsStringAsync();
            string msg = $"Error logging into Race Results: {response.StatusCode} {response.ReasonPhrase} ({responseText})";

            Logging.Logging.Default?.Log(LogTypes.Critical, $"Not successful logging into RR12: {response.StatusCode} {response.ReasonPhrase} ({responseText})");
            throw new Exception(msg);
        }
    }

    /// <summary>
    /// Parses the chip file as lines of "chip;bib", e.g. "ABC123;42" gives ("ABC123", 42). Lines
    /// without exactly two fields or with a non-integer bib are skipped. A non-success reply yields
    /// an empty list instead of an exception.
    /// </summary>
    public async Task<List<KeyValuePair<string, int>>> GetTransponderMappingsAsync()
    {
        List<KeyValuePair<string, int>> lst = new List<KeyValuePair<string, int>>();

        var response = await GetAsync("api/chipfile/get");
        if (response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStreamAsync();
            using (StreamReader sr = new StreamReader(content))
            {
                while (sr.Peek() >= 0)
                {
                    var line = await sr.ReadLineAsync();
                    var split = line.Split(';');
                    if (split.Length == 2)
                    {
                        int bib;
                        if (int.TryParse(split[1], out bib))
                        {
                            lst.Add(new KeyValuePair<string, int>(split[0], bib));
                        }
                    }
                }
            }
        }

        return lst;
    }
        
    /// <summary>
    /// Builds the same kind of pairs from participant data. Only participants with at least one
    /// transponder are requested, and each one adds up to two pairs, one for each non-empty
    /// transponder field, both with its bib.
    /// </summary>
    public async Task<List<KeyValuePair<string, int>>> GetTransponderMappingsFromCompetitorsAsync()
    {
        List<KeyValuePair<string, int>> lst = new List<KeyValuePair<string, int>>();

        var options = new List<string>();
        options.Add("Bib");
        options.Add("Transponder1");
        options.Add("Transponder2");
        var fields = await GetFieldsAsync(options, filter: "Transponder1<>\"\" OR Transponder2<>\"\"");
        foreach (var field in fields)
        {
            var chip = field.GetString("Transponder1");
            if (!chip.IsNullOrEmpty())
            {
                lst.Add(new KeyValuePair<string, int>(chip, field.Bib));
            }
            chip = field.GetString("Transponder2");
            if (!chip.IsNullOrEmpty())
            {
                lst.Add(new KeyValuePair<string, int>(chip, field.Bib));
            }
        }
            
        return lst;
    }

    /// <summary>
    /// Deserializes the reply into timing point models; any non-success status throws, with a hint
    /// that the event ID may be wrong.
    /// </summary>
    public async Task<List<TimingPointModel>> GetTimingPointsAsync()
    {
        var response = await GetAsync("api/timingpoints/get");

        if (response.IsSuccessStatusCode)
        {
            return await JsonSerializer.DeserializeAsync<List<TimingPointModel>>(await response.Content.ReadAsStreamAsync());
        }

        throw new Exception($"Error fetching timing points from server, maybe event id is wrong: {response.StatusCode} {response.ReasonPhrase}");
    }

    /// <summary>
    /// Posts a JSON array naming one section to the multirequest endpoint and deserializes the
    /// matching property. The body is read before the status check so it can be included in the
    /// error.
    /// </summary>
    public async Task<List<ContestModel>> GetContestsAsync()
    {
        var response = await PostAsync("api/multirequest", new StringContent("[\"Contests\"]", Encoding.UTF8, "text/plain"));
        string content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonConvert.DeserializeObject<ContestMultiRequestModel>(content).Contests;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception fetching contests from server: " + ex.Message, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }
        
    /// <summary>
    /// Same multirequest pattern for list names; each name is wrapped in a ListModel.
    /// </summary>
    public async Task<List<ListModel>> GetListsAsync()
    {
        var response = await PostAsync("api/multirequest", new StringContent("[\"ListNames\"]", Encoding.UTF8, "text/plain"));
        string content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonConvert.DeserializeObject<ListMultiRequestModel>(content).Listnames.Select(l => new ListModel(l)).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Exception fetching list names from server: " + ex.Message, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Same multirequest pattern for certificate names; each name is wrapped in a CertificateModel.
    /// </summary>
    public async Task<List<CertificateModel>> GetCertificatesAsync()
    {
        var response = await PostAsync("api/multirequest", new StringContent("[\"Certificates\"]", Encoding.UTF8, "text/plain"));
        string content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonConvert.DeserializeObject<CertificateMultiRequestModel>(content).Certificates.Select(l => new CertificateModel(l)).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Exception fetching certificate names from server: " + ex.Message, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as EventClient);
    }

    /// <summary>
    /// Compares ClientSettings first and only then EventSettings; each comparison relies on the
    /// settings types' own Equals.
    /// </summary>
    public bool Equals(EventClient obj)
    {
        if (ClientSettings.Equals(obj?.ClientSettings))
            return EventSettings.Equals(obj?.EventSettings);
        else
            return false;
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The HttpClient and the rate limiter are released. Calling Dispose more than once has no
        // further effect.
        _apiClient?.Dispose();
        // _isDisposed is set only after both releases, and the early return above keeps the second
        // call from disposing again.
        _rateLimiter?.Dispose();
        _isDisposed = true;
    }

    /// <summary>
    /// Creates a list on the server in JSON format and deserializes each entry as T. The caller
    /// chooses T to match the list's columns. A null contestId leaves the contest parameter empty.
    /// A non-success reply throws, so a returned result always has IsSuccess true.
    /// </summary>
    public async Task<ListResponse<T>> GetListAsync<T>(string listGroupAndName, int? contestId = null, string filter = null, string selector = null)
    {
        var result = new ListResponse<T>();

        if (filter != null)
        {
            // "|" in the filter is replaced by the form feed character before escaping, e.g. "A|B"
            // becomes "A%0CB". A null filter leaves the filter parameter empty.
            filter = filter.Replace('|', (char)12); // form feed character
#pragma warning disable SYSLIB0013
            filter = Uri.EscapeDataString(filter);
#pragma warning restore SYSLIB0013
        }

        var apiCall = $"api/lists/create?name={Uri.EscapeDataString(listGroupAndName)}&format=JSON&contest={contestId}&filter={filter}&selectorResult={Uri.EscapeDataString(selector ?? "")}";
        var response = await GetAsync(apiCall);

        var content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            var data = JsonSerializer.Deserialize<List<T>>(content);
            result.Entries = data;
            result.IsSuccess = true;
            return result;
        }

        throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
    }

    /// <summary>
    /// Requests the given participant fields as JSON, optionally filtered, and wraps each array
    /// element in a FieldModel together with the field list. The reply must be a JSON array.
    /// </summary>
    public async Task<List<FieldModel>> GetFieldsAsync(IList<string> fields, string? filter)
    {
        var result = new List<FieldModel>();

        // An empty list receives "bib" through Add on the list passed in; empty names are then
        // dropped into a new list.
        if (!fields.Any())
            fields.Add("bib");
        fields = fields.Where(f => !f.IsNullOrEmpty()).ToList();

        // Fields are comma-joined and escaped. For ["Bib","Transponder1"] with no filter the call
        // is "api/data/list?fields=Bib%2CTransponder1&listformat=JSON", and GetUrl then adds
        // "&pw=...".
        var f = Uri.EscapeDataString(string.Join(",", fields.Select(f => f ?? "")));
        var fieldsText = !f.IsNullOrEmpty() ? "fields=" + f + "&" : "";
        var fil = Uri.EscapeDataString(filter ?? "");
        var filterText = !fil.IsNullOrEmpty() ? "filter=" + fil + "&" : "";
        var apiCall = $"api/data/list?{fieldsText}{filterText}listformat=JSON";
        var response = await GetAsync(apiCall);


        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");

        foreach (var element in JsonDocument.Parse(content).RootElement.EnumerateArray())
        {
            var field = new FieldModel(element, fields);
            result.Add(field);
        }

        return result;
    }

    /// <summary>
    /// Saves a single field of one participant with a GET request; name and value are URL-encoded,
    /// and a non-success status throws with the reply body.
    /// </summary>
    public async Task SetFieldAsync(int bib, string fieldName, string fieldValue)
    {
        var response = await GetAsync($"api/part/savevalue?bib={bib}&fieldname={HttpUtility.UrlEncode(fieldName)}&value={HttpUtility.UrlEncode(fieldValue)}");

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Sends all changes in one POST as a JSON array of objects. For example, (5, "Club", "X")
    /// becomes {"Bib":"5","Club":"X"}.
    /// </summary>
    public async Task SetFieldsAsync(List<(int bib, string fieldName, object fieldValue)> values)
    {
        // Every value is sent as a string, including Bib; the serializer escapes names and values.
        var jsonArray = JsonSerializer.Serialize(values.Select(v => new Dictionary<string, string> { ["Bib"] = $"{v.bib}", [v.fieldName] = $"{v.fieldValue}" }));

        // No media type is given, so StringContent's default text/plain type is used.
        var response = await PostAsync("api/part/savefields", new StringContent(jsonArray, Encoding.UTF8));

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Deletes the timing point's raw times from 0 up to 31,536,000 seconds (365 × 24 × 3600). The
    /// contest filter is applied only when contestId is above 0; otherwise the filter is empty.
    /// </summary>
    public async Task DeleteAllTimesAsync(string timingPointName, int? contestId)
    {
        int maxTime = 365 * 24 * 3600; // 1 year
        string filterText = contestId != null && contestId > 0 ? $"[Contest]={contestId.Value}" : "";
        var rdFilter = new RdFilterDto()
        {
            TimingPoint = new string[] { timingPointName },
            MinTime = 0,
            MaxTime = maxTime
        };
        var rdFilterJson = JsonSerializer.Serialize(rdFilter);

        var response = await GetAsync("api/rawdata/delete?rdFilter=" + WebUtility.UrlEncode(rdFilterJson) + "&filter=" + WebUtility.UrlEncode(filterText));

        // Logs the full request URI, including the appended pw value.
        Logging.Logging.Default?.Log(LogTypes.None, "DeleteAllTimesAsync->RR12: " + response.RequestMessage.RequestUri.ToString());

        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Deletes raw times of one bib whose time equals the given time exactly, by setting MinTime
    /// and MaxTime to the same seconds value.
    /// </summary>
    public async Task DeleteTimeAsync(string timingPointName, int bib, Time time)
    {
    
        var rdFilter = new RdFilterDto()
        {
            TimingPoint = new string[] { timingPointName },
            MinTime = time.TotalSeconds,
            MaxTime = time.TotalSeconds
        };
        var rdFilterJson = JsonSerializer.Serialize(rdFilter);
    
        var response = await GetAsync("api/rawdata/delete?rdFilter=" + WebUtility.UrlEncode(rdFilterJson) + "&filter=" + WebUtility.UrlEncode($"Bib={bib}"));
    
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Deletes a single raw data entry by its ID, as returned in RawDataModel.Id.
    /// </summary>
    public async Task DeleteRawData(int rawDataId)
    {
        var response = await GetAsync($"api/rawdata/deleteid?id={rawDataId}");


        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    public async Task SetTimeValidity(int rawDataId, bool isValid)
    {
        // The server's flag means invalid, so the value is negated. For example, isValid = true
        // sends invalid=False.
        var response = await GetAsync($"api/rawdata/setinvalid?id={rawDataId}&invalid={!isValid}");


        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Posts one tab-separated line: timing point, empty field, bib, empty field, seconds. For
    /// example, "Finish", 42, 3600.5 s gives "Finish\t\t42\t\t3600.5".
    /// </summary>
    public async Task AddTimeAsync(string timingPointName, int bib, Time time)
    {
        var ts = time.TotalSeconds.ToString(_ciUs);

        string data = $"{timingPointName}\t\t{bib}\t\t{ts}";

        var response = await PostAsync("api/times/addnew", new StringContent(data));

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Uses the same manual raw data call as AddManualTimeAsync, but always with bib -1.
    /// </summary>
    public async Task AddMarkerAsync(string timingPointName, Time time)
    {
        var ts = time.TotalSeconds.ToString(_ciUs);

        int bib = -1;
        var response = await GetAsync($"api/rawdata/addmanual?TimingPoint={WebUtility.UrlEncode(timingPointName)}&bib={bib}&time={ts}");

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Adds one raw time through a GET request, with the timing point URL-encoded and seconds in
    /// en-US format.
    /// </summary>
    public async Task AddManualTimeAsync(string timingPointName, int bib, Time time)
    {
        var ts = time.TotalSeconds.ToString(_ciUs);

        var response = await GetAsync($"api/rawdata/addmanual?TimingPoint={WebUtility.UrlEncode(timingPointName)}&bib={bib}&time={ts}");

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Builds one line per entry in the same format as AddTimeAsync, ended by Environment.NewLine,
    /// and sends all of them in a single POST. An empty list posts an empty body.
    /// </summary>
    public async Task AddTimesAsync(string timingPointName, List<(int bib, Time time)> times)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var (bib, time) in times)
        {
            sb.AppendLine($"{timingPointName}\t\t{bib}\t\t{time.TotalSeconds.ToString(_ciUs)}");
        }

        string data = sb.ToString();

        var response = await PostAsync("api/times/addnew", new StringContent(data));

        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} ({content})");
        }
    }

    /// <summary>
    /// Fetches raw times of one timing point, limited to a contest when contestId is above 0, and
    /// converts them to RawDataModel.
    /// </summary>
    public async Task<List<RawDataModel>> GetRawDataAsync(string timingPointName, int? contestId)
    {
        List<RawDataModel> lst = new List<RawDataModel>();

        string filterText = contestId != null && contestId > 0 ? $"[Contest]={contestId.Value}" : "";
        var rdFilter = new RdFilterDto()
        {
            TimingPoint = new string[] { timingPointName }
        };
        // Nulls are omitted, so only {"TimingPoint":["Finish"]} is sent and no time bounds apply.
        var rdFilterJson = JsonSerializer.Serialize(rdFilter, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });

        var response = await GetAsync("api/rawdata/get?filter=" + WebUtility.UrlEncode(filterText) + "&rdFilter=" + WebUtility.UrlEncode(rdFilterJson));

        var content = await response.Content.ReadAsStringAsync();
        if (response.IsSuccessStatusCode)
        {
            try
            {
                var rawDataList = JsonSerializer.Deserialize<List<RawDataDto>>(content);
                foreach (var rawData in rawDataList)
                {
                    // Seconds are scaled to ticks and cast to long, so fractions below one tick
                    // are truncated; e.g. 12.5 s becomes 12.5 × TicksPerSecond ticks.
                    Time time = new Time((long)(rawData.Time * Time.TicksPerSecond));
                    var rawDataModel = new RawDataModel()
                    {
                        Bib = rawData.Bib,
                        Time = time,
                        IsValid = !rawData.Invalid,
                        Id = rawData.ID
                    };
                    lst.Add(rawDataModel);
                }
            }
            catch (Exception ex)
            {
                // Deserialization errors are rethrown with the raw body attached to help diagnose
                // format changes.
                throw new Exception(ex.Message + " " + content, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }

        return lst;
    }

    public async Task<List<ExporterModel>> GetExportersAsync()
    {
        // Requests exporter definitions with English texts.
        var response = await GetAsync($"api/exporters/get?lang=en");

        var content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonSerializer.Deserialize<List<ExporterModel>>(content);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " " + content, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Combines exporter definitions from the event API with their live status from the timing
    /// service. The status call uses its own HttpClient at BaseTimingUri, without the rate limiter,
    /// the pw parameter or the 401 retry.
    /// </summary>
    public async Task<List<ExporterAndStatusModel>> GetExportersAndStatusAsync()
    {
        var exporters = (await GetExportersAsync()).Select(c => new ExporterAndStatusModel() { Exporter = c }).ToList();

        TokenModel token = null;
        // A bearer token is fetched only in online mode; offline, the request is sent without an
        // Authorization header.
        if (EventSettings.UseRaceResultOnline)
            token = await GetTokenAsync();


        using (var client = new HttpClient()
        {
            BaseAddress = EventSettings.BaseTimingUri
        })
        {
            if (EventSettings.UseRaceResultOnline)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token?.Token);

                
            var response = await client.GetAsync($"/events/" + EventSettings.EventId + "/exporters");
        
            var content = await response.Content.ReadAsStringAsync();
        
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The status reply maps exporter IDs as strings to status objects. Keys are
                    // matched against Id.ToString(); keys with no known exporter are ignored, and
                    // exporters without a key keep their Status unset.
                    var exps = JsonSerializer.Deserialize<Dictionary<string, ExporterStatusModel>>(content);
                    foreach (var exp in exps)
                    {
                        var exporterModel = exporters.FirstOrDefault(r => r.Exporter.Id.ToString() == exp.Key);

                        if (exporterModel != null)
                            exporterModel.Status = exp.Value;
                    }

                    return exporters;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + " " + content, ex);
                }
            }
            else
            {
                throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
            }
        }
    }

    public async Task<List<WebhookModel>> GetWebhooksAsync()
    {
        var response = await GetAsync($"api/webhooks/get");

        var content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonSerializer.Deserialize<List<WebhookModel>>(content);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " " + content, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }


    /// <summary>
    /// Writes the certificate PDF for one bib to filename, creating or overwriting the file only
    /// when the reply is successful.
    /// </summary>
    public async Task DownloadCertificatePdfAsync(string certificateName, string filename, int bib)
    {
        try
        {
            var response = await GetAsync($"api/certificates/create?name={Uri.EscapeDataString(certificateName)}&bib={bib}");
            if (response.IsSuccessStatusCode)
            {
                using (var outputStream = new FileStream(filename, FileMode.Create))
                {
                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                        await contentStream.CopyToAsync(outputStream);

                    return;
                }
            }
            else
            {
                // The error body is read synchronously through Result before the exception is
                // built.
                var errorMessage = response.Content.ReadAsStringAsync().Result;
                throw new Exception($"Error downloading {certificateName} for bib {bib}: {errorMessage}");
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Error downloading {certificateName} for bib {bib}: {ex.Message}", ex);
        }
    }


    /// <summary>
    /// Exchanges the current session for a token used by the exporter calls. An absolute URL is
    /// passed, so HttpClient ignores BaseAddress. GetUrl still appends "&amp;pw=...", and the call
    /// goes through the rate limiter and the 401 retry like any other GetAsync.
    /// </summary>
    public async Task<TokenModel> GetTokenAsync()
    {
        var response = await GetAsync("https://events.raceresult.com/api/public/tokenfromsession?sessid=" + SessionId);

        var content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return JsonSerializer.Deserialize<TokenModel>(content);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " " + content, ex);
            }
        }
        else
        {
            throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {content}");
        }
    }

    /// <summary>
    /// Starts the exporter when connect is true and stops it otherwise. On success it returns a
    /// fresh combined list, which fetches the definitions and a new token again.
    /// </summary>
    public async Task<List<ExporterAndStatusModel>> ControlExporterAsync(int exporterId, bool connect)
    {
        TokenModel token = null;
        if (EventSettings.UseRaceResultOnline)
            token = await GetTokenAsync();

        using (var client = new HttpClient()
        {
            BaseAddress = EventSettings.BaseTimingUri
        })
        {
            if (EventSettings.UseRaceResultOnline)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token?.Token);

            var response = await client.GetAsync($"/events/" + EventSettings.EventId + "/exporters/" + exporterId + "/" + (connect ? "start" : "stop"));
            
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    return await GetExportersAndStatusAsync();
                }
                catch (Exception ex)
                {
                    // Errors from the follow-up status fetch are wrapped together with the body of
                    // the start or stop reply.
                    throw new Exception(ex.Message + " " + responseString, ex);
                }
            }
            else
            {
                throw new Exception($"{response.StatusCode} {response.ReasonPhrase} {responseString}");
            }
        }
    }

    /// <summary>
    /// Raw data filter serialized as JSON into the rdFilter query parameter; TimingPoint is a list
    /// of names, MinTime and MaxTime are seconds.
    /// </summary>
    [Serializable]
    public class RdFilterDto
    {
        public string[]? TimingPoint { get; set; }
        /// <summary>
        /// Nullable so that serializing with WhenWritingNull, as in GetRawDataAsync, leaves out
        /// unset bounds.
        /// </summary>
        public decimal? MinTime { get; set; }
        public decimal? MaxTime { get; set; }
    }

}
