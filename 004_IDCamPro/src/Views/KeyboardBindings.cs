/*
 * Maps keys to the application's commands and carries them out through the App's services.
 * GetDefaultBindings supplies the default key table, naming each binding by its Commands enum
 * value and a label localized from the string resources. OnProcessBinding takes a fired binding,
 * gets its Commands value and dispatches it. Manual and continuous recordings are each kept in a
 * field, so a start and its later stop act on the same RecordMarkerViewModel.
 */
using evdaro.Competition;
using evdaro.Extensions;
using evdaro.Wpf.CommandBindings;
using IDCamPro.Competition;
using IDCamPro.Entities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace IDCamPro.Views;

/// <summary>
/// The base class has the same name as this class, so it is written fully qualified from global::
/// rather than resolving to this class.
/// </summary>
public class KeyboardBindings : global::evdaro.Wpf.CommandBindings.KeyboardBindings
{
    App App;

    public KeyboardBindings() : base()
    {
        // Taken from Application.Current once, at construction; every command handler below goes
        // through it.
        App = Application.Current as App;
    }

    /// <summary>
    /// The enum name is each binding's identity, and OnProcessBinding gets a Commands value back
    /// from the binding through GetCommand, so the names must stay equal to Commands members.
    /// </summary>
    public override List<KeyboardBinding> GetDefaultBindings()
    {
        return
        [
            new(this, Commands.Focus.ToString(), Commands.Focus.ToLocalizedString(Localization.Strings.ResourceManager), Key.F12),
            new(this, Commands.StartRecording.ToString(), Commands.StartRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.Space) { IsDown = true },
            new(this, Commands.StopRecording.ToString(), Commands.StopRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.Space) { IsDown = false },
            new(this, Commands.StopRecording.ToString(), Commands.StopRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.Divide) { IsDown = false },
            new(this, Commands.StartRecording.ToString(), Commands.StartRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.Divide) { IsDown = true },
            new(this, Commands.TriggerRecording.ToString(), Commands.TriggerRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.F8),
            new(this, Commands.ResumeOrPauseGotoNextFrame.ToString(), Commands.ResumeOrPauseGotoNextFrame.ToLocalizedString(Localization.Strings.ResourceManager), Key.Pause),
            new(this, Commands.NextFrame.ToString(), Commands.NextFrame.ToLocalizedString(Localization.Strings.ResourceManager), Key.Right),
            new(this, Commands.NextFrameSkip.ToString(), Commands.NextFrameSkip.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Shift, Key.Right),
            new(this, Commands.PreviousFrame.ToString(), Commands.PreviousFrame.ToLocalizedString(Localization.Strings.ResourceManager), Key.Left),
            new(this, Commands.PreviousFrameSkip.ToString(), Commands.PreviousFrameSkip.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Shift, Key.Left),
            new(this, Commands.FirstFrame.ToString(), Commands.FirstFrame.ToLocalizedString(Localization.Strings.ResourceManager), Key.Home),
            new(this, Commands.LastFrame.ToString(), Commands.LastFrame.ToLocalizedString(Localization.Strings.ResourceManager), Key.End),
            new(this, Commands.PreviousImpulse.ToString(), Commands.PreviousImpulse.ToLocalizedString(Localization.Strings.ResourceManager), Key.PageUp),
            new(this, Commands.NextImpulse.ToString(), Commands.NextImpulse.ToLocalizedString(Localization.Strings.ResourceManager), Key.PageDown),
            new(this, Commands.PreviousBib.ToString(), Commands.PreviousBib.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Shift, Key.PageUp),
            new(this, Commands.NextBib.ToString(), Commands.NextBib.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Shift, Key.PageDown),
            new(this, Commands.PrepareNewMeasurement.ToString(), Commands.PrepareNewMeasurement.ToLocalizedString(Localization.Strings.ResourceManager), Key.M),

            new(this, Commands.Search.ToString(), Commands.Search.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Control, Key.F),
            new(this, Commands.AddBibMarker.ToString(), Commands.AddBibMarker.ToLocalizedString(Localization.Strings.ResourceManager), Key.OemPlus),
            new(this, Commands.AddBibMarker.ToString(), Commands.AddBibMarker.ToLocalizedString(Localization.Strings.ResourceManager), ModifierKeys.Shift, Key.OemPlus),
            new(this, Commands.Help.ToString(), Commands.Help.ToLocalizedString(Localization.Strings.ResourceManager), Key.F1),
            new(this, Commands.StartStopContinousRecording.ToString(), Commands.StartStopContinousRecording.ToLocalizedString(Localization.Strings.ResourceManager), Key.F7)
        ];
    }

    /// <summary>
    /// Manual recording opened by StartRecording, null while none is open; it lets StopRecording
    /// end that same marker and makes a second StartRecording do nothing.
    /// </summary>
    RecordMarkerViewModel manualRecording;
    /// <summary>
    /// Recording opened by the F7 toggle, kept apart from manualRecording so both can be open at
    /// once; null means the next F7 starts one.
    /// </summary>
    RecordMarkerViewModel continuousRecording;

    public override void OnProcessBinding(KeyboardBinding binding)
    {
        switch (binding.GetCommand<Commands>())
        {
            case Commands.Focus:
                App.DockingManager.GetLoadedLayout<DetailsView>().Focus();
                break;
            case Commands.TriggerRecording:
                // The triggered recording is not kept: its end is fixed at queuing time as now
                // plus the configured ManualRecordingDuration, so no stop is queued and each press
                // queues its own recording. With a 10 s duration pressed at 12:00:00, End is
                // 12:00:10.
                App.FrameRecorder.EnqueueStartRecording(new()
                {
                    Timestamp = Clock.DateTimeNow,
                    Channel = "",
                    Type = RecordingTypes.ManualTrigger,
                    End = Clock.TimeNow.Add(App.Helper.Config.Value.ManualRecordingDuration),
                });
                break;
            case Commands.StartRecording:
                if (manualRecording is null)
                {
                    manualRecording = App.FrameRecorder.EnqueueStartRecording(new()
                    {
                        Timestamp = Clock.DateTimeNow,
                        Channel = "",
                        Type = RecordingTypes.Manual,
                    });
                }
                break;
            case Commands.StopRecording:
                if (manualRecording is not null)
                {
                    // End is stamped before the stop is queued, and the field is cleared
                    // afterwards so the next StartRecording opens a new marker.
                    manualRecording.End = Clock.Now;
                    App.FrameRecorder.EnqueueStopRecording(manualRecording);
                    manualRecording = null;
                }
                break;
            // Navigation goes through Competition?., so with no competition loaded these keys do
            // nothing. GotoNextFrame, GotoNextImpulse and GotoNextBib get true for the forward
            // command and false for the backward one; the Skip variants also pass a second true.
            case Commands.NextFrame: App.CompetitionDispatcher.Competition?.GotoNextFrame(true); break;
            case Commands.NextFrameSkip: App.CompetitionDispatcher.Competition?.GotoNextFrame(true, true); break;
            case Commands.PreviousFrame: App.CompetitionDispatcher.Competition?.GotoNextFrame(false); break;
            case Commands.PreviousFrameSkip: App.CompetitionDispatcher.Competition?.GotoNextFrame(false, true); break;
            case Commands.ResumeOrPauseGotoNextFrame:
                App.DockingManager.GetLoadedLayout<NavigationView>().ToggleShowNextRecordingMode();
                break;
            case Commands.PrepareNewMeasurement: App.DockingManager.GetLoadedLayout<MeasurementsView>().PrepareNewMeasurement(); break;
            case Commands.Search: (App.MainWindow as MainWindow).FocusSearchBar(); break;
            case Commands.AddBibMarker: (App.MainWindow as MainWindow).ShowAddBibMarkerDialog(); break;
            case Commands.FirstFrame: App.CompetitionDispatcher.Competition?.GotoFirstRecording(); break;
            case Commands.LastFrame: App.CompetitionDispatcher.Competition?.GotoLastRecording(); break;
            case Commands.NextImpulse: App.CompetitionDispatcher.Competition?.GotoNextImpulse(true); break;
            case Commands.PreviousImpulse: App.CompetitionDispatcher.Competition?.GotoNextImpulse(false); break;
            case Commands.NextBib: App.CompetitionDispatcher.Competition?.GotoNextBib(true); break;
            case Commands.PreviousBib: App.CompetitionDispatcher.Competition?.GotoNextBib(false); break;
            // Reuses the main window's click handler, passing null for sender and event args.
            case Commands.Help: (App.MainWindow as MainWindow).HandleOpenWebsiteClick(null, null); break;
            case Commands.StartStopContinousRecording:
                if (continuousRecording is null)
                {
                    // Unlike the manual recording this one uses channel "R", and the same key both
                    // starts and stops it.
                    continuousRecording = App.FrameRecorder.EnqueueStartRecording(new()
                    {
                        Timestamp = Clock.DateTimeNow,
                        Channel = "R",
                        Type = RecordingTypes.Manual,
                    });
                }
                else
                {
                    continuousRecording.End = Clock.Now;
                    App.FrameRecorder.EnqueueStopRecording(continuousRecording);
                    continuousRecording = null;
                }
                break;
        }
    }
}
