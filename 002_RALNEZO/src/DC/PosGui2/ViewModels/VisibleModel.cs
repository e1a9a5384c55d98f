using System.ComponentModel;

namespace DC.PosGui2.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification and the Visible flag the views bind to.
    /// </summary>
    public class VisibleModel : INotifyPropertyChanged
    {
        private bool _visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool Visible
        {
            get { return _visible; }
            set { Set(ref _visible, value, "Visible"); }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void Set<T>(ref T field, T value, string name)
        {
            field = value;
            OnPropertyChanged(name);
        }
    }
}
