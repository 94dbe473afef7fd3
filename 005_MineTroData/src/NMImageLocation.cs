/*
 * Places an image can sit; Unknown is zero, hence the default.
 */
namespace MineTro.Data
{
    public enum NMImageLocation
    {
        Unknown,

        Left,

        Right,

        Top,

        Bottom,

        Content,

        Shape,

    }

}
