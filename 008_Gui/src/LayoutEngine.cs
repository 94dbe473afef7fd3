/// <summary>
/// Places the children of a layout node around it.
/// </summary>
internal abstract class LayoutEngine
{
    public abstract void PrepareChildrenForUpdateOrderOfType(TopicLayoutNode node);
}
