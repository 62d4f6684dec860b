using System.Runtime.CompilerServices;
using IDCamPro.Communication;
using IDCamPro.Measurement;
using IDCamPro.Measurement.Distortion;
using IDCamPro.Measurement.References;
using IDCamPro.Measurement.TransformationPlaneMeasurement;
using MySqlConnector;
using OpenCvSharp;
using Plane = IDCamPro.Measurement.TransformationPlaneMeasurement.TransformationPlaneMeasurement;

namespace IDCamPro.Tests;

/// <summary>
/// Area MEASUREMENT. MeasurementModel, MeasurementViewModel and TransformationPlaneMeasurement.Measure
/// hold System.Windows.Point, which does not load here, and ChessboardImage's detection runs through
/// WPF's Dispatcher: so the reference plane is tested through its perspective transform, the
/// calibration through CalibrationSession on boards as the detection leaves them, and the rest of
/// M1-M8 is followed through the code.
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

    [Fact]
    public void RadialReference_MapsPixelsOntoTheReferencePlane()
    {
        var p = RadialPlane(new RadialReferenceSettingsEntity()).Map(50, 50);
        Assert.Equal(30.77, p.X, 0.01);
        Assert.Equal(0, p.Y, 0.01);
    }

    /// <summary>
    /// A chessboard as the detection leaves it: the inner corners of the default DistortionEntity
    /// board (a square is one unit, row by row) seen by a pinhole camera (f = 800, centre 400/300)
    /// 24 units away, turned by rx and ry degrees.
    /// </summary>
    private static ChessboardImage FoundBoard(CalibrationSession session, double rx, double ry)
    {
        var size = session.InnerCornerSize;
        var board = Enumerable.Range(0, size.Height).SelectMany(i => Enumerable.Range(0, size.Width).Select(j => new Point3f(j, i, 0))).ToList();
        Cv2.ProjectPoints(board, [rx * Math.PI / 180, ry * Math.PI / 180, 0], [-6, -4, 24], new double[,] { { 800, 0, 400 }, { 0, 800, 300 }, { 0, 0, 1 } }, new double[5], out var corners, out _);
        return new ChessboardImage("view.png", session) { SourceMat = new Mat(600, 800, MatType.CV_8UC3), imageCorners = corners.ToList(), objectPoints = board, Status = ChessboardDetectionStatus.Found };
    }

    [Fact]
    public void Chessboards_CalibrateTheCamera()
    {
        var session = new CalibrationSession(new DistortionEntity());
        var images = new[] { (20, 0), (-15, 15), (0, -25), (15, 20) }.Select(v => FoundBoard(session, v.Item1, v.Item2)).ToList();

        session.Calibrate(images);

        Assert.NotNull(session.OptimalCameraMatrix);
        Assert.Equal(800, session.CameraMatrix[0, 0], 10.0);
        Assert.Equal(800, session.CameraMatrix[1, 1], 10.0);
        Assert.Equal(400, session.CameraMatrix[0, 2], 10.0);
        Assert.Equal(300, session.CameraMatrix[1, 2], 10.0);
        // The boards were projected without lens distortion.
        Assert.All(session.DistortionCoefficients, k => Assert.Equal(0, k, 0.01));
    }

    [Fact]
    public void Calibrate_WithoutAFoundBoard_KeepsFramesAsTheyAre()
    {
        var session = new CalibrationSession(new DistortionEntity());
        var blank = new ChessboardImage("blank.png", session) { SourceMat = new Mat(600, 800, MatType.CV_8UC3), Status = ChessboardDetectionStatus.NotFound };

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
    /// J27 on the local MariaDB (socket, root): the plainest tables the given Rawmotion queries read;
    /// a participant is looked up by its run, and a dive's participant is its performance's.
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
            INSERT INTO contestparticipant_performance VALUES (11, 101, 3, 1, 1, '301C', 999), (1003, 102, 4, 1, 1, '101A', 999),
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
            Assert.Equal([(7, 1, "101A", 1.4, "Forward dive"), (12, 2, "201B", 1.7, "Back dive")],
                dives.Select(d => (d.Participant?.Bib, d.Startposition, d.DiveCode, d.DiveDegree!.Value, d.DiveName)));
            Assert.Equal(3, rawmotion.GetDives()!.Count); // not driver 1's nor part 4's; 301C is no known dive code

            Assert.Equal(new Dive { DiveCode = "201B", DiveDegree = 1.7, DiveName = "Back dive", DivePosition = "B", DiveDirection = "back" }, rawmotion.FindDive("201B"));
            Assert.Equal(new Dive(), rawmotion.FindDive("999X"));
        }
        finally
        {
            new MySqlCommand($"DROP DATABASE {schema}", admin).ExecuteNonQuery();
        }
    }
}
