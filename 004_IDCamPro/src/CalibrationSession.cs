/*
 * Calibrates a camera from chessboard photos and removes lens distortion from images. LoadImages
 * keeps the Images collection in step with the files of the configured folder and starts corner
 * detection on new ones. Calibrate feeds the detected corners to OpenCV and stores the camera
 * matrix, distortion coefficients and an optimal new camera matrix. Undistort then applies those
 * three to a bitmap, passing it through unchanged until calibration has produced results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System.Collections.ObjectModel;
using IDCamPro.Measurement.Distortion;

// nach http://www.emgu.com/wiki/index.php/Camera_Calibration_And_3D_Reconstruction

internal class CalibrationSession
{
    #region Members

    DistortionEntity _settings;

    #endregion

    #region Constructors

    public CalibrationSession(DistortionEntity settings)
    {
        Settings = settings;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Images still at status None are detected first, so a list passed in before detection
    /// finished still contributes. Only images with status Found are used, each giving one set of
    /// image corners paired with its object points. With no found image the method returns and
    /// leaves earlier results untouched.
    /// </summary>
    public void Calibrate(List<ChessboardImage> images)
    {
        // Sicherheit: falls noch nicht abgearbeitet: nach Schachbrett suchen
        foreach (var item in images.Where(c => c.Status == ChessboardDetectionStatus.None))
            item.StartDetection();

        var foundImages = images.Where(c => c.Status == ChessboardDetectionStatus.Found).ToList();

        List<List<Point2f>> imagePoints = new List<List<Point2f>>();
        List<List<Point3f>> worldPoints = new List<List<Point3f>>();

        foreach (var item in foundImages)
        {
            imagePoints.Add(item.imageCorners);
            worldPoints.Add(item.objectPoints);
        }

        if (!foundImages.Any())
            return;

        // The image size comes from the first found image only, so all calibration images are
        // expected to share one resolution.
        var size = foundImages.First().SourceMat.Size();

        CameraMatrix = new double[3, 3]; // new cameraMatrix
        DistortionCoefficients = new double[5]; //new distCoeffs

        Cv2.CalibrateCamera(worldPoints, imagePoints, size, CameraMatrix, DistortionCoefficients, out _, out _);

        Rect roi = new Rect();
        // Alpha 1 keeps every source pixel in the undistorted image, so edges may show black
        // borders; the valid region written to roi is not used further.
        OptimalCameraMatrix = Cv2.GetOptimalNewCameraMatrix(CameraMatrix, DistortionCoefficients, size, 1, size, out roi);
    }

    /// <summary>
    /// Inner corners are one fewer than squares on each side: a board set to 8 rows and 10 columns
    /// gives a size of 7 by 9.
    /// </summary>
    internal Size InnerCornerSize => new Size(Settings.ChessboardRows - 1, Settings.ChessboardColumns - 1);

    public ObservableCollection<ChessboardImage> Images { get; set; } = new ObservableCollection<ChessboardImage>();

    /// <summary>
    /// Wraps the coefficients as an N-by-1 double column, so five coefficients become a 5x1 matrix.
    /// </summary>
    private static Mat ToCvMatDoubleMat(double[] array)
    {
        return Mat.FromPixelData(array.Length, 1, MatType.CV_64FC1, array);
    }

    /// <summary>
    /// Always builds a 3x3 matrix, matching the shape of the camera matrices this class stores.
    /// </summary>
    private static Mat ToCvMatDoubleMat(double[,] array)
    {
        return Mat.FromPixelData(3, 3, MatType.CV_64FC1, array);
    }

    internal void LoadImages()
    {
        #region Input validation

        // A missing or empty folder returns before the removal step, so Images keeps its current
        // entries in that case.
        if (!Directory.Exists(Settings.OriginalPicturesPath))
            return;

        // Sorting by full path makes new images appear in Images in file-name order.
        var imageFiles = new DirectoryInfo(Settings.OriginalPicturesPath).GetFiles().Select(c => c.FullName).OrderBy(c => c).ToList();

        if (imageFiles.Count == 0)
            return;

        #endregion

        #region Remove deleted images

        // ToList copies the matches first, because removing from Images while enumerating it would
        // throw. Images is bound to the UI, so removing from it runs on the dispatcher thread.
        foreach (var image in Images.Where(c => !imageFiles.Contains(c.Filename)).ToList())
        {
            image.DisposeMats();
            System.Windows.Application.Current.Dispatcher.Invoke(() => Images.Remove(image));
        }

        #endregion

        #region Add new images and process unprocessed images
        // add new (yet unknown) images
        var untestedImages = imageFiles
            .Where(c => !Images.Any(d => d.Filename == c))
            .Select(filename => new ChessboardImage(filename, this)).ToList();

        foreach (var image in untestedImages)
        {
            // Adding the image and starting its detection happen together on the dispatcher
            // thread, one image at a time.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Images.Add(image);
                image.StartDetection();
            });
        }

        #endregion
    }

    /// <summary>
    /// Only frees each image's OpenCV data; the entries themselves stay in Images.
    /// </summary>
    internal void ReloadImages()
    {
        foreach (var image in Images)
            image.DisposeMats();
    }

    #endregion

    #region Undistortion

    public BitmapSource Undistort(BitmapSource bitmapSource)
    {
        // OptimalCameraMatrix stays null until Calibrate has found at least one chessboard, so the
        // input bitmap is returned as is.
        if (OptimalCameraMatrix == null)
            return bitmapSource;

        // Magic Math 
        using Mat source = BitmapSourceConverter.ToMat(bitmapSource);
        using Mat destination = new Mat();
        using Mat cameraMatrix = ToCvMatDoubleMat(CameraMatrix), distortionCoefficients = ToCvMatDoubleMat(DistortionCoefficients), optimalCameraMatrix = ToCvMatDoubleMat(OptimalCameraMatrix);
        // Remaps pixels with the calibrated matrix and coefficients into the view described by the
        // optimal matrix that Calibrate computed.
        Cv2.Undistort(source, destination, cameraMatrix, distortionCoefficients, optimalCameraMatrix);

        // Back to BitmapSource
        return BitmapSourceConverter.ToBitmapSource(destination);
    }

    #endregion

    #region calced camera parameter

    /// <summary>
    /// Publicly settable, unlike the other two results; Undistort treats a non-null value as the
    /// sign that calibration data exists.
    /// </summary>
    public double[,] OptimalCameraMatrix { get; set; } = null;
    public double[,] CameraMatrix { get; private set; }
    public double[] DistortionCoefficients { get; private set; }

    #endregion

    #region Settings

    public DistortionEntity Settings
    {
        get { return _settings; }
        set { _settings = value; }
    }

    #endregion
}
