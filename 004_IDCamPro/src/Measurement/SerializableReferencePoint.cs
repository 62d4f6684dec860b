using System.ComponentModel;
using System.Windows;
using Point = System.Windows.Point;

namespace IDCamPro.Measurement;

/// <summary>
/// Represents a 2D reference point with optional X and Y distance properties.
/// </summary>
/// <remarks>The SerializableReferencePoint class extends SerializablePoint by adding DistanceX and DistanceY
/// properties, which can be used to store additional offsets or measurements relative to the point's coordinates. This
/// class is suitable for scenarios such as spatial mapping, measurement, or geometric calculations where both position
/// and relative offsets are required.</remarks>
[Serializable]
public class SerializableReferencePoint : SerializablePoint
{
    private double _distanceX;

    /// <summary>
    /// Gets or sets the distance along the X-axis.
    /// </summary>
    public double DistanceX
    {
        get
        {
            return _distanceX;
        }
        set
        {
            _distanceX = value;
            // An empty property name refreshes all bindings, including the distance text in
            // InfoString and ToString.
            OnPropertyChanged("");
        }
    }

    private double _distanceY;

    /// <summary>
    /// Gets or sets the distance along the Y axis.
    /// </summary>
    public double DistanceY
    {
        get
        {
            return _distanceY;
        }
        set
        {
            _distanceY = value;
            OnPropertyChanged("");
        }
    }

    /// <summary>
    /// Initializes a new instance of the SerializableReferencePoint class with default X and Y distance values.
    /// </summary>
    /// <remarks>The default constructor is useful for deserialization or when the initial X and Y distances 
    /// are to be set later. Both DistanceX and DistanceY are initialized to zero.</remarks>
    public SerializableReferencePoint() { }

    /// <summary>
    /// Initializes a new instance of the SerializableReferencePoint class with the specified X and Y coordinates.
    /// </summary>
    /// <param name="x">The X coordinate value to assign to the reference point.</param>
    /// <param name="y">The Y coordinate value to assign to the reference point.</param>
    public SerializableReferencePoint(double x, double y) : base(x, y) { }

    /// <summary>
    /// Initializes a new instance of the SerializableReferencePoint class using the specified point as the initial
    /// position.
    /// </summary>
    /// <param name="point">The point to use as the initial position for the reference point.</param>
    public SerializableReferencePoint(Point point) : base(point) { }

    /// <summary>
    /// Returns a string that represents the current point, including its X and Y coordinates and distance components.
    /// </summary>
    /// <returns>A string in the format "X.Y;DX:DX Meter DY:DY Meter" where X and Y are the coordinates, and DX and DY are
    /// the distance in meters along the X and Y axes, respectively.</returns>
    public override string ToString()
    {
        // Distances are shown with two decimals, e.g. DistanceX 1.234 gives "DX:1.23 Meter", while
        // X and Y keep their full precision.
        return $"{X}.{Y};DX:{DistanceX:0.00} Meter DY:{DistanceY:0.00} Meter";
    }

    /// <summary>
    /// Converts a SerializableReferencePoint to its equivalent Point representation.
    /// </summary>
    /// <param name="point">The SerializableReferencePoint to convert to a Point.</param>
    /// <returns>A Point that represents the position and distance values of the specified SerializableReferencePoint.</returns>
    public static explicit operator Point(SerializableReferencePoint point)
    {
        return point.ToPoint();
    }

    /// <summary>
    /// This hides the base InfoString rather than overriding it, so code holding a
    /// SerializablePoint reference gets the base text even for a reference point.
    /// </summary>
    public string InfoString
    {
        get
        {
            var info =
                (string.IsNullOrEmpty(Description) ? "" : Description + Environment.NewLine) +
                (string.IsNullOrEmpty(Tag) ? "" : Tag + Environment.NewLine) +
                ((DistanceX != 0 || DistanceY != 0) ? DistanceX.ToString("0.") + " " + DistanceY.ToString("0.") + " " : "");

            return info;
        }
    }
}
