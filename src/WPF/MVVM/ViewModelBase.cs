/*
 * Base for view models: subclasses call OnPropertyChanged with the changed property's name, and
 * nothing is raised while no handler is attached.
 */
using System.ComponentModel;

namespace ESOTradeDesktop.WPF.MVVM
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Implementation

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
