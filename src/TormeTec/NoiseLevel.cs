namespace TormeTec
{
    /// <summary>
    /// Implicit values run 0 to 6 in declaration order; inserting a member shifts every later one,
    /// so None ("not set") comes last.
    /// </summary>
    public enum NoiseLevel
    {
        Silent,
        Quiet,
        Loud,
        VeryLoud,
        Deafening,
        InstantSpawn,
        None,
    }
}
