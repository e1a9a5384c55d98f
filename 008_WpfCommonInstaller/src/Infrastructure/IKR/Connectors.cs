namespace WpfCommonInstaller.Infrastructure.IKR.Connectors
{
    /// <summary>
    /// The connector the integration check found; Unknown until it finds one.
    /// </summary>
    public enum ConnectorsId
    {
        Unknown,
        DUALConnector,
        SmartConnector,
        SmartConnector_1_3_16
    }

    /// <summary>
    /// An extra component the integration check found beside the connector.
    /// </summary>
    public enum ConnectorsAdditionId
    {
        None,
        SmartConnectorPlus
    }
}
