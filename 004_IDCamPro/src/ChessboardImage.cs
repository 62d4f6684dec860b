/*
 * Loads a chessboard photo, finds the pattern's inner corners with OpenCV on a background task,
 * refines them to sub-pixel accuracy and pairs each one with a flat object point for camera
 * calibration. StartDetection is the entry point: it starts RunDetection through Task.Run unless a
 * run is already marked Detecting. A successful run fills imageCorners and objectPoints, keeps the
 * loaded and the annotated Mat, and publishes a frozen bitmap and the Found status through
 * property-change notifications. A failed search publishes the grey image with NotFound instead.
 * The Mats belong to the instance and are released by DisposeMats.
 */
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using evdaro.Wpf;
using IDCamPro.Measurement.Distortion;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;

internal class ChessboardImage : NotifyPropertyChanged
{
    private string _Filename;
    /// <summary>
    /// Filled only after a successful detection; entry i pairs with objectPoints entry i, so both
    /// lists have the same length and order.
    /// </summary>
    public List<Point2f> imageCorners;
    public List<Point3f> objectPoints;
    /// <summary>
    /// Supplies the InnerCornerSize that both the corner search and the object points are built
    /// from.
    /// </summary>
    private CalibrationSession _calibrationSession;
    private Mat _original;
    private Mat _processed;

    private ChessboardDetectionStatus _Status;
    private BitmapSource _Image;

    public string Filename
    {
        get => _Filename;
        set => _Filename = value;
    }

    public Mat SourceMat
    {
        get => _original;
        set => _original = value;
    }

    public Mat AnnotatedMat
    {
        get => _processed;
        set => _processed = value;
    }

    public ChessboardDetectionStatus Status
    {
        get => _Status;
        set
        {
            _Status = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    public BitmapSource Image
    {
        get => _Image;
        set
        {
            _Image = value;
            OnPropertyChanged(nameof(Image));
        }
    }


    public ChessboardImage(string filename, CalibrationSession calibrationSession)
    {
        Filename = filename;
        this._calibrationSession = calibrationSession;
    }

    public void StartDetection()
    {
        // Only a run in progress blocks a new one, so an image that ended Found or NotFound can be
        // detected again.
        if (Status == ChessboardDetectionStatus.Detecting)
        {
            return;
        }

        Task.Run(RunDetection);
    }

    /// <summary>
    /// Builds one point per inner corner, row by row, with x along the width and z always 0. For
    /// example, a 3×2 pattern with 1×1 squares gives (0,0),(1,0),(2,0),(0,1),(1,1),(2,1).
    /// </summary>
    private List<Point3f> LoadObjectPoints(Size patternSize, Size squareSize)
    {
        var objectPoints = new List<Point3f>();
        for (int i = 0; i < patternSize.Height; i++)
        {
            for (int j = 0; j < patternSize.Width; j++)
            {
                objectPoints.Add(new Point3f(
                    (float)(j * squareSize.Width),
                    (float)(i * squareSize.Height),
                    0));
            }
        }

        return objectPoints;
    }


    internal void DisposeMats()
    {
        SourceMat?.Dispose();
        AnnotatedMat?.Dispose();
    }

    private void RunDetection()
    {
        try
        {
            {
                Status = ChessboardDetectionStatus.Detecting;
                var patternSize = _calibrationSession.InnerCornerSize;
                // Loaded as 3-channel colour so the BGR2GRAY conversion below matches its input;
                // any exception in these steps lands in the catch, which marks NotFound without
                // setting Image.
                SourceMat = Cv2.ImRead(Filename, ImreadModes.Color);
                using var grey = new Mat();
                Cv2.CvtColor(SourceMat, grey, ColorConversionCodes.BGR2GRAY);
                // Adaptive thresholding and normalisation help the search on unevenly lit photos.
                bool success = Cv2.FindChessboardCorners(grey, patternSize, out var corners,
                    ChessboardFlags.AdaptiveThresh | ChessboardFlags.NormalizeImage);

                if (!success)
                {
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        Status = ChessboardDetectionStatus.NotFound;
                        var image = grey.ToBitmapSource();
                        // Frozen so the bitmap can be read from threads other than the one that
                        // created it.
                        image.Freeze();
                        Image = image;
                    });
                    return;
                }

                // Refinement stops after 30 iterations or once a corner moves by less than 0.001
                // pixels.
                var criteria = new TermCriteria(CriteriaTypes.Eps | CriteriaTypes.MaxIter, 30, 0.001);
                // A half-window of 11 searches a 23×23 pixel area around each corner; (-1,-1)
                // leaves no dead zone in the middle.
                corners = Cv2.CornerSubPix(grey, corners, new Size(11, 11), new Size(-1, -1), criteria);
                imageCorners = corners.ToList();
                // Squares of size 1×1 put the object points in square units, not millimetres.
                objectPoints = LoadObjectPoints(patternSize, new Size(1, 1));

                // The corners are drawn on a copy so SourceMat keeps the unmarked photo.
                AnnotatedMat = new Mat();
                SourceMat.CopyTo(AnnotatedMat);
                Cv2.DrawChessboardCorners(AnnotatedMat, patternSize, corners, true);
            }
            Dispatcher.CurrentDispatcher.Invoke(PublishFoundStatus);
        }
        catch (Exception)
        {
            Status = ChessboardDetectionStatus.NotFound;
        }
    }

    private void PublishFoundStatus()
    {
        // Image is set before Status, so a listener reacting to Found already sees the annotated
        // bitmap.
        var image = AnnotatedMat.ToBitmapSource();
        image.Freeze();
        Image = image;
        Status = ChessboardDetectionStatus.Found;
    }
}
