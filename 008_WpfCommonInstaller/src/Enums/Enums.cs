namespace WpfCommonInstaller.Enums
{
    /// <summary>
    /// Where the installation stands after detection.
    /// </summary>
    public enum InstallationState
    {
        Waiting,
        Failed
    }

    /// <summary>
    /// Whether the bundle is already installed.
    /// </summary>
    public enum DetectionState
    {
        Absent,
        Present
    }

    /// <summary>
    /// The flow the user chose in the wizard.
    /// </summary>
    public enum InstallActionType
    {
        Automatic,
        Ikr,
        Custom,
        Uninstall,
        Repair,
        Configure
    }

    /// <summary>
    /// The wizard's pages.
    /// </summary>
    public enum Pages
    {
        StartInstallPage,
        IkrPage,
        FeaturesPage,
        ProgressPage,
        EndPage,
        MaintenanceStartPage
    }
}
