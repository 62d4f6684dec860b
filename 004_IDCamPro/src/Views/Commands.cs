namespace IDCamPro.Views;

/// <summary>
/// The commands that keyboard bindings trigger; each has its text as "Commands_{name}" in the
/// localized strings.
/// </summary>
public enum Commands
{
    Focus,
    StartRecording,
    StopRecording,
    TriggerRecording,
    ResumeOrPauseGotoNextFrame,
    NextFrame,
    NextFrameSkip,
    PreviousFrame,
    PreviousFrameSkip,
    FirstFrame,
    LastFrame,
    PreviousImpulse,
    NextImpulse,
    PreviousBib,
    NextBib,
    PrepareNewMeasurement,
    Search,
    AddBibMarker,
    Help,
    StartStopContinousRecording
}
