/*
 * Fills in cliff-diving details when Enter is pressed in the bib or dive-code text box. The bib is
 * looked up as a participant to set the athlete name and nation, and the dive code is looked up to
 * set dive name, difficulty, direction and position. Both handlers act only when the DataContext
 * is a MeasurementViewModel whose Details is a CliffDivingMeasurementDetailsViewModel. Each then
 * raises a change notification with an empty name so bindings refresh.
 */
using IDCamPro.Competition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IDCamPro.Measurement.UserControls;

/// <summary>
/// Interaction logic for EditMeasurementControl.xaml
/// </summary>
public partial class EditMeasurementControl : UserControl
{
	public EditMeasurementControl()
	{
		InitializeComponent();
	}

	private void TextBox_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Enter)
		{
			return;
		}
		if (DataContext is not MeasurementViewModel viewModel)
		{
			return;
		}
		if (viewModel.Details is not CliffDivingMeasurementDetailsViewModel details)
		{
			return;
		}
		var app = Application.Current as App;
		// A bib that does not parse as an integer leaves the athlete fields as they were and
		// raises no notification.
		if (int.TryParse(details.Bib, out int bib))
		{
			var participant = app.Rawmotion.FindParticipant(bib);
			details.AthleteName = participant != null ? $"{participant.Lastname.ToUpper()} {participant.Firstname}" : "";
			details.AthleteNation = participant?.Nation ?? "";
			details.OnPropertyChanged("");
		}
	}

	private void TextBox_DiveCode_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Enter)
		{
			return;
		}
		if (DataContext is not MeasurementViewModel viewModel)
		{
			return;
		}
		if (viewModel.Details is not CliffDivingMeasurementDetailsViewModel details)
		{
			return;
		}
		var app = Application.Current as App;
		var dive = app.Rawmotion.FindDive(details.DiveCode);
		if (dive != null)
		{
			details.DiveName = dive.DiveName;
			details.DiveDifficulty = dive.DiveDegree.GetValueOrDefault();
			details.DiveDirection = dive.DiveDirection;
			details.DivePosition = dive.DivePosition;
		}
		// Unlike the bib handler, this notification is raised even when no dive matches, and the
		// dive fields keep their previous values.
		details.OnPropertyChanged("");
	}

	private void Nation_Loaded(object sender, RoutedEventArgs e)
	{
		(sender as TextBox).Focus();
	}
}
