/*
 * Holds a camera's distortion calibration input: the pictures' path and the chessboard size, 14 by
 * 10 by default.
 */
using LiteDB;

namespace IDCamPro.Measurement.Distortion;

[Serializable]
public class DistortionEntity
{
    [field: NonSerialized]
    public ObjectId? Id { get; set; }
    public int CameraIndex { get; set; }
    public string OriginalPicturesPath { get; set; } = "";
    public int ChessboardColumns { get; set; } = 14;
    public int ChessboardRows { get; set; } = 10;
}
