/*
 * Window showing an exception's ToString text, which holds its type, message and stack trace, with
 * a Close button.
 */
using System;
using System.Windows;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for ErrorDisplay.xaml
	/// </summary>
	public partial class ErrorDisplay : Window
	{
		public ErrorDisplay(Exception exception)
		{
			InitializeComponent();
			ExceptionText.Text = exception.ToString();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
