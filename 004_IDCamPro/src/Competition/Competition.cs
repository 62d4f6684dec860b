/*
 * Keeps one competition's data in a LiteDB file and exposes it to the WPF views as observable
 * collections: captured frames with their JPEG payloads in a separate collection, plus bib
 * markers, impulse record markers, measurements and recordings, all of which share a single
 * markers collection. LoadOrCreate opens the file and fills the view-model collections, and Close
 * saves the settings and disposes the database. New data is written to the database first, and
 * then the view models are inserted in timestamp order on the UI thread. Setting SelectedTimestamp
 * drives navigation: it picks one frame per camera into SelectedFrames and recomputes which
 * markers and recordings match that moment. Each view-model collection has its own lock, which is
 * held while that collection is read or changed.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using evdaro.Competition;
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.Wpf.Extensions;
using IDCamPro.Cameras;
using IDCamPro.Entities;
using LiteDB;
using LiteDB.Engine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IDCamPro.Competition
{
    [Serializable]
    public partial class Competition : ObservableObject
    {
        private App _app;
        /// <summary>
        /// Opened by Load and disposed by Close, so every database member below needs Load to have
        /// run and Close not yet to have run.
        /// </summary>
        private LiteDatabase _db;
        private ILiteCollection<CompetitionSettings> _settingsCollection;
        private ILiteCollection<FrameEntity> _framesCollection;
        private ILiteCollection<FramePayloadEntity> _framesPayloadCollection;
        private ILiteCollection<MarkerEntity> _markersCollection;

        /// <summary>
        /// Each lock guards the view-model collection of the same name, so snapshots and searches
        /// never see a half-finished sorted insert.
        /// </summary>
        internal Lock _framesLock = new Lock();
        internal Lock _bibMarkersLock = new Lock();
        internal Lock _recordMarkersLock = new Lock();
        internal Lock _measurementsLock = new Lock();
        internal Lock _recordingsLock = new Lock();
        internal Lock _emptyRecordMarkersLock = new Lock();

        internal ILiteCollection<Measurement.IReferenceSettings> _cameraReferencesCollection;
        internal ILiteCollection<Measurement.Distortion.DistortionEntity> _distortionCollection;

        /// <summary>
        /// Stays null until the first non-null assignment, because the SelectedTimestamp setter
        /// ignores null.
        /// </summary>
        private DateTime? _selectedTimestamp = null;

        public string Filename { get; set; }
        public CompetitionSettings Settings { get; set; }
        public ObservableCollection<FrameViewModel> Frames { get; set; }
        public ObservableCollection<FrameViewModel> SelectedFrames { get; set; }
        public int CountCameras { get; private set; }

        public ObservableCollection<BibMarkerViewModel> BibMarkers { get; set; }
        public ObservableCollection<RecordMarkerViewModel> RecordMarkers { get; set; }
        /// <summary>
        /// Holds impulse markers that have no bib marker nearby, as filled by RefreshWarningsAsync.
        /// </summary>
        [ObservableProperty] private ObservableCollection<RecordMarkerViewModel> _emptyRecordMarkers = new ObservableCollection<RecordMarkerViewModel>();
        [ObservableProperty] private string _emptyRecordMarkersUpdate = "";
        public ObservableCollection<MeasurementViewModel> Measurements { get; set; }
        public ObservableCollection<RecordingViewModel> Recordings { get; set; }

        /// <summary>
        /// Private, so instances only come from LoadOrCreate, which calls Load before returning.
        /// </summary>
        private Competition() { }

        private void Load()
        {
            // Time values are stored as their Value and read back as a 32-bit integer widened to
            // long.
            _app = (App)Application.Current;
            BsonMapper.Global.RegisterType<Time>(
                (time) => (BsonValue)time.Value,
                (bson) => new Time((long)bson.AsInt32)
                );
            _db = new LiteDatabase(Filename);
            int latestDBversion = 1;
            // UserVersion 0 means the file has not been stamped yet, so it gets version 1. An
            // already stamped file keeps its version.
            if (_db.UserVersion == 0)
            {
                _db.UserVersion = latestDBversion;
            }
            _settingsCollection = _db.GetCollection<CompetitionSettings>("settings");
            // Settings is a single document. The first stored one is used, and one with default
            // values is inserted when the collection is empty.
            Settings = _settingsCollection.FindAll().FirstOrDefault();
            if (Settings == null)
            {
                Settings = new CompetitionSettings();
                _settingsCollection.Insert(Settings);
            }

            _framesCollection = _db.GetCollection<FrameEntity>("frames");
            _framesCollection.EnsureIndex(f => f.Id);
            // Frames begins sorted by Timestamp. Later inserts keep that order through
            // AddSortedFromBehind, which the navigation methods rely on.
            Frames = new ObservableCollection<FrameViewModel>(
                    _framesCollection.FindAll().OrderBy(f => f.Timestamp).Select(
                        f => new FrameViewModel(f) { Timestamp = f.Timestamp }));

            // Derives the camera count from the highest stored camera index. For example, frames
            // from indices 0 and 2 give 3. A mismatch with the configured camera count is only
            // logged.
            int cameraCount = (Frames.MaxBy(f => f.CameraIndex)?.CameraIndex ?? 0) + 1;
            if (cameraCount != _app.Helper.Config.Value.Cameras.Count)
            {
                _app.Log.Log(LogTypes.Warning, $"{cameraCount} cameras found in competition, but {_app.Helper.Config.Value.Cameras.Count} configured in settings");
            }

            _framesPayloadCollection = _db.GetCollection<FramePayloadEntity>("framePayloads");
            _framesPayloadCollection.EnsureIndex(f => f.Id);


            _markersCollection = _db.GetCollection<MarkerEntity>("markers");

            _markersCollection.EnsureIndex(f => f.Id);



            // All marker kinds live in one collection and are split by their entity type, so each
            // typed list below inherits the timestamp order.
            var allMarkers = _markersCollection.FindAll().OrderBy(m => m.Timestamp).ToList();

            Recordings = _app.Mapper.Map<ObservableCollection<RecordingViewModel>>(allMarkers.OfType<RecordingEntity>());
            BibMarkers = _app.Mapper.Map<ObservableCollection<BibMarkerViewModel>>(allMarkers.OfType<BibMarkerEntity>());
            RecordMarkers = _app.Mapper.Map<ObservableCollection<RecordMarkerViewModel>>(allMarkers.OfType<RecordMarkerEntity>());
            Measurements = _app.Mapper.Map<ObservableCollection<MeasurementViewModel>>(allMarkers.OfType<MeasurementEntity>());

            _cameraReferencesCollection = _db.GetCollection<Measurement.IReferenceSettings>("cameraMeasurementReferences");
            _cameraReferencesCollection.EnsureIndex(c => c.CameraIndex);
            _distortionCollection = _db.GetCollection<Measurement.Distortion.DistortionEntity>("cameraDistortions");
            _distortionCollection.EnsureIndex(c => c.CameraIndex);


            // The CollectionChanged handler is attached before SyncCamerasAndFrames pads the list,
            // so HasFrames is already tracking the initial null slots.
            SelectedFrames = new ObservableCollection<FrameViewModel>();
            SelectedFrames.CollectionChanged += SelectedFrames_CollectionChanged;

            SyncCamerasAndFrames();

        }

        /// <summary>
        /// Recomputed on every add, remove or replace, including the per-camera assignments in
        /// SyncCameraFrameMarkers. It is true as soon as any camera slot holds a frame.
        /// </summary>
        private void SelectedFrames_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            HasFrames = SelectedFrames.Any(f => f is not null);
        }

        private void SyncCamerasAndFrames()
        {
            // Slot count is the larger of the live camera count and the highest stored camera index
            // plus one. SelectedFrames is indexed by camera index, so it is padded with nulls or
            // trimmed from the front to exactly CountCameras entries.
            CountCameras = Math.Max(((App)Application.Current).CameraDispatcher.Cameras.Count, Frames.Any() ? Frames.Max(f => f.CameraIndex) + 1 : 0);
            while (SelectedFrames.Count > CountCameras)
            {
                SelectedFrames.RemoveAt(0);
            }
            while (SelectedFrames.Count < CountCameras)
            {
                SelectedFrames.Add(item: null);
            }
        }

        /// <summary>
        /// Empties frames, payloads and markers, leaves settings and camera references in place,
        /// and rebuilds the file. It then reopens, and Close saves Settings before the reload reads
        /// them back.
        /// </summary>
        internal void ClearAll()
        {
            _framesCollection.DeleteAll();
            _markersCollection.DeleteAll();
            _framesPayloadCollection.DeleteAll();
            _db.Rebuild();
            Close();
            Load();
        }

        /// <summary>
        /// Searches only the markers with this exact bib. It takes the first one after the
        /// selection, or wraps to the first one for that bib. For example, with three markers for
        /// "12" and the selection between the second and third, it returns (2, 3). Past the last
        /// one, it returns (0, 3). (0, 0) means the bib has no markers.
        /// </summary>
        internal (int Index, int Count) GotoNextBib(string bib)
        {
            List<BibMarkerViewModel> bibMarkers;
            lock (_bibMarkersLock)
            {
                bibMarkers = BibMarkers.Where(b => b.Bib == bib).ToList();
            }
            // With no selection, the lifted comparison is false for every marker, so the fallback
            // to the first marker is taken.
            var marker = bibMarkers.FirstOrDefault(m => m.TimestampToUse > SelectedTimestamp) ?? bibMarkers.FirstOrDefault();
            if (marker is null)
            {
                return (0, 0);
            }
            var layout = _app.DockingManager.GetLoadedLayout<Views.NavigationView>();
            layout.BibMarkersDataGrid.SelectedItem = marker;
            layout.ScrollAllSelectionsIntoView();
            return (bibMarkers.IndexOf(marker), bibMarkers.Count);
        }

        /// <summary>
        /// Returns whether at least one camera got a frame within the frame interval at this time,
        /// as filled in by the setter's SyncCameraFrameMarkers call.
        /// </summary>
        internal bool GotoTimestamp(DateTime timestamp)
        {
            SelectedTimestamp = timestamp;
            _app.DockingManager.GetLoadedLayout<Views.NavigationView>()
                .ScrollAllSelectionsIntoView();

            return SelectedFrames.Any(f => f is not null);
        }





        /// <summary>
        /// Steps through Frames across all cameras, so a single step moves to the next distinct
        /// frame of any camera. Right-to-left arrival flips the direction, so next with largeGoto
        /// gives step -10 and moves backward.
        /// </summary>
        internal void GotoNextFrame(bool next, bool largeGoto = false)
        {
            int step = largeGoto ? 10 : 1;
            if (!next) step *= -1;
            if (_app.Helper.Config.Value.ArrivalDirection == ArrivalDirections.FromRightToLeft) step *= -1;

            FrameViewModel? newFrame = null;
            lock (_framesLock)
            {
                // A large step skips ten frames past the nearest one, so it lands on the eleventh
                // frame in that direction, or clamps to the first or last frame when fewer exist.
                if (largeGoto)
                {
                    if (step < 0)
                    {
                        // goto next backward
                        newFrame = Frames
                            .Where(f => f.TimestampToUse < SelectedTimestamp)
                            .Reverse()
                            .Skip(10)
                            .FirstOrDefault();
                        // When the selection is null, every comparison is false, so each branch
                        // falls back to the first or last frame.
                        if (newFrame is null)
                        {
                            newFrame = Frames.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // goto next forward
                        newFrame = Frames
                            .Where(f => f.TimestampToUse > SelectedTimestamp)
                            .Skip(10)
                            .FirstOrDefault();
                        if (newFrame is null)
                        {
                            newFrame = Frames.LastOrDefault();
                        }
                    }
                }
                else
                {
                    if (step < 0)
                    {
                        // goto previous backward, find first lower value
                        newFrame = Frames.LastOrDefault(f => f.TimestampToUse < SelectedTimestamp);
                        if (newFrame is null)
                        {
                            newFrame = Frames.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // goto next forward
                        newFrame = Frames.FirstOrDefault(f => f.TimestampToUse > SelectedTimestamp);

                        if (newFrame is null)
                        {
                            // no higher values found, going to last value
                            newFrame = Frames.LastOrDefault();
                        }
                    }
                }
            }

            // Stays null only when Frames is empty, in which case the selection is left unchanged.
            if (newFrame is not null)
            {
                SelectedTimestamp = newFrame.TimestampToUse;
            }
        }

        /// <summary>
        /// A payload shares its frame's id, as set in RecordFrame and RecordFrames. The result is
        /// null when no payload has that id.
        /// </summary>
        internal FramePayloadEntity GetPayload(FrameViewModel frameViewModel)
        {
            return _framesPayloadCollection.FindById(frameViewModel.Id);
        }
        /// <summary>
        /// Decodes the JPEG on demand, and the view model's Image becomes null when no payload
        /// exists.
        /// </summary>
        internal void LoadImage(FrameViewModel frameViewModel)
        {
            var payload = GetPayload(frameViewModel);
            frameViewModel.Image = payload?.JpegBytes.ToBitmapFrame();
        }

        internal System.Drawing.Bitmap? GetBitmap(FrameViewModel frameViewModel)
        {
            var payload = GetPayload(frameViewModel);
            return payload?.JpegBytes.ToBitmap();
        }

        /// <summary>
        /// Writes Settings back before disposing, so changes to Settings reach the file only
        /// through Close or ClearAll.
        /// </summary>
        internal void Close()
        {
            _settingsCollection.Update(Settings);
            _db.Dispose();
        }

        /// <summary>
        /// LiteDatabase creates the file when it does not exist, so the same path serves both
        /// opening and creating a competition.
        /// </summary>
        internal static Competition LoadOrCreate(string filename)
        {
            var competition = new Competition() { Filename = filename };
            competition.Load();
            return competition;
        }

        /// <summary>
        /// The frames are inserted first so they receive their ids, and each payload then takes the
        /// id of the frame at the same index. The lists must therefore be parallel, and
        /// payloadEntities must not be longer than frames.
        /// </summary>
        internal void RecordFrames(IList<FrameEntity> frames, IList<FramePayloadEntity> payloadEntities)
        {
            _framesCollection.InsertBulk(frames);
            for (int index = 0; index < payloadEntities.Count; index++)
            {
                payloadEntities[index].Id = frames[index].Id;
            }
            _framesPayloadCollection.InsertBulk(payloadEntities);
            // Invoke blocks until the UI thread has added every frame, so the bound Frames
            // collection only changes on that thread.
            Application.Current.Dispatcher.Invoke(() =>
                 frames.ForEach(f =>
                 {
                     AddFrameMarker(f);
                 }));
        }

        internal void RecordFrame(FrameEntity frame, FramePayloadEntity payloadEntity)
        {
            _framesCollection.Insert(frame);
            payloadEntity.Id = frame.Id;
            _framesPayloadCollection.Insert(payloadEntity);
            Application.Current.Dispatcher.Invoke(() =>
                AddFrameMarker(frame)
                );
        }

        public DateTime? SelectedTimestamp
        {
            get => _selectedTimestamp;
            // A null assignment is ignored, so the selection cannot be cleared this way. The
            // per-camera frames are refreshed before the matching markers, after observers are
            // notified.
            set
            {
                if (value is null)
                    return;
                _selectedTimestamp = value;
                OnPropertyChanged("SelectedTimestamp");
                SyncCameraFrameMarkers(_selectedTimestamp);
                UpdateMatchingMarkers();
            }
        }

        internal void UpdateMatchingMarkers()
        {
            // Copied into a local so that every query in this call uses the same moment.
            var time = _selectedTimestamp;
            if (time is not null)
            {
                lock (_recordMarkersLock)
                {
                    // A marker matches when its time falls within its kind's matching interval
                    // of the selection. Recordings match only when the selection lies between
                    // their begin and end, inclusive.
                    MatchingImpulseMarkers = RecordMarkers
                    .Where(m => time is not null &&
                        m.TimestampToUse.FallsWithin(time.Value, _app.Helper.Config.Value.MatchingImpulseMarkerIntervalSeconds))
                    .ToList();
                }
                lock (_bibMarkersLock)
                {
                    MatchingBibMarkers = BibMarkers
                            .Where(m => time is not null &&
                        m.TimestampToUse.FallsWithin(time.Value, _app.Helper.Config.Value.MatchingBibMarkerIntervalSeconds))
                    .ToList();
                }
                lock (_recordingsLock)
                {
                    MatchingRecordings = Recordings.Where(
                    m =>
                        time is not null &&
                        m.BeginDateTime <= time.Value && m.EndDateTime >= time.Value
                    ).ToList();
                }
            }
            else
            {
                // Empty lists stand in for no selection, so bindings get empty lists rather than
                // null once this has run.
                MatchingImpulseMarkers = new List<RecordMarkerViewModel>();
                MatchingBibMarkers = new List<BibMarkerViewModel>();
                MatchingRecordings = new List<RecordingViewModel>();
            }
        }

        /// <summary>
        /// The first measurement at or after the selection. It is null when there is no selection
        /// or no measurement that late.
        /// </summary>
        public MeasurementViewModel? SelectedMeasurement
        {
            get
            {
                lock (_measurementsLock)
                {
                    return Measurements
                    .FirstOrDefault(m => m.TimestampToUse >= SelectedTimestamp);
                }
            }
        }

        public void SyncCameraFrameMarkers()
        {
            SyncCameraFrameMarkers(SelectedTimestamp);
        }
        /// <summary>
        /// Resizes SelectedFrames first, so a newly connected camera gets a slot before the loop
        /// fills it.
        /// </summary>
        private void SyncCameraFrameMarkers(DateTime? time)
        {
            SyncCamerasAndFrames();
            if (time is not null)
            {
                for (int cameraIndex = 0; cameraIndex < SelectedFrames.Count; cameraIndex++)
                {
                    // For each camera, picks the earliest frame at or after the time and no more
                    // than FrameIntervalSeconds later. For example, at 10:00:00.000 with a 0.1 s
                    // interval, a frame at 10:00:00.040 is chosen, one at 09:59:59.950 never is,
                    // and if the next one is at 10:00:00.200 the slot becomes null.
                    var frame = Frames.FirstOrDefault(e =>
                        e.CameraIndex == cameraIndex &&
                        (e.TimestampToUse >= time &&
                        ((e.TimestampToUse - time)?.TotalSeconds ?? Double.MaxValue) <= _app.Helper.Config.Value.FrameIntervalSeconds)
                        );
                    SelectedFrames[cameraIndex] = frame;

                }
            }
            else
            {
                for (int cameraIndex = 0; cameraIndex < SelectedFrames.Count; cameraIndex++)
                {
                    // This branch runs only through the public overload before any timestamp has
                    // been selected.
                    SelectedFrames[cameraIndex] = null!;
                }
            }
        }

        [ObservableProperty] private List<BibMarkerViewModel> _matchingBibMarkers;
        [ObservableProperty] private List<RecordingViewModel> _matchingRecordings;
        [ObservableProperty] private List<RecordMarkerViewModel> _matchingImpulseMarkers;
        private MeasurementViewModel? _nextMeasurement;
        public MeasurementViewModel? NextMeasurement
        {
            get { return _nextMeasurement; }
            set
            {
                _nextMeasurement = value;
                OnPropertyChanged("NextMeasurement");
            }
        }
        /// <summary>
        /// Arms a one-shot jump: AddRecordMarker records the marker time while this is set, and the
        /// next frame at or after that time triggers the jump.
        /// </summary>
        public bool ShowNextFrame { get; set; } = false;
        public DateTime ShowNextFrameTime { get; set; }

        private bool _hasFrames;
        public bool HasFrames
        {
            get { return _hasFrames; }
            set
            {
                _hasFrames = value;
                OnPropertyChanged("HasFrames");
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher calls in RecordFrame and RecordFrames.
        /// </summary>
        private void AddFrameMarker(FrameEntity entity)
        {
            var frame = new FrameViewModel(entity) { Timestamp = entity.Timestamp };
            lock (_framesLock)
            {
                Frames.AddSortedFromBehind(frame, TimestampComparer.Instance);
            }
            AddMarker(frame);

            // Only frames at or after the recorded marker time trigger the jump. ShowNextFrame is
            // then cleared in every mode, including None.
            if (ShowNextFrame && frame.TimestampToUse >= ShowNextFrameTime)
            {
                switch (((App)Application.Current).Helper.Config.Value.ShowNextRecordingMode)
                {
                    case ShowNextRecordingModes.GotoNextFrame:
                        SelectedTimestamp = ShowNextFrameTime;
                        break;
                    // Sets the mode to None before jumping, so after this jump no later marker
                    // will move the view until the mode is set again.
                    case ShowNextRecordingModes.GotoNextFrameAndStop:
                        ((App)Application.Current).Helper.Config.Value.ShowNextRecordingMode = ShowNextRecordingModes.None;
                        SelectedTimestamp = ShowNextFrameTime;
                        break;
                    case ShowNextRecordingModes.None:
                        break;
                    default:
                        break;
                }
                ShowNextFrame = false;
            }
        }

        /// <summary>
        /// Inserting first lets LiteDB assign the id, which is copied back so that later Update and
        /// Remove calls target the same document.
        /// </summary>
        internal void AddMeasurement(MeasurementViewModel measurementViewModel)
        {
            var entity = _app.Mapper.Map<MeasurementEntity>(measurementViewModel);
            _markersCollection.Insert(entity);
            measurementViewModel.Id = entity.Id;
            lock (_measurementsLock)
            {
                Measurements.AddSortedFromBehind(measurementViewModel, TimestampComparer.Instance);
            }
            AddMarker(measurementViewModel);
        }

        internal void RemoveMeasurement(MeasurementViewModel measurementViewModel)
        {
            // Removed from the database by id and from the list by reference. The other view-model
            // collections are untouched.
            _markersCollection.Delete(measurementViewModel.Id);
            lock (_measurementsLock)
            {
                Measurements.Remove(measurementViewModel);
            }
        }

        /// <summary>
        /// Overwrites the stored document whose id matches the view model's, using the mapped
        /// fields.
        /// </summary>
        internal void UpdateMeasurement(MeasurementViewModel measurementViewModel)
        {
            var entity = _app.Mapper.Map<MeasurementEntity>(measurementViewModel);
            _markersCollection.Update(entity);
        }

        /// <summary>
        /// Inserted before mapping, so the view model carries the id the insert assigned.
        /// </summary>
        internal void AddBibMarker(BibMarkerEntity bibMarker)
        {
            _markersCollection.Insert(bibMarker);
            var viewModel = _app.Mapper.Map<BibMarkerViewModel>(bibMarker);
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (_bibMarkersLock)
                {
                    BibMarkers.AddSortedFromBehind(viewModel, TimestampComparer.Instance);
                }
                AddMarker(viewModel);
            });
            // Only the first camera that is a FileImage gets the overlay, and the bib text shows
            // for half a second.
            if (_app.CameraDispatcher.Cameras.FirstOrDefault(c => c.Value is evdaro.CameraCapture.File.FileImage)?.Value is evdaro.CameraCapture.File.FileImage fileCamera)
            {
                fileCamera.AddInfo($"Bib {viewModel.Bib} @ {viewModel.Timestamp:HH:mm:ss.ffff}", TimeSpan.FromSeconds(0.5));
            }

        }

        internal RecordMarkerViewModel AddRecordMarker(RecordMarkerEntity recordMarker)
        {
            _markersCollection.Insert(recordMarker);
            // Only an armed ShowNextFrame captures the time. When disarmed, ShowNextFrameTime
            // keeps its previous value.
            if (ShowNextFrame)
            {
                ShowNextFrameTime = recordMarker.Timestamp;
            }
            var viewModel = _app.Mapper.Map<RecordMarkerViewModel>(recordMarker);
            // Invoke waits for the UI thread, so the returned view model is already in
            // RecordMarkers.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (_recordMarkersLock)
                {
                    RecordMarkers.AddSortedFromBehind(viewModel, TimestampComparer.Instance);
                }
                AddMarker(viewModel);
            });
            return viewModel;
        }
        internal void AddRecording(RecordingViewModel recordingViewModel)
        {
            // A null view model is ignored, and nothing is written.
            if (recordingViewModel is null)
            {
                return;
            }
            var entity = _app.Mapper.Map<RecordingEntity>(recordingViewModel);
            _markersCollection.Insert(entity);
            recordingViewModel.Id = entity.Id;
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (_recordingsLock)
                {
                    Recordings.AddSortedFromBehind(recordingViewModel, TimestampComparer.Instance);
                }

                AddMarker(recordingViewModel);
            });
        }

        private void AddMarker(MarkerViewModel viewModel)
        {
        }

        internal void UpdateRecording(RecordingViewModel viewModel)
        {
            var entity = _app.Mapper.Map<RecordingEntity>(viewModel);
            _markersCollection.Update(entity);
        }

        internal void UpdateBib(BibMarkerViewModel viewModel)
        {
            var entity = _app.Mapper.Map<BibMarkerEntity>(viewModel);
            _markersCollection.Update(entity);
        }
        internal void UpdateRecord(RecordMarkerViewModel viewModel)
        {
            var entity = _app.Mapper.Map<RecordMarkerEntity>(viewModel);
            _markersCollection.Update(entity);
        }

        /// <summary>
        /// Jumps to the raw Timestamp of the last recording in list order, while matching compares
        /// BeginDateTime and EndDateTime.
        /// </summary>
        public void GotoLastRecording()
        {
            RecordingViewModel? lastRecording;
            lock (_recordingsLock)
            {
                lastRecording = Recordings.LastOrDefault();
            }
            if (lastRecording is null)
            {
                return;
            }
            SelectedTimestamp = lastRecording.Timestamp;
        }


        public void GotoFirstRecording()
        {
            RecordingViewModel? firstRecording;
            lock (_recordingsLock)
            {
                firstRecording = Recordings.FirstOrDefault();
            }
            if (firstRecording is null)
            {
                return;
            }
            SelectedTimestamp = firstRecording.Timestamp;
        }
        /// <summary>
        /// Clamps instead of wrapping: past the last marker, next stays on the last one, and before
        /// the first, previous stays on the first one. The comparison uses TimestampToUse, but the
        /// jump uses Timestamp.
        /// </summary>
        public void GotoNextImpulse(bool next)
        {
            RecordMarkerViewModel? goToMarker = null;
            lock (_recordMarkersLock)
            {
                if (next)
                {
                    goToMarker = RecordMarkers
                    .FirstOrDefault(r => r.TimestampToUse > SelectedTimestamp);
                }
                else
                {
                    goToMarker = RecordMarkers
                    .LastOrDefault(r => r.TimestampToUse < SelectedTimestamp);
                }
                if (goToMarker is null)
                {
                    goToMarker = next ? RecordMarkers.LastOrDefault() : RecordMarkers.FirstOrDefault();
                }
            }

            if (goToMarker is null)
            {
                return;
            }
            SelectedTimestamp = goToMarker.Timestamp;
        }

        /// <summary>
        /// Same clamped stepping as GotoNextImpulse, but over all bib markers regardless of bib
        /// value.
        /// </summary>
        public void GotoNextBib(bool next)
        {
            BibMarkerViewModel? goToMarker = null;
            lock (_bibMarkersLock)
            {
                if (next)
                {
                    goToMarker = BibMarkers
                    .FirstOrDefault(r => r.TimestampToUse > SelectedTimestamp);
                }
                else
                {
                    goToMarker = BibMarkers
                    .LastOrDefault(r => r.TimestampToUse < SelectedTimestamp);
                }
                if (goToMarker is null)
                {
                    goToMarker = next ? BibMarkers.LastOrDefault() : BibMarkers.FirstOrDefault();
                }
            }

            if (goToMarker is null)
            {
                return;
            }
            SelectedTimestamp = goToMarker.Timestamp;
        }

        /// <summary>
        /// Snapshots both lists under their locks, then scans on a worker thread, so edits made
        /// during the scan do not affect this run.
        /// </summary>
        internal async Task RefreshWarningsAsync()
        {
            EmptyRecordMarkers.Clear();
            List<RecordMarkerViewModel> recordMarkers;
            lock (_recordMarkersLock)
            {

                recordMarkers = RecordMarkers.ToList();

            }
            List<BibMarkerViewModel> bibMarkers;
            lock (_bibMarkersLock)
            {
                bibMarkers = BibMarkers.ToList();
            }

            await Task.Run(() =>
            {
                int count = 0;
                // Enumeration keeps list order, so the warnings are added in timestamp order.
                foreach (RecordMarkerViewModel recordMarker in recordMarkers.AsParallel().AsOrdered())
                {
                    if (!bibMarkers.Any(b => b.Timestamp.FallsWithin(recordMarker.Timestamp, _app.Helper.Config.Value.MatchingBibMarkerIntervalSeconds)))
                    {
                        // The list is bound to the warnings grid, so it is changed on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            lock (_emptyRecordMarkersLock)
                            {
                                EmptyRecordMarkers.Add(recordMarker);
                            }
                        });
                    }
                    // Reports progress every 100 markers. For 350 markers it shows 0/350, 100/350,
                    // 200/350 and 300/350, then an empty string when the scan is done.
                    if ((count % 100) == 0)
                    {
                        EmptyRecordMarkersUpdate = $"{count}/{recordMarkers.Count}";
                    }
                    count++;
                }
                EmptyRecordMarkersUpdate = "";
            });
        }


        /// <summary>
        /// Each marker is removed from the list and from the database by id while the lock is held.
        /// </summary>
        internal void DeleteBibMarkers(List<BibMarkerViewModel> selectedbibMarkers)
        {
            lock (_bibMarkersLock)
            {
                foreach (var bibMarker in selectedbibMarkers)
                {
                    BibMarkers.Remove(bibMarker);
                    _markersCollection.Delete(bibMarker.Id);
                }
            }
        }

        internal void DeleteRecordMarkers(List<RecordMarkerViewModel> selectedRecordMarkers)
        {
            lock (_recordMarkersLock)
            {
                foreach (var recordMarker in selectedRecordMarkers)
                {
                    RecordMarkers.Remove(recordMarker);
                    _markersCollection.Delete(recordMarker.Id);
                }
            }
        }

        internal void DeleteRecordings(List<RecordingViewModel> selectedRecordings)
        {
            lock (_recordingsLock)
            {
                foreach (var recording in selectedRecordings)
                {
                    Recordings.Remove(recording);
                    _markersCollection.Delete(recording.Id);
                }
            }
        }

        /// <summary>
        /// The payload is deleted with the same id as its frame, which relies on the shared id set
        /// when the frame was recorded.
        /// </summary>
        internal void DeleteFrames(List<FrameViewModel> frames)
        {
            lock (_framesLock)
            {
                foreach (var frame in frames)
                {
                    Frames.Remove(frame);
                    _framesCollection.Delete(frame.Id);
                    _framesPayloadCollection.Delete(frame.Id);
                }
            }
        }

        internal void RebuildDatabase()
        {
            // Rewrites the database file in place, and the open connection is kept.
            _db!.Rebuild();
        }
    }
}
