/*
 * Corner shapes; Square is zero, so it is the default value.
 */
namespace MineTro.Data.Styles
{
    public enum CornerType
    {
        Square,Rounded,Chamfered,AngledLeft,AngledRight
    }
}
