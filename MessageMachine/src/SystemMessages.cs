namespace MessageMachine
{
    /// <summary>
    /// Message types of the machines themselves. They share one int space with the program's own
    /// message enums, so their values stay clear of the numbers the program uses.
    /// </summary>
    public enum SystemMessages
    {
        stopRumble = 1000,
        setPlaybackVariable = 1001,
    }
}
