using System.Reflection;

namespace evdaro.Communication.Timing;

internal static class TypeScan
{
    /// <summary>
    /// The concrete types in the assemblies that are a <typeparamref name="T"/>.
    /// </summary>
    public static List<Type> GetConcreteTypes<T>(Assembly[] assemblies) =>
        assemblies.SelectMany(GetLoadableTypes)
                  .Where(t => typeof(T).IsAssignableFrom(t) && t is { IsAbstract: false, IsInterface: false })
                  .Distinct()
                  .ToList();

    /// <summary>
    /// The assembly's types, leaving out those that cannot load (e.g. WPF types where WPF is missing).
    /// </summary>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }
}

/// <summary>
/// Settings of one timing device.
/// </summary>
public interface ITimingSettings
{
    bool Enabled { get; set; }

    string DisplayName { get; }

    /// <summary>
    /// The concrete timing settings types in the given assemblies.
    /// </summary>
    static List<Type> GetAllTimingSettingsTypes(params Assembly[] assemblies) => TypeScan.GetConcreteTypes<ITimingSettings>(assemblies);
}

/// <summary>
/// A timing device: a link that raises impulses, passings and the device's other results.
/// </summary>
public interface ITiming : ICommunication
{
    /// <summary>
    /// True when the device reports pressed and released edges of an impulse.
    /// </summary>
    bool SupportsFlanke { get; }

    event EventHandler<HeartbeatEventArgs>? HeartbeatReceived;
    event EventHandler<ChannelStatesEventArgs>? ChannelStatesReceived;
    event EventHandler<ImpulseEventArgs>? ImpulseReceived;
    event EventHandler<StageEventArgs>? StageReceived;
    event EventHandler<PassingEventArgs>? PassingReceived;
    event EventHandler<RuntimeEventArgs>? RuntimeReceived;
    event EventHandler<TotaltimeEventArgs>? TotaltimeReceived;
    event EventHandler<SpeedEventArgs>? SpeedReceived;

    void OnHeartbeatReceived(HeartbeatEventArgs e);
    void OnChannelStatesReceived(ChannelStatesEventArgs e);
    void OnImpulseReceived(ImpulseEventArgs e);
    void OnStageReceived(StageEventArgs e);
    void OnPassingReceived(PassingEventArgs e);
    void OnRuntimeReceived(RuntimeEventArgs e);
    void OnTotaltimeReceived(TotaltimeEventArgs e);
    void OnSpeedReceived(SpeedEventArgs e);

    /// <summary>
    /// The concrete timing types in the given assemblies.
    /// </summary>
    static List<Type> GetAllTimingTypes(params Assembly[] assemblies) => TypeScan.GetConcreteTypes<ITiming>(assemblies);

    /// <summary>
    /// Creates the timing whose constructor takes the type of <paramref name="settings"/>.
    /// </summary>
    static ITiming Create(ITimingSettings settings, List<Type> timingTypes)
    {
        var type = timingTypes.FirstOrDefault(t => t.GetConstructor([settings.GetType()]) != null)
                   ?? throw new NotSupportedException($"No timing takes {settings.GetType().Name}.");
        return (ITiming)Activator.CreateInstance(type, settings)!;
    }
}
