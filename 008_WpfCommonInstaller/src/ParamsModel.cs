/*
 * Holds the installer's shared parameters: the package view models, the chosen action type, the
 * planned launch action and the install directory. Each setter returns early on an equal value and
 * otherwise raises its own change event, so listeners hear only real changes. The events start
 * with empty handlers, so they can be raised without null checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WpfCommonInstaller.Enums;
using WpfCommonInstaller.ViewModels;

namespace WpfCommonInstaller
{
    public class ParamsModel
    {
        public ParamsModel()
        {
            Packages = new List<PackageViewModel>();
        }

        /// <summary>
        /// Created in the constructor and only privately settable, so it is never null;
        /// ConnectorsBootstrapApplication fills it during Initialize and looks packages up by Id.
        /// </summary>
        public List<PackageViewModel> Packages { get; private set; }

        public InstallActionType ActionType
        {
            get => _actionType;
            set
            {
                if (_actionType == value)
                {
                    return;
                }
                _actionType = value;
                ActionTypeChanged(this, EventArgs.Empty);
            }
        }

        public LaunchAction PlannedAction
        {
            get => _plannedAction;
            set
            {
                if (_plannedAction == value)
                {
                    return;
                }
                _plannedAction = value;
                PlannedActionChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ActionTypeChanged = (a, c) => { };
        public event EventHandler PlannedActionChanged = (a, c) => { };

        private InstallActionType _actionType;
        private LaunchAction _plannedAction;
        private string _installDirectory;

        /// <summary>
        /// Compared by string equality, so assigning the same path again raises no event.
        /// </summary>
        public string InstallDirectory
        {
            get => _installDirectory;
            set
            {
                if (_installDirectory == value)
                {
                    return;
                }
                _installDirectory = value;
                InstallDirectoryChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler InstallDirectoryChanged = (a, c) => { };
    }
}
