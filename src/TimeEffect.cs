namespace ObroVik
{
    /// <summary>
    /// A time scale effect; GameSpeedManager keeps a field of it and never uses it.
    /// </summary>
    public class TimeEffect
    {
    }
}
