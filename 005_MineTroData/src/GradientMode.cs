namespace MineTro.Data
{
    public enum GradientMode
    {
        Linear,

        Radial
    }

}
