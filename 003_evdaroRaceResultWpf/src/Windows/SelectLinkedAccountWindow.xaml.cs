/*
 * Shows a modal list of linked accounts and stores the chosen account's Id in the supplied event
 * settings. On load it preselects the stored account, typing narrows the list, and the select
 * button or a double-click accepts. DialogResult reports whether the user committed or cancelled.
 */
using evdaro.Extensions;
using evdaro.RaceResult.WebServer.Event;
using evdaro.RaceResult.WebServer.Events;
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
	/// Interaction logic for SelectLinkedAccountWindow.xaml
	/// </summary>
	public partial class SelectLinkedAccountWindow : Window
	{
		#region private readonly field(s)
		private readonly EventsClient _eventsClient;
		private readonly IRaceResultEventSettings _settings;
		#endregion

		#region private field(s)
		private List<AccountModel> _accounts;
		#endregion

		#region public Property(s)
		public List<AccountModel> Accounts
		{
			get { return _accounts; }
			private set { _accounts = value; }
		}
		#endregion

		#region ctor
		public SelectLinkedAccountWindow(IRaceResultEventSettings settings,
			List<AccountModel> accounts)
		{
			this.SetTheme();
			// Owned by the main window so the dialog stays in front of it.
			this.Owner = Application.Current.MainWindow;

			this._settings = settings;

			this.Accounts = accounts;

			this.InitializeComponent();
		}
		#endregion

		#region event handling fields
		private void LinkedAccountListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Delegates to the select handler, so a double-click commits the current selection, if
			// any.
			this.LinkedAccountSelectButton_Click(null, null);

		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Makes the window the binding source for the Accounts list in the markup.
			this.DataContext = this;

			// Preselects the account whose Id equals the stored LinkedAccountId; no match leaves
			// the list unselected.
			LinkedAccountListBox.SelectedItem = Accounts.FirstOrDefault(x => x.Id == _settings.LinkedAccountId);
		}

		private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Assigning Filter refreshes the default view, so FilterAccounts runs again over every
			// account after each change.
			CollectionViewSource.GetDefaultView(this.Accounts).Filter = FilterAccounts;
		}

		private void LinkedAccountSelectButton_Click(object sender, RoutedEventArgs e)
		{
			// An empty selection stores null as LinkedAccountId.
			this._settings.LinkedAccountId = (this.LinkedAccountListBox.SelectedItem as AccountModel)?.Id;

			this.DialogResult = true;
			this.Close();
		}

		private void LinkedAccountCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
		#endregion

		#region private utils method(s)

		private bool FilterAccounts(object obj)
		{
			var item = obj as AccountModel;

			// An empty search shows every account.
			if (this.SearchTextBox.Text.IsNullOrEmpty())
			{
				return true;
			}

			if (item.Name.Contains(this.SearchTextBox.Text, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}

			// The Id is compared through its string form, so typing "12" matches an Id of 4123.
			if (item.Id.ToString().Contains(this.SearchTextBox.Text, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
