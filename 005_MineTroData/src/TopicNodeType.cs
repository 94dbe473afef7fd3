/*
 * Topic node kinds, with Topic at zero as the default value.
 */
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

        Centered
    }

}
