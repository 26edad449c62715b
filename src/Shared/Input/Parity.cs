namespace SELROVIA.Input
{
    /// <summary>Parity of a UART port, as the sensor numbers it.</summary>
    public enum Parity
    {
        None = 0,
        Even = 1,
        Odd = 2
    }
}
