/*
 * Hosts the client settings markup as a user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.RaceResult.Wpf.Settings
{
	/// <summary>
	/// Interaction logic for ClientSettingsUserControl.xaml
	/// </summary>
	public partial class ClientSettingsUserControl : UserControl
	{
		#region ctor
		public ClientSettingsUserControl()
		{
			this.InitializeComponent();

		}
		#endregion
	}
}
