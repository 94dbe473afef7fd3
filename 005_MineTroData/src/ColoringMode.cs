namespace MineTro.Data
{
    public enum ColoringMode
    {
        Inherit,

        Inherited,

        Fixed,

        SingleColoring,

        Rainbow,

        ByRainbowPath,

        ByRandomColor,

        ArrayMode,

        Mixed
    }

}
