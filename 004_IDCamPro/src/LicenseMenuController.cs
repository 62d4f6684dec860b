/*
 * Works out the current license state from the active licensing mode and turns it into restriction
 * switches plus the text and colour of the main window's license button. The constructor registers
 * online activation and, on non-ARM systems, a dongle with the base view model. Refresh has
 * RefreshOnlineActivation or RefreshDongle fill newState, stateInformation and the licensed camera
 * serials. It then checks the connected cameras against those serials and updates the button on
 * the dispatcher thread. Refresh writes to the button that InitializeAsync fetches, and
 * ShowLicenseInfoAsync opens the information window bound to this controller.
 */
using evdaro.Extensions;
using evdaro.Licensing.Xml.Online;
using evdaro.Wpf.Extensions;
using IDCamPro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed class LicenseMenuController : evdaro.Licensing.Wpf.Windows.LicenseInformationViewModel
{

    private App app;
    /// <summary>
    /// Scratch result of the current Refresh run; it is reset to null at the start and filled by
    /// the mode switch or a helper.
    /// </summary>
    private ActivationState? newState;
    private Button licenseMenuItem = null!;
    /// <summary>
    /// Reason text shown when the state is None. It is never reset at the start of Refresh, so a
    /// reason from an earlier run stays until a helper overwrites it.
    /// </summary>
    private string? stateInformation;
    /// <summary>
    /// Final state after camera checks; Full can still be lowered to None here.
    /// </summary>
    internal ActivationState? State { get; private set; }

    public LicenseMenuController() : base(System.Windows.Application.Current as App, T.License)
    {
        app = System.Windows.Application.Current as App;
        // Ensures a settings object exists before it is handed to AddOnlineActivation, so the base
        // receives a non-null instance.
        if(app.Helper.Settings.Value.OnlineActivation == null)
            app.Helper.Settings.Value.OnlineActivation = new OnlineActivationSettings();

        AddOnlineActivation(app.Helper.Settings.Value.OnlineActivation);
        if(!evdaro.Environment.IsOsArm)
            AddDongle(DongleProduct.IDCam);
        _Update(null, null);
    }

    /// <summary>
    /// Filled only when a license or dongle reports ValidLicensePresent; in every other state it
    /// keeps the serials from the last valid read.
    /// </summary>
    private List<string> licensedCameraSerials = new List<string>();

    public override async Task InitializeAsync()
    {

        MainWindow mw = (System.Windows.Application.Current.MainWindow as MainWindow)!;
        // Refresh sets Content and Background on this button, so the reference is fetched here
        // before the base initialization runs.
        licenseMenuItem = mw.LicenseMenuItem!;

        await base.InitializeAsync();

    }

    public override void Refresh()
    {

        newState = null;

        // Dongle and Manual modes set the state directly; any mode not listed leaves newState
        // null, which then falls back to None.
        switch(this.mode)
        {

            case evdaro.Licensing.LicensingModes.Dongle:
                newState = ActivationState.Dongle;
                break;

            case evdaro.Licensing.LicensingModes.OnlineActivation:
                RefreshOnlineActivation();
                break;

            case evdaro.Licensing.LicensingModes.Server:
                RefreshDongle();
                break;

            case evdaro.Licensing.LicensingModes.Manual:
                newState = ActivationState.Manual;
                break;

        }

        newState ??= ActivationState.None;

        State = newState;


        // Only fills the generic Invalid text when no helper or earlier run supplied a more
        // specific reason.
        if(State == ActivationState.None && stateInformation == null)
            stateInformation = (T.Invalid);

        switch(State)
        {

            case ActivationState.None:
                HideAllRestrictions();
                break;

            case ActivationState.Dongle:
                ShowAllRestrictions();
                break;

            case ActivationState.Full:

                // Every connected camera needs a non-empty serial that matches a licensed serial,
                // ignoring dots and case. For example, a licensed serial 12.345.678 matches a
                // camera reporting 12345678. LINQ All returns true when the camera list is empty,
                // so with no cameras the state stays Full.
                if(!app.CameraDispatcher.Cameras.All(f => f.Value.Serialnumber.IsNotNullOrEmpty() && licensedCameraSerials.Any(f2 => f2.Replace(".", "").Equals(f.Value.Serialnumber.Replace(".", ""), StringComparison.CurrentCultureIgnoreCase))))
                {
                    HideAllRestrictions();
                    State = ActivationState.None;
                    stateInformation = (T.InvalidCamera);
                }
                else
                {
                    ShowAllRestrictions();
                    State = ActivationState.Full;
                }
                break;

            // Licensed, Manual and Trial all reach this branch.
            default:
                ShowAllRestrictions();
                break;
        }

        // Invoke runs synchronously on the UI thread, because WPF controls may only be changed
        // from the thread that owns them.
        app.Dispatcher.Invoke(() =>
        {

            string s;

            switch(State)
            {

                case ActivationState.Dongle:
                    s = T.LicensedToDongle + Dongle.Licensee + "-" + T.LicenseWindowInformationValid;
                    licenseMenuItem.Background = new SolidColorBrush(Colors.Green);
                    break;

                case ActivationState.Licensed:
                    s = T.LicesedTo + Activation.License.Licensee + "-" + T.LicenseWindowInformationValid;
                    licenseMenuItem.Background = new SolidColorBrush(Colors.Green);
                    break;

                case ActivationState.Manual:
                    s = T.LicensedManually + "-" + T.LicenseWindowInformationValid;
                    licenseMenuItem.Background = new SolidColorBrush(Colors.Green);
                    break;

                case ActivationState.Full:
                    string prefix = StringDecoder.GetString(53838);
                    string cameras;
                    // With at most two licensed serials the serials themselves are listed; with
                    // three or more only the count is shown, e.g. 3 followed by the decoded
                    // suffix.
                    if(licensedCameraSerials.Count <= 2)
                        cameras = string.Join(StringDecoder.GetString(57328), licensedCameraSerials);
                    else
                        cameras = licensedCameraSerials.Count + StringDecoder.GetString(57325);
                    s = prefix + cameras + "-" + T.LicenseWindowInformationValid;
                    licenseMenuItem.Background = new SolidColorBrush(Colors.Green);
                    break;

                case ActivationState.None:
                    s = T.LicenseInformationTitle + ": " + stateInformation + "-" + T.LicenseWindowInformationWarning;
                    licenseMenuItem.Background = new SolidColorBrush(Colors.DarkOrange);
                    break;

                case ActivationState.Trial:
                    s = T.LicenseWindowInformationTrial;
                    if(!string.IsNullOrEmpty(Dongle.Licensee))
                        s += ", " + T.LicenseWindowInformationTrialLicensee + ": " + Dongle.Licensee + "-" + T.LicenseWindowInformationWarning;

                    licenseMenuItem.Background = new SolidColorBrush(Colors.DarkOrange);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            licenseMenuItem.Content = s;

            // showMessage comes from the base class; of all states, only Trial raises a message
            // box.
            if(showMessage)
            {

                switch(State)
                {

                    case ActivationState.None:
                    case ActivationState.Dongle:
                    case ActivationState.Full:
                    case ActivationState.Licensed:
                    case ActivationState.Manual:
                        break;

                    case ActivationState.Trial:
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, T.RestrictionModeWarning, T.RestrictionMode, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        });

    }

    /// <summary>
    /// Maps the activation file's state to newState. For ValidLicensePresent, the serial list is
    /// rebuilt from the license's CameraSerial parameters: with any serials the state becomes Full,
    /// otherwise Licensed. A state not listed throws ArgumentOutOfRangeException.
    /// </summary>
    private void RefreshOnlineActivation()
    {

        switch(Activation.State)
        {

            case evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent:
            case evdaro.Licensing.Xml.LicensingStates.LicenseParsingError:
            case evdaro.Licensing.Xml.LicensingStates.LicenseExpired:
            case evdaro.Licensing.Xml.LicensingStates.RestrictionExpired:
            case evdaro.Licensing.Xml.LicensingStates.LicenseForWrongProduct:
            case evdaro.Licensing.Xml.LicensingStates.OnlineActivationExpired:
                newState = ActivationState.None;
                break;

            case evdaro.Licensing.Xml.LicensingStates.Trial:
                newState = ActivationState.Trial;
                break;

            case evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent:
                licensedCameraSerials.Clear();

                foreach(var p in Activation.License!.GetParameters(LicenseParameters.CameraSerial))
                    licensedCameraSerials.Add(p.Value);

                if(licensedCameraSerials.Any())
                    newState = ActivationState.Full;
                else
                    newState = ActivationState.Licensed;

                break;

            default:
                throw new ArgumentOutOfRangeException();

        }

        // Picks a specific reason for None. NoLicenseFilePresent leaves stateInformation
        // untouched, so Refresh shows the generic Invalid text when nothing was set before.
        if(newState == ActivationState.None)
        {

            switch(Activation.State)
            {

                case evdaro.Licensing.Xml.LicensingStates.LicenseForWrongProduct:
                    stateInformation = (T.LicenseInformationWrongProduct);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.LicenseParsingError:
                    stateInformation = (T.LicenseInformationParsingError);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.LicenseExpired:
                    stateInformation = (T.LicenseInformationExpired);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.RestrictionExpired:
                    stateInformation = (T.LicenseInformationRestricted);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent:
                    stateInformation = (T.LicenseInformationValid);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.OnlineActivationExpired:
                    stateInformation = (T.LicenseInformationOnlineActivationExpired);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
                case evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent:
                    break;
            }
        }

    }

    /// <summary>
    /// Same mapping as RefreshOnlineActivation but against the dongle. A valid dongle without
    /// camera serials leaves newState null, which Refresh turns into None. OnlineActivationExpired
    /// is not listed, so it throws here.
    /// </summary>
    private void RefreshDongle()
    {

        switch(Dongle.State)
        {

            case evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent:
            case evdaro.Licensing.Xml.LicensingStates.LicenseParsingError:
            case evdaro.Licensing.Xml.LicensingStates.LicenseExpired:
            case evdaro.Licensing.Xml.LicensingStates.RestrictionExpired:
            case evdaro.Licensing.Xml.LicensingStates.LicenseForWrongProduct:
                newState = ActivationState.None;
                break;

            case evdaro.Licensing.Xml.LicensingStates.Trial:
                newState = ActivationState.Trial;
                break;

            case evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent:
                licensedCameraSerials.Clear();

                foreach(var p in Dongle.GetParameters(LicenseParameters.CameraSerial))
                    licensedCameraSerials.Add(p.Value);

                if(licensedCameraSerials.Any())
                    newState = ActivationState.Full;

                break;

            default:
                throw new ArgumentOutOfRangeException();

        }

        if(newState == ActivationState.None)
        {

            switch(Dongle.State)
            {

                case evdaro.Licensing.Xml.LicensingStates.LicenseForWrongProduct:
                    stateInformation = (T.LicenseInformationWrongProduct);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.LicenseParsingError:
                    stateInformation = (T.LicenseInformationParsingError);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.LicenseExpired:
                    stateInformation = (T.LicenseInformationExpired);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.RestrictionExpired:
                    stateInformation = (T.LicenseInformationRestricted);
                    break;

                case evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent:
                    stateInformation = (T.LicenseInformationValid);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
                case evdaro.Licensing.Xml.LicensingStates.NoLicenseFilePresent:
                    break;

            }
        }

    }

    /// <summary>
    /// Contains no await: ShowDialog blocks until the user closes the window, and only then does
    /// the task complete.
    /// </summary>
    internal override async Task ShowLicenseInfoAsync()
    {

        var lw = new evdaro.Licensing.Wpf.Windows.LicenseInformationWindow(this);
        lw.Owner = this.app.MainWindow;
        // The window is owned by the main window so the dialog stays on top of it.
        lw.SetTheme();

        lw.ShowDialog();

    }

}
