/*
 * Settings panel handlers that fetch event data and open selection dialogs. Selecting an event
 * asks the shared RaceResultClient for an events client, loads the event list and passes both,
 * along with the control's DataContext cast to IRaceResultEventSettings, to a modal window. The
 * linked-account buttons instead read and change the singleton's EventSettings directly. Each
 * async handler runs its work through TaskExtensions.RunAsync with the clicked button, and any
 * exception is logged and shown in a localized error box.
 */
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.RaceResult.Wpf.Localization;
using evdaro.RaceResult.Wpf.Windows;
using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Event;
using evdaro.RaceResult.WebServer.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Strings = evdaro.RaceResult.Wpf.Localization.Strings;

namespace evdaro.RaceResult.Wpf.Settings;

/// <summary>
/// Interaction logic for EventSettingsUserControl.xaml
/// </summary>
public partial class EventSettingsUserControl : UserControl
{
    public EventSettingsUserControl()
    {
        InitializeComponent();
    }

    private async void Btn_Select_Event(object sender, RoutedEventArgs e)
    {
        await evdaro.Wpf.Extensions.TaskExtensions.RunAsync(async () =>
        {
            try
            {
                // false: a kept events client is reused while its settings still match.
                EventsClient eventsClient = await RaceResultClient.Instance.GetEventsClientAsync(false);
                List<EventModel> events = await eventsClient.GetEventsAsync();
                // ShowDialog blocks until the window closes; if DataContext is not an
                // IRaceResultEventSettings, the cast yields null and the window receives null.
                new SelectEventWindow(eventsClient, DataContext as IRaceResultEventSettings, events).ShowDialog();
            }
            catch (Exception ex)
            {
                // The null-conditional call skips logging when no default logger is set, but the
                // message box below is still shown.
                Logging.Logging.Default?.Log(ex, ex.Message);
                MessageBox.Show(Strings.RaceResultException.Format(ex.Message), Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }, sender as Button, null, null);
    }

    private async void Btn_Linked_Account(object sender, RoutedEventArgs e)
    {
        await evdaro.Wpf.Extensions.TaskExtensions.RunAsync(async () =>
        {
            try
            {
                List<AccountModel>? accounts = await EventsClient.GetLinkedAccountsAsync(RaceResultClient.Instance.ClientSettings, RaceResultClient.Instance.EventSettings);

                // Only null is treated as not linked; an empty list still opens the selection
                // window.
                if (accounts == null)
                {
                    MessageBox.Show("Account does not seem to be linked.", "Not linked", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    new SelectLinkedAccountWindow(RaceResultClient.Instance.EventSettings, accounts).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logging.Logging.Default?.Log(ex, ex.Message);
                MessageBox.Show(Strings.RaceResultException.Format(ex.Message), Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }, sender as Button, null, null);
    }

    private void Btn_Clear_LinkedAccount(object sender, RoutedEventArgs e)
    {
        // Clears the link on the singleton's settings, not on this control's DataContext.
        RaceResultClient.Instance.EventSettings.LinkedAccountId = null;
    }
}
