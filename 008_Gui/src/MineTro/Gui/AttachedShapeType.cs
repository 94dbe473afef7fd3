namespace MineTro.Gui
{
    /// <summary>
    /// The kinds of shape that can be attached to a topic, named by the add-attached-shape command's parameter.
    /// </summary>
    public enum AttachedShapeType
    {
        Undefined,
        Image,
        Bubble,
        Link,
        WildText
    }
}
