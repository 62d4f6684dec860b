/*
 * Listens on the camera exchange connection whose settings come from the app config. Each received
 * block of bytes is decoded as UTF-8. Any block that contains "trigger", in any letter case,
 * starts a motion detection recording on the UI thread through the app's FrameRecorder, and that
 * recording lasts the configured manual recording duration. Initialize re-reads the port settings
 * and reconnects the instance held by App.
 */
using evdaro.Communication;
using IDCamPro.Entities;
using System.Text;
using System.Windows;
using evdaro.Extensions;

namespace IDCamPro.Communication;

public class CameraExchange : evdaro.Communication.Communication
{
    private readonly App _app;

    public CameraExchange() :
        base(((Application.Current as App)!).Helper.Config.Value.CameraExchangePort)
    {
        _app = (Application.Current as App)!;
    }

    public void Initialize()
    {
        Settings = _app.Helper.Config.Value.CameraExchangePort;
        (Application.Current as App)!.CameraExchange.Reconnect();
    }


    public override void OnBytesReceived(BytesReceivedEventArgs e)
    {
        var receivedString = Encoding.UTF8.GetString(e.Bytes);

        // The match is a substring test, so "TRIGGER" or "xtriggerx" anywhere in the block also
        // starts a recording.
        if (receivedString.Contains("trigger", StringComparison.CurrentCultureIgnoreCase))
            _app.Dispatcher.Invoke(TriggerMotionDetectionRecording);

        base.OnBytesReceived(e);
    }

    private void TriggerMotionDetectionRecording()
    {
        // Timestamp is taken from DateTime.Now, while End is the competition clock's Now plus
        // ManualRecordingDuration.
        _app.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity
        {
            Type = RecordingTypes.MotionDetection,
            Channel = "Manual trigger camera_exchange",
            Timestamp = DateTime.Now,
            End = evdaro.Competition.Clock.Now.Add(this._app.Helper.Config.Value.ManualRecordingDuration)
        });
    }
}
