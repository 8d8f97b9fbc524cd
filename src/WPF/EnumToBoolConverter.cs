using System;
using System.Globalization;
using System.Windows.Data;

namespace ESOTradeDesktop.WPF
{
	/// <summary>
	/// Binds a radio button to one value of an enum: true when the bound value equals the
	/// converter parameter, and checking the button sets that value.
	/// </summary>
	public class EnumToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value != null && value.ToString() == (string)parameter;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (bool)value ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
		}
	}
}
