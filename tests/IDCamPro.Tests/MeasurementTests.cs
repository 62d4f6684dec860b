using System.Runtime.CompilerServices;
using IDCamPro.Communication;
using IDCamPro.Measurement;
using IDCamPro.Measurement.Distortion;
using IDCamPro.Measurement.References;
using IDCamPro.Measurement.TransformationPlaneMeasurement;
using LiteDB;
using MySqlConnector;
using OpenCvSharp;
using Plane = IDCamPro.Measurement.TransformationPlaneMeasurement.TransformationPlaneMeasurement;

namespace IDCamPro.Tests;

/// <summary>
/// Area MEASUREMENT. MeasurementModel, MeasurementViewModel and TransformationPlaneMeasurement.Measure
/// hold System.Windows.Point, which does not load here, and ChessboardImage's detection runs through
/// WPF's Dispatcher: so the reference plane is tested through its perspective transform, the
/// calibration through CalibrationSession on corners found as the detection finds them, and the
/// rest of M1-M8 is followed through the code.
/// </summary>
public class MeasurementTests
{
    private class PlaneProbe(TransformationPlaneMeasurementSettings settings) : Plane(settings)
    {
        public Point2f Map(double x, double y) => Cv2.PerspectiveTransform([new Point2f((float)x, (float)y)], _perspectiveTransform)[0];
    }

    /// <summary>The plane a radial reference builds (RadialReference.OnReferenceChanged).</summary>
    private static PlaneProbe RadialPlane(RadialReferenceSettingsEntity r) => new(new TransformationPlaneMeasurementSettings
    {
        Precision = r.Precision, Direction = r.Direction,
        LowerLeftPoint = r.CenterPoint, LowerRightPoint = r.PointX, UpperRightPoint = r.OppositePoint, UpperLeftPoint = r.PointY
    });

    [Theory]
    [InlineData(300, 300, 0, 0)]
    [InlineData(150, 150, 20, 0)]
    [InlineData(450, 180, 0, 20)]
    [InlineData(350, 50, 20, 20)]
    [InlineData(50, 50, 30.77, 0)]
    public void RadialReference_MapsPixelsOntoTheReferencePlane(double x, double y, double planeX, double planeY)
    {
        var p = RadialPlane(new RadialReferenceSettingsEntity()).Map(x, y);
        Assert.Equal(planeX, p.X, 0.01);
        Assert.Equal(planeY, p.Y, 0.01);
    }

    /// <summary>
    /// A chessboard of the default DistortionEntity size (14 by 10 squares of 40 px, a 40 px white
    /// margin), seen by a pinhole camera (f = 800, centre 400/300) turned by rx and ry degrees.
    /// </summary>
    private static Mat ChessboardView(double rx, double ry)
    {
        using var board = new Mat(480, 640, MatType.CV_8UC3, Scalar.White);
        for (int r = 0; r < 10; r++)
            for (int c = 0; c < 14; c++)
                if ((r + c) % 2 == 0)
                    board.Rectangle(new Rect(40 + c * 40, 40 + r * 40, 40, 40), Scalar.Black, -1);

        using var rotation = new Mat();
        Cv2.Rodrigues(InputArray.Create(new[] { rx * Math.PI / 180, ry * Math.PI / 180, 0.0 }), rotation);
        // Board pixels → board units (40 px, centred at 8/6) → camera at distance 24 → image.
        var plane = new double[3, 3];
        for (int i = 0; i < 3; i++)
        {
            double r0 = rotation.At<double>(i, 0), r1 = rotation.At<double>(i, 1);
            (plane[i, 0], plane[i, 1], plane[i, 2]) = (r0 / 40, r1 / 40, (i == 2 ? 24 : 0) - r0 * 8 - r1 * 6);
        }
        using var camera = Mat.FromPixelData(3, 3, MatType.CV_64FC1, new double[,] { { 800, 0, 400 }, { 0, 800, 300 }, { 0, 0, 1 } });
        using var homography = (camera * Mat.FromPixelData(3, 3, MatType.CV_64FC1, plane)).ToMat();
        var view = new Mat();
        Cv2.WarpPerspective(board, view, homography, new Size(800, 600), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.White);
        return view;
    }

    /// <summary>
    /// What ChessboardImage.RunDetection does with a picture (its Dispatcher part cannot run here).
    /// </summary>
    private static ChessboardImage Detect(CalibrationSession session, Mat view)
    {
        var image = new ChessboardImage("view.png", session) { SourceMat = view };
        using var grey = view.CvtColor(ColorConversionCodes.BGR2GRAY);
        if (!Cv2.FindChessboardCorners(grey, session.InnerCornerSize, out var corners, ChessboardFlags.AdaptiveThresh | ChessboardFlags.NormalizeImage))
        {
            image.Status = ChessboardDetectionStatus.NotFound;
            return image;
        }
        image.imageCorners = Cv2.CornerSubPix(grey, corners, new Size(11, 11), new Size(-1, -1), new TermCriteria(CriteriaTypes.Eps | CriteriaTypes.MaxIter, 30, 0.001)).ToList();
        image.objectPoints = (List<Point3f>)typeof(ChessboardImage).GetMethod("LoadObjectPoints", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(image, [session.InnerCornerSize, new Size(1, 1)])!;
        image.Status = ChessboardDetectionStatus.Found;
        return image;
    }

    [Fact]
    public void Chessboards_CalibrateTheCamera()
    {
        var session = new CalibrationSession(new DistortionEntity());
        var images = new[] { (20, 0), (-15, 15), (0, -25), (15, 20) }.Select(v => Detect(session, ChessboardView(v.Item1, v.Item2))).ToList();
        Assert.All(images, i => Assert.Equal(ChessboardDetectionStatus.Found, i.Status));
        Assert.All(images, i => Assert.Equal(9 * 13, i.imageCorners.Count));

        session.Calibrate(images);

        Assert.NotNull(session.OptimalCameraMatrix);
        Assert.Equal(800, session.CameraMatrix[0, 0], 10.0);
        Assert.Equal(800, session.CameraMatrix[1, 1], 10.0);
        Assert.Equal(400, session.CameraMatrix[0, 2], 10.0);
        Assert.Equal(300, session.CameraMatrix[1, 2], 10.0);
        // The boards were drawn without lens distortion: undistorting the corners hardly moves them.
        using var cameraMatrix = Mat.FromPixelData(3, 3, MatType.CV_64FC1, session.CameraMatrix);
        using var coefficients = Mat.FromPixelData(5, 1, MatType.CV_64FC1, session.DistortionCoefficients);
        using var corners = Mat.FromPixelData(images[2].imageCorners.Count, 1, MatType.CV_32FC2, images[2].imageCorners.ToArray());
        using var undistorted = new Mat();
        Cv2.UndistortPoints(corners, undistorted, cameraMatrix, coefficients, null, cameraMatrix);
        for (int i = 0; i < corners.Rows; i++)
            Assert.True(undistorted.At<Point2f>(i).DistanceTo(corners.At<Point2f>(i)) < 1);
    }

    [Fact]
    public void Calibrate_WithoutAFoundBoard_KeepsFramesAsTheyAre()
    {
        var session = new CalibrationSession(new DistortionEntity());
        var blank = Detect(session, new Mat(600, 800, MatType.CV_8UC3, Scalar.White));
        Assert.Equal(ChessboardDetectionStatus.NotFound, blank.Status);

        session.Calibrate([blank]);

        Assert.Null(session.OptimalCameraMatrix);
    }

    [Fact]
    public void OpenCvTest_FindsTheBiggestContourAndItsCentre()
    {
        using var image = new Mat(300, 400, MatType.CV_8UC3, Scalar.Black);
        image.Circle(new Point(250, 150), 60, Scalar.White, -1);
        image.Rectangle(new Rect(20, 20, 30, 30), Scalar.White, -1);

        Assert.True(MeasurementDriver.FindBiggestContour(image, new Point2f(0, 150), out var biggest, out var center));

        Assert.Equal(250, center.X, 1.0);
        Assert.Equal(150, center.Y, 1.0);
        Assert.Equal(190, biggest.X, 1.0);
        Assert.Equal(150, biggest.Y, 1.0);
        using var empty = new Mat(30, 40, MatType.CV_8UC1, Scalar.Black);
        Assert.False(MeasurementDriver.FindBiggestContour(empty, new Point2f(), out _, out _));
    }

    /// <summary>
    /// LiteDB's mapper without its look at every constructor's parameters (the points' constructor
    /// that takes a System.Windows.Point cannot load here): like LiteDB for these types, it builds
    /// them through their parameterless constructors.
    /// </summary>
    private class Mapper() : BsonMapper(Activator.CreateInstance)
    {
        protected override CreateObject GetTypeCtor(EntityMapper mapper) => null!;
    }

    [Fact]
    public void ReferenceSettings_RoundTripThroughTheCompetitionCollection()
    {
        using var db = new LiteDatabase(new MemoryStream(), new Mapper());
        // As Competition opens it and the setup window (M1, M2) stores in it.
        var references = db.GetCollection<IReferenceSettings>("cameraMeasurementReferences");
        references.EnsureIndex(c => c.CameraIndex);
        var radial = new RadialReferenceSettingsEntity { CameraIndex = 0, Precision = MeasurementPrecisions.Feet };
        references.Insert(radial);
        radial.OppositePoint.X = 360;
        references.Update(radial);
        references.Insert(new SegmentedReferenceSettingsEntity
        {
            CameraIndex = 1, Direction = MeasurementDirections.DistanceX,
            Lines = [new() { Offset = 0, PointA = new(50, 50) }, new() { Offset = 20, PointA = new(300, 80), PointB = new(310, 310) }]
        });

        var loadedRadial = Assert.IsType<RadialReferenceSettingsEntity>(references.FindOne(x => x.CameraIndex == 0));
        Assert.Equal(radial.Id, loadedRadial.Id);
        Assert.Equal(MeasurementPrecisions.Feet, loadedRadial.Precision);
        Assert.Equal((360.0, 50.0, 20.0, 20.0), (loadedRadial.OppositePoint.X, loadedRadial.OppositePoint.Y, loadedRadial.OppositePoint.DistanceX, loadedRadial.OppositePoint.DistanceY));
        var segmented = Assert.IsType<SegmentedReferenceSettingsEntity>(references.FindOne(x => x.CameraIndex == 1));
        Assert.Equal([0, 20], segmented.Lines.Select(l => l.Offset));
        Assert.Equal((310.0, 310.0), (segmented.Lines[1].PointB.X, segmented.Lines[1].PointB.Y));
        Assert.Equal("IDCamPro.Measurement.References.RadialReferenceSettingsEntity, IDCamPro", db.GetCollection("cameraMeasurementReferences").FindById(radial.Id)["_type"].AsString);

        // "Radial"/"Segmented" replace the camera's reference.
        references.DeleteMany(x => x.CameraIndex == 1);
        Assert.Null(references.FindOne(x => x.CameraIndex == 1));
        Assert.Equal(1, references.Count());
    }

    /// <summary>
    /// J27 on the local MariaDB (socket, root): the plainest tables the given Rawmotion queries read;
    /// a participant is looked up by its run, and a dive's participant is the one whose id is the
    /// performance's id.
    /// </summary>
    [Fact]
    public void Rawmotion_LooksUpParticipantsDivesAndTheContest()
    {
        const string socket = "/run/mysqld/mysqld.sock";
        var schema = "rawmotion_" + Guid.NewGuid().ToString("N");
        using var admin = new MySqlConnection($"Server={socket};User=root");
        admin.Open();
        new MySqlCommand($@"CREATE DATABASE {schema}; USE {schema};
            CREATE TABLE contest (id INT, name VARCHAR(50));
            CREATE TABLE contestpart (id INT, name VARCHAR(50), cntid INT, height INT);
            CREATE TABLE participant_nation (id INT, CODE VARCHAR(3));
            CREATE TABLE participant (id INT, LNAME VARCHAR(50), FNAME VARCHAR(50), nation_id INT, riderrefidDAN INT);
            CREATE TABLE contestparticipant (id INT, participantid INT, contestpartid INT);
            CREATE TABLE startlist (contestparticipantid INT, bib INT);
            CREATE TABLE contestparticipant_performance (id INT, contestparticipantid INT, contestpartid INT, run INT, startposition INT, divecode VARCHAR(10), driver INT);
            CREATE TABLE divecode (divecode VARCHAR(10), degree DOUBLE, name VARCHAR(50), positioncode VARCHAR(5), direction VARCHAR(20));
            INSERT INTO contest VALUES (7, 'Cliff Series');
            INSERT INTO contestpart VALUES (3, 'Women', 7, 21), (4, 'Men', 7, 27);
            INSERT INTO participant_nation VALUES (1, 'NOR'), (2, 'CAN');
            INSERT INTO participant VALUES (10, 'Berg', 'Ada', 1, 501), (11, 'Lake', 'Bea', 2, 502);
            INSERT INTO contestparticipant VALUES (100, 10, 3), (101, 11, 3), (102, 11, 4);
            INSERT INTO startlist VALUES (100, 7), (101, 12), (102, 40);
            INSERT INTO contestparticipant_performance VALUES (11, 101, 3, 1, 1, '201B', 999), (1003, 102, 4, 1, 1, '101A', 999),
                (10, 100, 3, 2, 1, '101A', 999), (1002, 101, 3, 2, 2, '201B', 999), (1004, 100, 3, 3, 1, '101A', 1);
            INSERT INTO divecode VALUES ('101A', 1.4, 'Forward dive', 'A', 'forward'), ('201B', 1.7, 'Back dive', 'B', 'back');", admin).ExecuteNonQuery();
        try
        {
            var rawmotion = (Rawmotion)RuntimeHelpers.GetUninitializedObject(typeof(Rawmotion)); // its constructor reads the WPF App
            typeof(Rawmotion).GetProperty(nameof(Rawmotion.Settings))!.SetValue(rawmotion, new RawmotionSettings
            {
                Databases = [new() { Enabled = false }, new() { Enabled = true, Host = socket, User = "root", Password = "", Schema = schema, ContestPartId = 3 }]
            });

            Assert.Equal(new Contest { ContestId = 7, ContestName = "Cliff Series", ContestPartName = "Women", Height = 21 }, rawmotion.GetContest());

            // Run 1 of contest part 3 is Bea's; Bea's run 1 in part 4 is not read.
            Assert.Equal(new Participant { ParticipantId = 11, Bib = 12, RiderIdDan = 502, Lastname = "Lake", Firstname = "Bea", Nation = "CAN" }, rawmotion.FindParticipant(1));
            Assert.Null(rawmotion.FindParticipant(5));

            var dives = rawmotion.GetDives(2)!;
            Assert.Equal([(7, 1, "101A", 1.4, "Forward dive"), (null, 2, "201B", 1.7, "Back dive")],
                dives.Select(d => (d.Participant?.Bib, d.Startposition, d.DiveCode, d.DiveDegree!.Value, d.DiveName)));
            Assert.Equal(3, rawmotion.GetDives()!.Count); // not driver 1's nor part 4's

            Assert.Equal(new Dive { DiveCode = "201B", DiveDegree = 1.7, DiveName = "Back dive", DivePosition = "B", DiveDirection = "back" }, rawmotion.FindDive("201B"));
            Assert.Equal(new Dive(), rawmotion.FindDive("999X"));
        }
        finally
        {
            new MySqlCommand($"DROP DATABASE {schema}", admin).ExecuteNonQuery();
        }
    }
}
