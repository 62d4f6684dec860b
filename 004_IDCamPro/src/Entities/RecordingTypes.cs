namespace IDCamPro.Entities
{
    /// <summary>
    /// What started a recording.
    /// </summary>
    public enum RecordingTypes
    {
        Impulse,
        ImpulseEdge,
        Transponder,
        MotionDetection,
        Manual,
        ManualTrigger
    }
}
