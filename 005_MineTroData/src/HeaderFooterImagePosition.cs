namespace MineTro.Data
{
    public enum HeaderFooterImagePosition
    {
        Left,

        Center
    }

}
