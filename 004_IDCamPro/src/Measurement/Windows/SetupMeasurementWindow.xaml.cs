/*
 * Lets the user set up the measurement reference for one camera. On initialization it loads the
 * settings stored for that camera index in the competition, or creates and stores a radial
 * default, and hands them with one MeasurementViewModel to MeasurementControl. Measurement changes
 * from the active reference are shown as text. The menu entries replace the stored settings with a
 * new radial or segmented reference, reapply it and reattach the handler. Closing writes
 * cameraReferenceSettings back, and the reference can be exported as JSON together with a PNG
 * snapshot.
 */
using AutoMapper;
using evdaro.Extensions;
using evdaro.Wpf.Settings;
using IDCamPro.Cameras;
using IDCamPro.Competition;
using IDCamPro.Helper;
using IDCamPro.Measurement.References;
using IDCamPro.Measurement.UserControls;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using static IDCamPro.Helper.Pictures;
using evdaro.Wpf.Extensions;
using evdaro.CameraCapture;

namespace IDCamPro.Measurement.Windows;

/// <summary>
/// Interaction logic for SetupMeasurementWindow.xaml
/// </summary>
public partial class SetupMeasurementWindow : Window
{
	/// <summary>
	/// Selects the camera in app.CameraDispatcher.Cameras and is the key for the stored reference
	/// settings.
	/// </summary>
	private readonly int cameraIndex;
	private readonly App app;
	/// <summary>
	/// The settings being edited; the radial and segmented menu handlers replace them, and the
	/// Closing handler writes them back.
	/// </summary>
	private IReferenceSettings cameraReferenceSettings;
	private MeasurementViewModel _measurementViewModel;
	private Camera camera;

	public SetupMeasurementWindow(int cameraIndex)
	{
		this.cameraIndex = cameraIndex;
		app = Application.Current as App;
		this.SetTheme();
		InitializeComponent();
	}

	private void setupMeasurementWindow_Initialized(object sender, EventArgs e)
	{
		new WindowPersistance(this, app.Helper.Config.Value.SetupMeasurementWindowPosition);

		// Created once and reused for every reference applied in this window.
		_measurementViewModel = new MeasurementViewModel
		{
			Timestamp = DateTime.MinValue,
			CameraIndex = cameraIndex,
			ClickedPoint = new Point(50, 50)
		};
		this.camera = app.CameraDispatcher.Cameras[cameraIndex];

		if (app.CompetitionDispatcher.Competition != null)
		{
			// A failing lookup is swallowed, so a new radial default is created and inserted below
			// instead.
			try
			{
				cameraReferenceSettings = app.CompetitionDispatcher.Competition.
					_cameraReferencesCollection.FindOne(x => x.CameraIndex == cameraIndex);
			}
			catch (Exception)
			{
			}
			if (cameraReferenceSettings == null)
			{
				cameraReferenceSettings = new RadialReferenceSettingsEntity
				{
					CameraIndex = cameraIndex
				};
				app.CompetitionDispatcher.Competition.
							_cameraReferencesCollection.Insert(cameraReferenceSettings);
			}
		}
		// Without a competition a default radial reference is used, stored nowhere.
		cameraReferenceSettings ??= new RadialReferenceSettingsEntity { CameraIndex = cameraIndex };
		// Bindings on the window resolve against the camera.
		DataContext = camera;
		// The handler must be attached after ApplyReferenceSettings, because Reference refers to
		// the instance that call just set up.
		MeasurementControl.ApplyReferenceSettings(_measurementViewModel, cameraReferenceSettings);
		MeasurementControl.Reference.MeasurementChanged +=
			Reference_MeasurementChanged;
		// The info text names the concrete reference type built from the settings.
		InfoTextBlock.Text = $"Camera [{cameraIndex}] - " +
			$"{MeasurementControl.Reference.GetType().Name}";
	}

	private void Reference_MeasurementChanged(object sender,
		MeasurementChangedEventArgs e)
	{
		// A null InfoString shows as empty text.
		MeasurementTextBlock.Text = e.Measurement.InfoString ?? "";
	}

	private void setupMeasurementWindow_Closing(object sender, CancelEventArgs e)
	{
		// Writes back any edits made to the reference while the window was open, when a
		// competition is loaded.
		app.CompetitionDispatcher.Competition?._cameraReferencesCollection.
			Update(cameraReferenceSettings);
	}

	private void setupShowSettings_Click(object sender, RoutedEventArgs e)
	{
		cameraReferenceSettings.ShowSettingsWindow(@this: this);
	}

	private void setupOpenCV_Click(object sender, RoutedEventArgs e)
	{
		var reference = MeasurementControl.Reference;
		if (reference == null)
		{
			return;
		}
		OpenCvWindow.Show(reference);
	}

	private void chkSetupBack_Checked(object sender, RoutedEventArgs e)
	{
		// One handler serves both checking and unchecking. Clearing the local value lets the
		// window's styled or themed background apply again.
		if ((sender as System.Windows.Controls.CheckBox).IsChecked.GetValueOrDefault())
		{
			Background = new SolidColorBrush(Colors.White);
		}
		else
		{
			ClearValue(BackgroundProperty);
		}
	}

	private void setupCameraReference_Click(object sender, RoutedEventArgs e)
	{
		(sender as FrameworkElement).OpenContextMenu();
	}

	private void setupSaveReference_Click(object sender, RoutedEventArgs e)
	{
		SaveFileDialog saveFileDialog = new();
		saveFileDialog.Filter = "Referenze|*.ref|Alle Dateien|*.*";
		// Cancelling the dialog exports nothing, neither JSON nor image.
		if (saveFileDialog.ShowDialog().GetValueOrDefault() == false)
		{
			return;
		}
		// Each settings type is deep-copied and the copy's Id is cleared, so the exported JSON
		// carries no database id while the stored instance keeps its own. Any other settings type
		// writes no JSON, but the image below is still saved.
		switch (cameraReferenceSettings)
		{
			case RadialReferenceSettingsEntity radialReference:
				RadialReferenceSettingsEntity radialCopy = radialReference.DeepCopy();
				radialCopy.Id = null;
				var radialJson = System.Text.Json.JsonSerializer.Serialize(radialCopy);
				File.WriteAllText(saveFileDialog.FileName, radialJson);
				break;
			case SegmentedReferenceSettingsEntity segmentedReference:
				SegmentedReferenceSettingsEntity segmentedCopy = segmentedReference.DeepCopy();
				segmentedCopy.Id = null;
				var segmentedJson = System.Text.Json.JsonSerializer.Serialize(segmentedCopy);
				File.WriteAllText(saveFileDialog.FileName, segmentedJson);
				break;
		}

		//Save the current image
		var image = PanZoomPanel.CopyAsBitmap();
		// The snapshot goes into the same folder with the same base name; for example, pool.ref
		// gives pool.png.
		image.Save(Path.GetDirectoryName(saveFileDialog.FileName) + @"\" +
			Path.GetFileNameWithoutExtension(saveFileDialog.FileName) + ".png");
	}

	private void LiveModeCheckBox_Checked(object sender, RoutedEventArgs e)
	{
		// Does nothing while MeasurementImage is not yet assigned.
		if (MeasurementImage == null)
		{
			return;
		}
		if (LiveModeCheckBox.IsChecked.GetValueOrDefault())
		{
			// A default-mode binding follows Screenshot changes. The OneTime binding below takes
			// the current value once and so freezes the shown image.
			MeasurementImage.SetBinding(System.Windows.Controls.Image.SourceProperty,
				new System.Windows.Data.Binding("Screenshot"));
		}
		else
		{
			MeasurementImage.SetBinding(System.Windows.Controls.Image.SourceProperty,
				new System.Windows.Data.Binding("Screenshot")
				{
					Mode = System.Windows.Data.BindingMode.OneTime
				});
		}
	}

	private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
	{
		if (e.Key == System.Windows.Input.Key.F5)
		{
			// F5 flips live mode from anywhere in the window, because PreviewKeyDown sees the key
			// before the focused control does.
			LiveModeCheckBox.IsChecked = !LiveModeCheckBox.IsChecked.Value;
		}
	}

	private void menuSetupRadial_Click(object sender, RoutedEventArgs e)
	{
		var radialReference = new RadialReferenceSettingsEntity()
		{
			CameraIndex = cameraIndex,
			Direction = MeasurementDirections.Radial
		};
		// All stored references for this camera index are deleted before the new one is inserted,
		// so exactly one remains for it. Without a competition, nothing is stored.
		app.CompetitionDispatcher.Competition?._cameraReferencesCollection.
			DeleteMany(x => x.CameraIndex == cameraIndex);
		app.CompetitionDispatcher.Competition?._cameraReferencesCollection.
			Insert(radialReference);
		cameraReferenceSettings = radialReference;
		MeasurementControl.ApplyReferenceSettings(_measurementViewModel, radialReference);
		// The handler is attached again because a new reference instance replaces the previous
		// one.
		MeasurementControl.Reference.MeasurementChanged +=
			Reference_MeasurementChanged;
	}

	private void menuSetupSegmented_Click(object sender, RoutedEventArgs e)
	{
		var segmentedReference = new SegmentedReferenceSettingsEntity()
		{
			CameraIndex = cameraIndex,
			Direction = MeasurementDirections.DistanceX
		};
		// The segmented reference starts with two preset lines at offsets 0 and 20.
		segmentedReference.Lines = [
			new() {
				Offset = 0,
				PointA = new(50, 50),
				PointB = new(40, 300)
			},
			new() {
				Offset = 20,
				PointA = new (300, 80),
				PointB = new(310, 310)
			}];
		app.CompetitionDispatcher.Competition?._cameraReferencesCollection.
			DeleteMany(x => x.CameraIndex == cameraIndex);
		app.CompetitionDispatcher.Competition?._cameraReferencesCollection.
			Insert(segmentedReference);
		cameraReferenceSettings = segmentedReference;
		MeasurementControl.ApplyReferenceSettings(_measurementViewModel, segmentedReference);
		// As in the radial handler, the handler is attached to the new Reference instance.
		MeasurementControl.Reference.MeasurementChanged +=
			Reference_MeasurementChanged;
	}
}
