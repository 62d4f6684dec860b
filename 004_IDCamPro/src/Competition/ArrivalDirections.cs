namespace IDCamPro.Competition
{
    /// <summary>
    /// The direction in which the athletes cross the cameras' picture.
    /// </summary>
    public enum ArrivalDirections
    {
        MovingAway,
        FromRightToLeft
    }
}
