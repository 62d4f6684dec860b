using System.Text.Json;

namespace evdaro.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// A copy made through JSON of the object's runtime type, so a copy of an interface-typed
    /// value keeps its concrete type.
    /// </summary>
    public static T DeepCopy<T>(this T value)
    {
        if (value is null)
            return value;
        var type = value.GetType();
        return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(value, type), type)!;
    }
}
