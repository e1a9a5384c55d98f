/*
 * Base view model holding font size and enabled state; each setter raises a change notification.
 */
using System.Windows;

namespace DC.PosGui2.ViewModels
{
    public class BaseModel : VisibleModel
    {
        double _fontSize;
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Starts true, so new models are enabled until told otherwise.
        /// </summary>
        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
    }
}
