// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using System.Reflection;
using System.Text;
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Webservices.Provider;

/// <summary>Builds the dispatcher for the <see cref="ResourceMethodAttribute"/> methods of a service instance.</summary>
public sealed class ServiceResourceBuilder(object instance) : IHandlerBuilder
{
    public IHandler Build() => new ServiceResourceRouter(instance);
}

/// <summary>
/// Dispatches a request to the service method whose <see cref="ResourceMethodAttribute"/> matches the HTTP method
/// and the remaining path. Parameters: <see cref="IRequest"/> gets the request, any other type is read from the
/// JSON body. A string result is sent as text/plain (200), void as 204; exceptions give 500.
/// </summary>
public sealed class ServiceResourceRouter : IHandler
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly object _instance;
    private readonly List<(RequestMethod Method, string[] Path, MethodInfo Target)> _routes = [];

    public ServiceResourceRouter(object instance)
    {
        _instance = instance ?? throw new ArgumentNullException(nameof(instance));
        foreach (var method in instance.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = method.GetCustomAttribute<ResourceMethodAttribute>();
            if (attribute is null)
                continue;
            _routes.Add((attribute.Method, Split(attribute.Path), method));
        }
    }

    public HandlerResponse? Handle(IRequest request, RequestMethod method, IReadOnlyList<string> segments)
    {
        var route = _routes.FirstOrDefault(r => r.Method == method && r.Path.SequenceEqual(segments, StringComparer.Ordinal));
        if (route.Target is null)
            return null;

        object?[] arguments;
        try
        {
            arguments = route.Target.GetParameters().Select(p => Bind(p, request)).ToArray();
        }
        catch (JsonException e)
        {
            return Text(400, "Bad Request: " + e.Message);
        }

        object? result;
        try
        {
            result = route.Target.Invoke(_instance, arguments);
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            return Text(500, "Internal Server Error: " + e.InnerException.Message);
        }
        catch (Exception e)
        {
            return Text(500, "Internal Server Error: " + e.Message);
        }

        if (route.Target.ReturnType == typeof(void) || result is null)
            return new HandlerResponse(204);
        return Text(200, (string)result);
    }

    private static object? Bind(ParameterInfo parameter, IRequest request)
    {
        if (parameter.ParameterType == typeof(IRequest))
            return request;

        var body = request.Content;
        if (body is null || body.Length == 0)
            return null;

        body.Position = 0;
        try
        {
            return JsonSerializer.Deserialize(body, parameter.ParameterType, JsonOptions);
        }
        finally
        {
            body.Position = 0;
        }
    }

    private static HandlerResponse Text(int status, string text)
        => new(status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));

    private static string[] Split(string path)
        => path.Split('/', StringSplitOptions.RemoveEmptyEntries);
}
