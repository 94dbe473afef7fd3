namespace MineTro.Data
{
    public enum TopicNodeType
    {
        Topic,

        Shape,

        Callout,

        FloatingTopic,

        Boundary,

        LinkLine,

        Floating,

        Normal,

        Default,

        Centered,

        Root,

        Main,

        Sub,

        Branch,

        Subtree,

        Image,

        Picture,

        Icon
    }

}
