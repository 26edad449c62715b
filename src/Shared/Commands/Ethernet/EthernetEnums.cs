namespace SELROVIA.Shared.Commands.Ethernet
{
    /// <summary>Transport of an Ethernet output.</summary>
    public enum EthernetType
    {
        Udp = 0,
        TcpServer = 1,
        TcpClient = 2,
        TcpModbus = 3
    }

    /// <summary>Link state of an Ethernet output.</summary>
    public enum EthernetStatus
    {
        Idle = 0,
        Connecting = 1,
        Connected = 2,
        Error = 3
    }
}
