namespace MineTro.Data
{
    public enum FillMode
    {
        Solid,

        SolidFill,

        SolidColor,

        SimpleGradient,

        SimpleGradientFill,

        AdvancedGradient,

        AdvancedGradientFill,

        Gradient,

        Pattern,

        Add,

        Replace
    }

}
