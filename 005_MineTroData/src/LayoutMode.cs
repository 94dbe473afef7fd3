namespace MineTro.Data
{
    public enum LayoutMode
    {
        Automatic,

        Radial,

        Horizontal,

        Outline,

        Document
    }

}
