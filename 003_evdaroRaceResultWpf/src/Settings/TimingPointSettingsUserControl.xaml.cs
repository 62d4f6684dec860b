/*
 * Handles picking a timing point: it gets an event client from the shared RaceResultClient, loads
 * its timing points and shows them in a modal window together with the control's DataContext cast
 * to ITimingPointSettings. Failures are logged and reported in a localized error box.
 */
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.RaceResult.Wpf.Localization;
using evdaro.RaceResult.Wpf.Windows;
using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Event;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Strings = evdaro.RaceResult.Wpf.Localization.Strings;

namespace evdaro.RaceResult.Wpf.Settings;

/// <summary>
/// Interaction logic for TimingPointSettingsUserControl.xaml
/// </summary>
public partial class TimingPointSettingsUserControl : UserControl
{
    public TimingPointSettingsUserControl()
    {
        InitializeComponent();
    }

    private async void Btn_Select_TimingPoint(object sender, RoutedEventArgs e)
    {
        await evdaro.Wpf.Extensions.TaskExtensions.RunAsync(async () =>
        {
            try
            {
                EventClient eventClient = await RaceResultClient.Instance.GetEventClientAsync(false);
                List<TimingPointModel> timingPoints = await eventClient.GetTimingPointsAsync();
                new SelectTimingPointWindow(eventClient, DataContext as ITimingPointSettings, timingPoints).ShowDialog();
            }
            catch (Exception ex)
            {
                Logging.Logging.Default?.Log(ex, ex.Message);
                // Unlike the event settings handler, this error box is owned by the application's
                // main window.
                MessageBox.Show(Application.Current.MainWindow, Strings.RaceResultException.Format(ex.Message), Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }, sender as Button, null, null);
    }
}
