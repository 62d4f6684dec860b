using evdaro.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using OpenCvSharp.Flann;
using App = System.Windows.Application;
using Point = System.Windows.Point;

namespace IDCamPro.Measurement
{
    #region Events

    /// <summary>
    /// Carries the new measurement, which may be null.
    /// </summary>
    public class MeasurementChangedEventArgs : EventArgs
    {
        public MeasurementModel? Measurement { get; set; }
    }

    public class ReferenceChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries an image and the measured and centre points for display.
    /// </summary>
    public class OpenCvTestEventArgs : EventArgs
    {
        public BitmapSource? BitmapSource { get; set; }
        public SerializablePoint MeasurementPoint { get; set; }
        public SerializablePoint CenterPoint { get; set; }
    }

    #endregion

    /// <summary>
    /// The OpenCV test of a picture: its biggest contour after an Otsu threshold of its grey image.
    /// </summary>
    public static class MeasurementDriver
    {
        /// <summary>
        /// Draws the biggest contour into the image and gives its point nearest to the given point
        /// and its centre (centroid); false when the picture has no contour.
        /// </summary>
        public static bool FindBiggestContour(Mat image, Point2f near, out Point2f biggest, out Point2f center)
        {
            using var grey = image.Channels() == 1 ? image.Clone() : image.CvtColor(image.Channels() == 4 ? ColorConversionCodes.BGRA2GRAY : ColorConversionCodes.BGR2GRAY);
            Cv2.Threshold(grey, grey, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
            Cv2.FindContours(grey, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxNone);
            biggest = center = default;
            if (contours.Length == 0)
                return false;

            var contour = contours.MaxBy(c => Cv2.ContourArea(c))!;
            var moments = Cv2.Moments(contour);
            center = new Point2f((float)(moments.M10 / moments.M00), (float)(moments.M01 / moments.M00));
            var nearest = contour.MinBy(p => (p.X - near.X) * (p.X - near.X) + (p.Y - near.Y) * (p.Y - near.Y));
            biggest = new Point2f(nearest.X, nearest.Y);
            Cv2.DrawContours(image, [contour], -1, new Scalar(0, 0, 255, 255), 2);
            return true;
        }
    }
}
