namespace TormeTec
{
    /// <summary>
    /// Implicit values run 0 to 5 in declaration order; inserting a member shifts every later one.
    /// </summary>
    public enum NoiseLevel
    {
        Silent,
        Quiet,
        Loud,
        VeryLoud,
        Deafening,
        InstantSpawn,
    }
}
