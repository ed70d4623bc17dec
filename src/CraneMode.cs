namespace VALRINIA.BlockTower
{
    /// <summary>
    /// How the crane moves the block before it is dropped.
    /// </summary>
    public enum CraneMode
    {
        Swing,      // Swings about its pivot and bobs up and down
        Slide       // Slides from border to border
    }
}
