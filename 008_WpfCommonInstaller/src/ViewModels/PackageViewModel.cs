using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WpfCommonInstaller.ViewModels
{
    /// <summary>
    /// A package of the bundle (WixPackageProperties in BootstrapperApplicationData.xml), its
    /// features and whether the user wants it.
    /// </summary>
    public class PackageViewModel : ViewModel
    {
        private bool _isChecked;

        public PackageViewModel(XElement element)
        {
            var xml = new XmlHelper();
            Id = xml.GetAttributeValue(element, "Package");
            Name = xml.GetAttributeValue(element, "DisplayName");
        }

        public string Id { get; }
        public string Name { get; }
        public List<FeatureViewModel> Features { get; } = new List<FeatureViewModel>();

        /// <summary>
        /// What detection found.
        /// </summary>
        public PackageState PackageState { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// The plan asks for a checked package and removes an unchecked one.
        /// </summary>
        public RequestState RequestState => IsChecked ? RequestState.Present : RequestState.Absent;
    }

    /// <summary>
    /// A feature of a package (WixPackageFeatureInfo). Checking it plans it Local, unchecking Absent.
    /// </summary>
    public class FeatureViewModel : ViewModel
    {
        private bool _isChecked;
        private bool _isEnabled = true;

        public FeatureViewModel(XElement element)
        {
            var xml = new XmlHelper();
            Id = xml.GetAttributeValue(element, "Feature");
            PackageId = xml.GetAttributeValue(element, "Package");
            Name = xml.GetAttributeValue(element, "Title");
            int.TryParse(xml.GetAttributeValue(element, "Level"), out var level);
            Level = level;
            // Display="0" is a feature hidden from the user.
            IsVisible = xml.GetAttributeValue(element, "Display") != "0";
        }

        public string Id { get; }
        public string PackageId { get; }
        public string Name { get; }
        public int Level { get; }
        public bool IsVisible { get; }

        /// <summary>
        /// The state planned for the feature.
        /// </summary>
        public FeatureState FeatureState { get; set; }

        /// <summary>
        /// What detection found.
        /// </summary>
        public FeatureState FeatureDetectedState { get; set; }

        public event EventHandler IsCheckedChanged = (s, e) => { };

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                FeatureState = value ? FeatureState.Local : FeatureState.Absent;
                OnPropertyChanged("IsChecked");
                IsCheckedChanged(this, EventArgs.Empty);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }

    /// <summary>
    /// A prerequisite package of the managed bootstrapper host (WixMbaPrereqInformation).
    /// </summary>
    public class MbaPrereqPackageViewModel
    {
        public MbaPrereqPackageViewModel(XElement element)
        {
            PackageId = new XmlHelper().GetAttributeValue(element, "PackageId");
        }

        public string PackageId { get; }
    }
}
