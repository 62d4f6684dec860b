/*
 * Collects a bib for a fixed evaluation time and turns it into a bib marker. The constructor
 * stores the time, and OnAddBibMarker copies it into the editable time box. While the bib is
 * typed, the dialog shows which lap the new marker would be. OnOk adds the marker to the
 * competition, optionally pushes it to RaceResult, and sends it on through the exchange. It then
 * takes nearby record markers out of the empty set and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using IDCamPro.Entities;
using IDCamPro.Localization;
using RaceResultStrings = evdaro.RaceResult.Wpf.Localization.Strings;

namespace IDCamPro.Dialogs;

/// <summary>
/// Interaction logic for AddBibMarkerDialog.xaml
/// </summary>
public partial class AddBibMarkerDialog : Window
{
	private readonly App _app;
	private readonly DateTime _evaluationTime;
	internal string Bib;
	/// <summary>
	/// Set on the first OnOk call so later calls return at once; Enter in the bib box and the OK
	/// button both reach OnOk, and its await leaves room for a repeat.
	/// </summary>
	private bool _okHandled;


	public AddBibMarkerDialog(DateTime evaluationTime)
	{
		_app = Application.Current as App;
		_evaluationTime = evaluationTime;
		Owner = Application.Current.MainWindow;
		this.SetTheme();
		InitializeComponent();
	}

	private void OnAddBibMarker(object sender, EventArgs e)
	{
		// Uses the same format OnOk parses, so an untouched box parses back to the evaluation time
		// of day.
		TimeTextBox.Text = _evaluationTime.ToString("HH:mm:ss.fff");
	}

	private void OnBibChanged(object sender, TextChangedEventArgs e)
	{
		Bib = BibTextBox.Text;

		// With no positive expected lap count, the lap text and its background are left unchanged.
		if (_app.Helper.Config.Value.ExpectedLapsCount > 0)
		{
			// Existing markers for this bib plus one: with 3 expected laps, two existing markers
			// give lap 3 and no highlight, while three give lap 4 and the over-count brush.
			var lapsRecorded = _app.CompetitionDispatcher.Competition.BibMarkers.Where(c => c.Bib == this.Bib).Count() + 1;

			LapsTextBlock.Text = lapsRecorded.ToOrdinalString() + " " + "Runde";

			if (lapsRecorded > _app.Helper.Config.Value.ExpectedLapsCount)
			{
				LapsTextBlock.Background = FindResource("FilterButtonHighlightedBrush") as Brush;
			}
			else if (lapsRecorded < _app.Helper.Config.Value.ExpectedLapsCount)
			{
				LapsTextBlock.Background = FindResource("BibMarkerMissedBrush") as Brush;
			}
			else
			{
				LapsTextBlock.ClearValue(TextBlock.BackgroundProperty);
			}
		}
	}
	private void OnBibCompleted(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter)
		{
			e.Handled = false;
			// OnOk ignores its arguments, so passing null is enough here.
			OnOk(null, null);
		}
		else if (e.Key == Key.Escape)
		{
			e.Handled = false;
			DialogResult = false;
			Close();
		}
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		PushToRaceResultCheckBox.IsChecked = _app.RaceResult.IsTimePushEnabled;
	}

	private void FocusBibTextBox(object sender, RoutedEventArgs e)
	{
		BibTextBox.Focus();
	}

	private void OnCancel(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}

	private async void OnOk(object sender, RoutedEventArgs e)
	{
		if (_okHandled)
		{
			return;
		}

		_okHandled = true;

		// The time box is editable and gives the time of day on the evaluated frame's date; if the
		// text no longer matches this exact format the parse fails and the marker gets
		// DateTime.MinValue rather than an error.
		var time = DateTime.TryParseExact(TimeTextBox.Text, "HH:mm:ss.fff", null, DateTimeStyles.None, out var timeOfDay)
			? _evaluationTime.Date + timeOfDay.TimeOfDay : DateTime.MinValue;

		var channel = _app.Helper.Config.Value.ManualBibChannel;

		var bibMarker = new BibMarkerEntity
		{
			Bib = BibTextBox.Text,
			Timestamp = time,
			Channel = channel
		};

		// Added before the push, so a failed push shows an error but keeps the marker and goes on.
		_app.CompetitionDispatcher.Competition.AddBibMarker(bibMarker);
		
		if (PushToRaceResultCheckBox.IsChecked ?? false)
		{
			try
			{
				await _app.RaceResult.PushTimeAsync(bibMarker);
			}
			catch (Exception ex)
			{
				MessageBox.Show(RaceResultStrings.RaceResultException.Format(ex.Message), Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		_app.Exchange.SendBibMarkerIfEnabled(bibMarker);

		List<RecordMarkerViewModel> matchingRecordMarkers;
		// Takes a snapshot under the list lock, then removes each entry under the separate
		// empty-marker lock.
		lock (_app.CompetitionDispatcher.Competition.RecordMarkers)
		{
			matchingRecordMarkers = _app.CompetitionDispatcher.Competition.RecordMarkers
				.Where(c => c.Timestamp.FallsWithin(time, _app.Helper.Config.Value.MatchingImpulseMarkerIntervalSeconds)).ToList();
		}
		foreach (var recordMarker in matchingRecordMarkers)
		{
			lock (_app.CompetitionDispatcher.Competition._emptyRecordMarkersLock)
			{
				if (_app.CompetitionDispatcher.Competition.EmptyRecordMarkers.Contains(recordMarker))
				{
					_app.CompetitionDispatcher.Competition.EmptyRecordMarkers.Remove(recordMarker);
				}
			}
		}
		DialogResult = true;
		Close();
	}

	private void OnClosing(object sender, CancelEventArgs e)
	{
	}

	private void OnPushToRaceResultChecked(object sender, RoutedEventArgs e)
	{
		if (!_app.RaceResult.IsConnected)
		{
			// Unticks the box again when RaceResult is not connected, so OnOk will not push.
			PushToRaceResultCheckBox.IsChecked = false;
			return;
		}

	}
}
