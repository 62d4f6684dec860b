/*
 * Wraps one configured capture source and connects it to the application's shared services. The
 * constructor builds the capture object from the settings and subscribes to its frame, connection
 * and motion events. Each non-null frame is tagged with this camera's position in the dispatcher's
 * camera list, added to the frame buffer and kept as the latest frame for bindings. When motion
 * starts, a recording marker is opened, and it is closed when motion stops. A disconnect restarts
 * device discovery. CameraSettings holds the serializable per-camera options.
 */
using System;
using evdaro.Competition;
using evdaro.CameraCapture;
using IDCamPro.Competition;
using evdaro.Logging;
using IDCamPro.Entities;
using evdaro.Communication;
using evdaro.CameraCapture.Discovery;
using evdaro.Wpf;

namespace IDCamPro.Cameras
{
    public class Camera : NotifyPropertyChanged
    {
        /// <summary>
        /// Taken from Application.Current with "as", so it is null when the running application is
        /// not of type App.
        /// </summary>
        App App;

        public CameraSettings Settings { get; private set; }
        public CameraCaptureBase Value { get; set; }

        /// <summary>
        /// The setter also raises Screenshot because that property is computed from LastFrame, so
        /// bound images refresh with every new frame.
        /// </summary>
        public CameraFrame? LastFrame
        {
            get => _lastFrame;
            private set
            {
                _lastFrame = value;
                OnPropertyChanged("LastFrame");
                OnPropertyChanged("Screenshot");
            }
        }

        /// <summary>
        /// The latest frame's picture, decoded when it is read.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource? Screenshot => LastFrame?.Frame.GetImage();

        /// <summary>
        /// The motion recording that is currently open, or null while no motion is active, so at
        /// most one motion marker is open per camera.
        /// </summary>
        RecordMarkerViewModel? _motionMarker;

        public Camera(CameraSettings cameraSettings)
        {
            App = System.Windows.Application.Current as App;

            Settings = cameraSettings;
            // Create picks the capture implementation from the concrete settings object, and the
            // handlers are attached straight after.
            Value = CameraCaptureBase.Create(cameraSettings.Camera);
            Value.FrameReceived += Value_FrameReceived;
            Value.ConnectionStateChanged += Value_ConnectionStateChanged;
            Value.MotionDetected += Value_MotionDetected;
        }

        private void Value_MotionDetected(object? sender, MotionDetectionEventArgs? e)
        {
            App.Log.Log("Camera Kamerabewegung: " + (e.IsMotion ? "JA" : "NEIN") + " @ " + Settings.Description);

            if (e.IsMotion)
            {
                // Repeated "motion yes" events are ignored while a marker is open, so one
                // continuous motion period yields a single start request.
                if (_motionMarker == null)
                {
                    _motionMarker = App.FrameRecorder.EnqueueStartRecording(
                            new RecordMarkerEntity()
                            {
                                Channel = "Camera",
                                Type = RecordingTypes.MotionDetection,
                                Timestamp = Clock.DateTimeNow,
                            }
                    );
                }
            }
            else
            {
                if(_motionMarker != null)
                {
                    // The end is stamped when the "motion no" event arrives. Clearing the field
                    // afterwards lets the next motion period open a fresh marker.
                    _motionMarker.End = Clock.Now;
                    App.FrameRecorder.EnqueueStopRecording(_motionMarker);
                    _motionMarker = null;
                }
            }
        }


        private void Value_ConnectionStateChanged(object sender, CameraConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == ConnectionState.Disconnected)
            {
                // A lost camera triggers a new discovery search so that it can be found again.
                DeviceDiscovery.Instance.BeginSearch();
            }
        }

        CameraFrame? _lastFrame;

        private void Value_FrameReceived(object sender, FrameReceivedEventHandler e)
        {
            if (e.Frame != null)
            {
                // The camera's index in the dispatcher list is stored in the frame, so frames from
                // different cameras in the shared buffer can be told apart.
                var camFrame = new CameraFrame(this, e.Frame, App.CameraDispatcher.Cameras.IndexOf(this));
                App.FrameBuffer.AddFrame(camFrame);
                LastFrame = camFrame;
            }
        }
    }

    [Serializable]
    public class CameraSettings
    {
        public ICameraCaptureSettings Camera { get; set; }
        public string Description { get; set; }
        public bool ShowInformationString { get; set; } = true;

        /// <summary>
        /// A seconds-based view of TimeShift, for example 1.5 becomes 00:00:01.5. Only this setter
        /// resynchronises frame markers; assigning TimeShift directly stores the value without a
        /// sync. The null-conditional calls mean that, when no App or dispatcher exists, the value
        /// is simply stored.
        /// </summary>
        public double TimeShiftSeconds
        {
            get => TimeShift.TotalSeconds;
            set
            {
                TimeShift = TimeSpan.FromSeconds(value);
                var app = System.Windows.Application.Current as App;
                app?.CameraDispatcher?.SyncFrameMarkers();
            }
        }

        public TimeSpan TimeShift { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Returns the identifying string for the settings type: the NDI name, the webcam device,
        /// or the host for H264 and MJPEG. Any other type, or a null Camera, gives "".
        /// </summary>
        public string Host
        {
            get
            {
                if (Camera is evdaro.CameraCapture.Ndi.NdiCaptureSettings) return ((evdaro.CameraCapture.Ndi.NdiCaptureSettings)Camera).Name;
                if (Camera is evdaro.CameraCapture.Webcam.WebcamCaptureSettings) return ((evdaro.CameraCapture.Webcam.WebcamCaptureSettings)Camera).Device;
                if (Camera is evdaro.CameraCapture.H264.H264CameraSettings) return ((evdaro.CameraCapture.H264.H264CameraSettings)Camera).Host;
                if (Camera is evdaro.CameraCapture.Mjpeg.MjpegCameraSettings) return ((evdaro.CameraCapture.Mjpeg.MjpegCameraSettings)Camera).Host;
                return "";
            }
        }
    }
}
