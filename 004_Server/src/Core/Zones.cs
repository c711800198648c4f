namespace Server
{
    /// <summary>
    /// Operation zones of an RK robot, in the order of their enable bits (bit 0 Front to bit 6
    /// User3) in the zone settings.
    /// </summary>
    public enum Zones
    {
        Front,
        Left,
        Right,
        Back,
        User1,
        User2,
        User3
    }
}
