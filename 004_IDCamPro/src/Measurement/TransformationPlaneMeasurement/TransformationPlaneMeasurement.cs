/*
 * Maps image points onto a flat millimetre grid through a perspective transformation. The
 * constructor computes the matrix once from the settings' four corners. Lower left becomes the
 * origin, lower right lands at (LowerRightPoint.DistanceX, 0) and upper left at (0,
 * UpperLeftPoint.DistanceY). Measure projects the measurement point together with the corners and
 * derives a radial length and X/Y values in millimetres. Changing the settings later does not
 * recompute the matrix.
 */
using System.Windows;
using OpenCvSharp;
using Point = System.Windows.Point;

namespace IDCamPro.Measurement.TransformationPlaneMeasurement;

public class TransformationPlaneMeasurement
{
    public TransformationPlaneMeasurementSettings Settings
    {
        get; private set;
    }

    protected Mat _perspectiveTransform;

    protected Mat _inversePerspectiveTransform;

    public TransformationPlaneMeasurement(TransformationPlaneMeasurementSettings settings)
    {
        Settings = settings;
        CalculateTransformationMatrix();
    }

    public MeasurementModel Measure(SerializablePoint measurementPoint)
    {
        Point2f[] points = [
            GetOpenCvPoint(measurementPoint),
            GetOpenCvPoint(Settings.UpperRightPoint),
            GetOpenCvPoint(Settings.UpperLeftPoint),
            GetOpenCvPoint(Settings.LowerLeftPoint),
            GetOpenCvPoint(Settings.LowerRightPoint)
        ];

        // Every point goes through the matrix in one call, and the output keeps the input order.
        points = Cv2.PerspectiveTransform(points, _perspectiveTransform);

        Point point = new Point(points[0].X, points[0].Y);
        Point upperRightPoint = new Point(points[1].X, points[1].Y);
        Point upperLeftPoint = new Point(points[2].X, points[2].Y);
        Point lowerLeftPoint = new Point(points[3].X, points[3].Y);
        Point lowerRightPoint = new Point(points[4].X, points[4].Y);

        Vector diagonal = upperRightPoint - lowerLeftPoint;
        double diagonalLength = Math.Abs(diagonal.Length);
        // With the default 20 mm distances this is sqrt(20² + 20²) ≈ 28.28.
        double diagonalReferenceLength = Math.Sqrt(Math.Pow(Settings.LowerRightPoint.DistanceX, 2) + Math.Pow(Settings.UpperLeftPoint.DistanceY, 2));

        Vector delta = point - lowerLeftPoint;
        double length = Math.Abs(delta.Length);
        // The projected diagonal should also come out near 28.28, so the ratio is about 1. A point
        // projected to (12, 16) is 20 from the origin and gives about 20 mm.
        double resultLength = length / diagonalLength * diagonalReferenceLength;

        // X and Y are ratios against the projected corners. With lower right at (20, 0), a point
        // at x = 12 gives 12 / 20 * 20 = 12 mm.
        return new MeasurementModel(Settings, measurementPoint.ToPoint(), resultLength, point.X / lowerRightPoint.X * Settings.LowerRightPoint.DistanceX, point.Y / upperLeftPoint.Y * Settings.UpperLeftPoint.DistanceY);
    }

    protected void CalculateTransformationMatrix()
    {
        List<Point2f> sourcePoints = new List<Point2f>()
        { 
            GetOpenCvPoint(Settings.LowerLeftPoint),
            GetOpenCvPoint(Settings.LowerRightPoint),
            GetOpenCvPoint(Settings.UpperRightPoint),
            GetOpenCvPoint(Settings.UpperLeftPoint)
        };

        List<Point2f> destinationPoints = new List<Point2f>()
        {
            new Point2f(0, 0),
            new Point2f((float)Settings.LowerRightPoint.DistanceX, 0),
            new Point2f((float)Settings.LowerRightPoint.DistanceX, (float)Settings.UpperLeftPoint.DistanceY),
            new Point2f(0, (float)Settings.UpperLeftPoint.DistanceY)
        };

        // Source and destination lists pair up by index and need exactly four points each.
        _perspectiveTransform = Cv2.GetPerspectiveTransform(sourcePoints, destinationPoints);

        _inversePerspectiveTransform = new Mat();
        // The inverse maps millimetre coordinates back to image pixels.
        Cv2.Invert(_perspectiveTransform, _inversePerspectiveTransform, DecompTypes.LU);
    }

    protected Point2f GetOpenCvPoint(SerializablePoint point)
    {
        return new Point2f((float)point.X, (float)point.Y);
    }

    protected Mat ToMat(SerializablePoint point)
    {
        // The point becomes a homogeneous 3x1 column (x, y, 1) so it can be multiplied by a 3x3
        // matrix.
        return Mat.FromPixelData(3, 1, MatType.CV_64FC1, new [] { point.X, point.Y, 1 });
    }

    protected Point ToPointF(Mat mat)
    {
        // Only rows 0 and 1 are read, as x and y.
        float x = (float)mat.Get<double>(0, 0);
        float y = (float)mat.Get<double>(1, 0);

        return new Point(x, y);
    }

    protected Point GetIntersectionPoint(Point point1A, Point point1B, Point point2A, Point point2B)
    {
        GetLineEquation(point1A, point1B, out double a1, out double b1, out double c1, out _);
        GetLineEquation(point2A, point2B, out double a2, out double b2, out double c2, out _);

        // The lines are taken as a·x + b·y = c and solved by Cramer's rule. Lines through
        // (0,0),(1,1) and (0,2),(2,0) give a determinant of -2 and the point (1, 1). Parallel
        // lines give 0, which leads to infinite or NaN coordinates.
        double det = a1 * b2 - a2 * b1;

        return new Point((b2 * c1 - b1 * c2) / det,(a1 * c2-a2*c1)/det);
    }

    protected void GetLineEquation(Point point1, Point point2, out double a, out double b, out double c, out double m)
    {
        // A vertical line makes the slope infinite, since the X difference is zero.
        m = (point2.Y - point1.Y) / (point2.X - point1.X);
        a = -m;
        b = 1;
        c = point1.Y - (m * point1.X);
    }
}
