/*
 * Describes an optional program to start, with a checkbox and a description bound in the view. Run
 * starts the stored ProcessStartInfo when the entry is checked or when it is hidden.
 */
using System.Diagnostics;
using System.Windows;

namespace WpfCommonInstaller.ViewModels
{
    public class RunApplicationViewModel : ViewModel
    {
        private readonly ProcessStartInfo _startInfo;
        private string _description;
        private bool _isChecked;
        private bool _visibility = true;

        public RunApplicationViewModel(ProcessStartInfo info, string description)
            :this (info, description, true) {}

        public RunApplicationViewModel(ProcessStartInfo info, string description, bool visible)
        {
            _startInfo = info;
            _description = description;
            _visibility = visible;
        }

        public ProcessStartInfo StartInfo
        {
            get
            {
                return _startInfo;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public Visibility Visibility
        {
            get
            {
                // False maps to Hidden, not Collapsed, so the entry still keeps its layout space.
                return _visibility? Visibility.Visible : Visibility.Hidden;
            }
            set
            {
                // Both Hidden and Collapsed store false.
                _visibility = value.Equals(Visibility.Visible);
                OnPropertyChanged("Visibility");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public void Run()
        {
            // The && binds tighter than ||, so this returns when there is no start info, or when
            // the entry is visible and unchecked. Example: with visible false and IsChecked false,
            // the process still starts.
            if (_startInfo == null || !_isChecked && _visibility) 
            {
                return;    
            }

            Process.Start(_startInfo);
        }
    }
}
