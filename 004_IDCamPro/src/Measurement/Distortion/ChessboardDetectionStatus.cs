/*
 * Names the states of a chessboard detection: none yet, running, found, or not found.
 */
namespace IDCamPro.Measurement.Distortion;

public enum ChessboardDetectionStatus
{
    None,
    Detecting,
    Found,
    NotFound
}
