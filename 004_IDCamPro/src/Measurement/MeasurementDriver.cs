using evdaro.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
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
        public SerializablePoint MeaurementPoint { get; set; }
        public SerializablePoint CenterPoint { get; set; }
    }

    #endregion
}
