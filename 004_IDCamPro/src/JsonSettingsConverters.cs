using System.Text.Json;
using System.Text.Json.Serialization;
using evdaro.CameraCapture;
using evdaro.Communication.Timing;

namespace IDCamPro
{
    /// <summary>
    /// Writes a value of an interface type as { "Type": full type name, "Value": the object } and
    /// reads it back as that type, from the types it knows.
    /// </summary>
    public class JsonTypedConverter<T> : JsonConverter<T> where T : class
    {
        private readonly List<Type> _types;

        public JsonTypedConverter(IEnumerable<Type> types)
        {
            _types = types.ToList();
        }

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            if (document.RootElement.ValueKind == JsonValueKind.Null)
                return null;

            var name = document.RootElement.GetProperty("Type").GetString();
            var type = _types.FirstOrDefault(t => t.FullName == name)
                       ?? throw new JsonException($"Unknown {typeof(T).Name} type '{name}'.");
            return (T?)document.RootElement.GetProperty("Value").Deserialize(type, options);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString("Type", value.GetType().FullName);
            writer.WritePropertyName("Value");
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// The camera settings of the configuration, with their concrete camera kind (one of the kinds
    /// the settings window offers).
    /// </summary>
    public class JsonCameraSettingsConverter : JsonTypedConverter<ICameraCaptureSettings>
    {
        public JsonCameraSettingsConverter()
            : base(ICameraCaptureSettings.VisibleCameraSettingsTypes)
        {
        }
    }

    /// <summary>
    /// The timing settings of the configuration's timing ports, with their concrete device kind.
    /// </summary>
    public class JsonTimingSettingsConverter : JsonTypedConverter<ITimingSettings>
    {
        public JsonTimingSettingsConverter(List<Type> timingSettingsTypes) : base(timingSettingsTypes)
        {
        }
    }
}
