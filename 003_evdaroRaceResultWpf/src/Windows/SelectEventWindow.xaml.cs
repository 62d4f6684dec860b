/*
 * Shows a modal list of events and writes the chosen event's Id into the supplied settings. It
 * preselects the stored event on load, narrows the list as the user types a search, and accepts on
 * the select button or a double-click. DialogResult tells the caller whether a choice was
 * committed.
 */
using evdaro.Communication.Timing.Raceresult;
using evdaro.Extensions;
using evdaro.RaceResult.WebServer.Event;
using evdaro.RaceResult.WebServer.Events;
using evdaro.RaceResult.Wpf.Localization;
using evdaro.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace evdaro.RaceResult.Wpf.Windows
{
	/// <summary>
	/// Interaction logic for SelectEventWindow.xaml
	/// </summary>
	public partial class SelectEventWindow : Window
	{
		#region private readonly field(s)
		private readonly EventsClient _eventsClient;
		private readonly IRaceResultEventSettings _settings;
		#endregion

		#region private field(s)
		private List<EventModel> _events;
		#endregion

		#region public Property(s)
		public List<EventModel> Events
		{
			get { return _events; }
			private set { _events = value; }
		}
		#endregion

		#region ctor
		public SelectEventWindow(EventsClient eventsClient, IRaceResultEventSettings eventSettings, List<EventModel> events)
		{
			this.SetTheme();
			// Ties the dialog to the application's main window so it stays in front of it.
			this.Owner = Application.Current.MainWindow;

			this._eventsClient = eventsClient;
			this._settings = eventSettings;

			this.Events = events;

			this.InitializeComponent();
		}
		#endregion

		#region event handling fields
		private void EventsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Reuses the select handler, which ignores its arguments, so a double-click commits
			// whatever is currently selected.
			this.EventSelectButton_Click(null, null);
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Bindings in the markup resolve against the window itself, and this is where the
			// Events list becomes their source.
			this.DataContext = this;

			// Preselects the event whose Id equals the stored EventId; with no match, nothing is
			// selected.
			EventsListBox.SelectedItem = Events.FirstOrDefault(x => x.Id == _settings.EventId);
		}
		
		private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Setting Filter on the list's default view refreshes it, so each keystroke re-runs
			// FilterEvents over every event.
			CollectionViewSource.GetDefaultView(this.Events).Filter = FilterEvents;
		}

		private void EventSelectButton_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected, EventId is set to null rather than keeping its old value.
			this._settings.EventId = (this.EventsListBox.SelectedItem as EventModel)?.Id;

			this.DialogResult = true;
			this.Close();
		}

		private void EventCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
		#endregion

		#region private utils method(s)
		private bool FilterEvents(object obj)
		{
			// An empty search matches everything; otherwise Name or Id must contain the text,
			// ignoring case, e.g. "mar" matches "Marathon".
			if(this.SearchTextBox.Text.IsNullOrEmpty())
			{
				return true;
			}

			var item = obj as EventModel;

			if(item.Name.Contains(this.SearchTextBox.Text, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}

			if(item.Id.Contains(this.SearchTextBox.Text, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}

			return false;
		}
		#endregion
	}
}
