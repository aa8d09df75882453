namespace ImprovedTames.Logic
{
    /// <summary>
    /// What a tame does, stored as an int in its ZDO.
    /// </summary>
    internal enum TameMode
    {
        Wander = 0,
        Follow = 1,
        Stay = 2,
        Sit = 3
    }
}
