namespace IDCamPro
{
    /// <summary>
    /// How measurements are taken; None and Off both switch measuring off.
    /// </summary>
    public enum MeasurementModes
    {
        None,
        Off,
        Manual,
        Generic,
        BrireRoCliffDiving
    }

    /// <summary>
    /// What the navigation does after a new recording arrives.
    /// </summary>
    public enum ShowNextRecordingModes
    {
        None,
        GotoNextFrame,
        GotoNextFrameAndStop
    }
}
