/*
 * Declares a parameterless delegate type that returns a FlexibleLineControlPoint when invoked.
 */
namespace MineTro.Gui.Controls.FlexibleLine
{
    public delegate MineTro.Data.FlexibleLineControlPoint ControlPointFactoryMethod();

}
