namespace MineTro.Extensibility {
    public enum UIArea {
        TopicElements,
        TopicContextMenu
    }
}
