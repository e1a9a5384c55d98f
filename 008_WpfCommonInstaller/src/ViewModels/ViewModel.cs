/*
 * Base for view models that raises PropertyChanged with the given name so WPF bindings refresh.
 * Nothing is raised when no handler is attached.
 */
using System.ComponentModel;

namespace WpfCommonInstaller.ViewModels
{
    /// <summary>
    /// GrandFather for ViewModel classes
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
