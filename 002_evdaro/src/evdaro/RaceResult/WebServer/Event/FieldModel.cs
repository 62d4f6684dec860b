/*
 * Holds one row of values as a name-to-value map and offers typed getters over it. The map is
 * built from a JSON array whose elements are matched by position to a list of field names. Keys
 * are lowercased in AddField and in each getter, so lookups ignore case. JSON strings, numbers and
 * booleans become string, int or double, and bool. Other kinds are stored as null. Missing keys
 * give a default, false or null rather than an exception.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using evdaro.Competition;
using evdaro.Wpf;

namespace evdaro.RaceResult.WebServer.Event;

public class FieldModel : NotifyPropertyChanged
{
	/// <summary>
	/// Matches a "yyyy-MM-dd HH:mm:ss" date-time with up to four optional fraction digits. It is
	/// unanchored, so it also succeeds when the pattern sits inside a longer string.
	/// </summary>
	private Regex rxIsIsoDate = new Regex(@"([0-9]{4})-(0[1-9]|1[0-2])-(0[1-9]|[1-2][0-9]|3[0-1]) (0[0-9]|1[0-9]|2[0-3]):([0-5][0-9]):([0-5][0-9])\.?([0-9]{0,4})");
	private Dictionary<string, object> fields = new Dictionary<string, object>();
	private readonly JsonElement item;

	public FieldModel()
	{
	}

	/// <summary>
	/// Element i is stored under fields[i]. The item must be a JSON array and the name list at
	/// least as long as it. With duplicate names, including names that differ only in case, the
	/// later element wins.
	/// </summary>
	public FieldModel(JsonElement item, IList<string> fields)
	{
		this.item = item;

		int i = 0;

		foreach (var entry in item.EnumerateArray().ToList())
		{
			// Null, object and array elements stay null but still take up their name's slot.
			object value = null;
			switch (entry.ValueKind)
			{
				case JsonValueKind.String:
					value = entry.GetString();
					break;
				case JsonValueKind.Number:
					// A number that fits Int32 becomes int; a larger or fractional one becomes
					// double, e.g. 12 gives int 12 and 12.5 gives double 12.5.
					if (entry.TryGetInt32(out int intValue))
						value = intValue;
					else if (entry.TryGetDouble(out double doubleValue))
						value = doubleValue;
					break;
				case JsonValueKind.True:
					value = true;
					break;
				case JsonValueKind.False:
					value = false;
					break;
			}

			AddField(fields[i], value);
			++i;
		}
	}

	/// <summary>
	/// Gives the bib only when it is stored as int; a string "12" or a double yields 0.
	/// </summary>
	public virtual int Bib => Get("bib", 0);

	/// <summary>
	/// Returns the value only when its runtime type is exactly T, with no conversion. A boxed int
	/// asked for as long, or a stored null, returns defaultValue.
	/// </summary>
	public T Get<T>(string fieldName, T defaultValue)
	{
		if (fieldName == null)
			return defaultValue;

		if (Fields.TryGetValue(fieldName.ToLower(), out object value) && value is T)
		{
			return (T)value;
		}

		return defaultValue;
	}

	/// <summary>
	/// Other values go through ToString, e.g. int 7 gives "7". A stored null returns the default.
	/// </summary>
	public string GetString(string fieldName, string defaultValue = "")
	{
		if (Fields.TryGetValue(fieldName.ToLower(), out object value))
		{
			if (value is string strValue)
				return strValue;

			if (value is null)
				return defaultValue;

			return value.ToString();
		}

		return defaultValue;
	}

	/// <summary>
	/// A string is true only for "true" in any case or exactly "1". A number is true when positive,
	/// so -1 and 0 are false.
	/// </summary>
	public bool GetBoolean(string fieldName)
	{
		if (Fields.TryGetValue(fieldName.ToLower(), out object value))
		{
			if (value is bool)
				return (bool)value;

			if (value is string)
			{
				var strValue = value as string;
				return strValue.Equals("true", StringComparison.CurrentCultureIgnoreCase) || strValue.Equals("1");
			}

			if (value is int)
			{
				return (int)value > 0;
			}

			if (value is double)
			{
				return (double)value > 0;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Strings containing the date-time pattern are parsed whole; other strings go through
	/// Time.ParseTimeOfDay. Numbers count as seconds since midnight on today's local date, e.g.
	/// 3725 gives 01:02:05. Whole days are dropped, so 90000 gives 01:00:00.
	/// </summary>
	public DateTimeOffset? GetDateTimeOffset(string fieldName, DateTimeOffset? defaultValue)
	{
		var now = DateTimeOffset.Now;

		if (Fields.TryGetValue(fieldName.ToLower(), out object value))
		{
			if (value is string)
			{
				var valueStr = (string)value;

				if (rxIsIsoDate.Match(valueStr).Success)
					return DateTimeOffset.Parse(valueStr);

				var valueParsed = Time.ParseTimeOfDay(valueStr);
				return valueParsed.ToDateTimeOffset();
			}

			if (value is double)
			{
				var doubleValue = (double)value;
				var span = TimeSpan.FromSeconds(doubleValue);
				// The DateTime has unspecified kind, so the result takes the local machine's
				// offset.
				return new DateTimeOffset(new DateTime(now.Year, now.Month, now.Day, span.Hours, span.Minutes, span.Seconds, span.Milliseconds));
			}

			if (value is int)
			{
				var intValue = (int)value;
				var span = TimeSpan.FromSeconds(intValue);
				return new DateTimeOffset(new DateTime(now.Year, now.Month, now.Day, span.Hours, span.Minutes, span.Seconds, span.Milliseconds));
			}

		}

		// Reached for a missing key or a bool or null value.
		return null;
	}

	/// <summary>
	/// Keys written straight into this dictionary must be lowercase, or the getters will not find
	/// them.
	/// </summary>
	public Dictionary<string, object> Fields { get => fields; set => fields = value; }
	/// <summary>
	/// Default JsonElement when the parameterless constructor was used.
	/// </summary>
	public JsonElement Item => item;

	public void AddField(string key, object value)
	{
		Fields[key.ToLower()] = value;
	}
}
