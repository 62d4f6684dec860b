using evdaro.Wpf;
using Point = System.Windows.Point;

namespace IDCamPro.Measurement;

/// <summary>
/// Represents a measurement point with X and Y coordinates and optional description and tag metadata.
/// </summary>
/// <remarks>The SerializablePoint class provides properties for storing and managing 2D point data along with
/// optional descriptive information. It is suitable for applications that require persistent storage or transfer of
/// measurement points, such as in data serialization scenarios. All coordinate changes trigger property change
/// notifications via the OnPropertyChanged method.</remarks>
[Serializable]
public class SerializablePoint : NotifyPropertyChanged
{
    private double x;

    private double y;

    /// <summary>
    /// Gets or sets the X-coordinate value.
    /// </summary>
    public double X
    {
        get { return x; }
        set
        {
            x = value;
            // Raising with an empty name tells bindings that every property changed, so derived
            // values such as InfoString refresh along with the coordinate.
            OnPropertyChanged("");
        }
    }

    /// <summary>
    /// Gets or sets the Y coordinate value.
    /// </summary>
    public double Y
    {
        get { return y; }
        set
        {
            y = value;
            OnPropertyChanged("");
        }
    }

    private string? _description;

    /// <summary>
    /// Gets or sets an optional textual description for the item.
    /// </summary>
    public string? Description
    {
        get { return _description; }
        set
        {
            _description = value;
            OnPropertyChanged("");
        }
    }

    private string? _tag;

    public string? Tag
    {
        get { return _tag; }
        set
        {
            _tag = value;
            OnPropertyChanged("");
        }
    }

    /// <summary>
    /// Initializes a new instance of the SerializablePoint class with default X and Y values set to zero.
    /// </summary>
    public SerializablePoint()
    {
        // Both go through the setters, so a new point raises change notifications before any
        // handler can be attached.
        X = 0;
        Y = 0;
    }

    /// <summary>
    /// Initializes a new instance of the SerializablePoint class with the specified X and Y coordinates.
    /// </summary>
    /// <param name="x">The X coordinate value to assign to the point.</param>
    /// <param name="y">The Y coordinate value to assign to the point.</param>
    public SerializablePoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// Initializes a new instance of the SerializablePoint class with the specified point.
    /// </summary>
    /// <param name="point">The Point structure that specifies the X and Y coordinates for the new instance.</param>
    public SerializablePoint(Point point)
    {
        X = point.X;
        Y = point.Y;
    }

    /// <summary>
    /// Returns a string that represents the current point, including its X and Y coordinates.
    /// </summary>
    /// <returns>A string in the format "X.Y", where X and Y are the coordinates of the 
    /// current point.</returns>
    public override string ToString()
    {
        // The separator is a dot, so with a culture that also writes decimals with a dot, 1.5 and
        // 2 give "1.5.2", which cannot be split back reliably.
        return $"{X}.{Y}";
    }

    /// <summary>
    /// Converts the current SerializablePoint object to a Point.
    /// </summary>
    /// <returns>A Point representing the same coordinates as this SerializablePoint.</returns>
    public Point ToPoint()
    {
        // Reads the backing fields, which always hold the same values the X and Y properties
        // return.
        return new(x, y);
    }

    /// <summary>
    /// Converts a SerializablePoint to a Point instance.
    /// </summary>
    /// <param name="point">The SerializablePoint to convert to a Point.</param>
    /// <returns>A Point that represents the values of the specified SerializablePoint.</returns>
    public static explicit operator Point(SerializablePoint point)
    {
        return point.ToPoint();
    }

    public string InfoString
    {
        get
        {
            var info =
                (string.IsNullOrEmpty(_description) ? "" : _description + Environment.NewLine) +
                (string.IsNullOrEmpty(_tag) ? "" : Tag + Environment.NewLine);

            return info;
        }
    }
}
