namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// The <see cref="CommandSlider"/> of the panels whose changes are previewed on the map while
    /// the thumb is dragged: each drag is one undo group on <see cref="CommandSlider.UndoSource"/>.
    /// </summary>
    public class PreviewCommandSlider : CommandSlider
    {
    }
}
