namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Which side of the tower a prop spawns on.
    /// </summary>
    public enum PropSpawnSide
    {
        Right,
        Left,
        Both        // Either side, at random
    }
}
