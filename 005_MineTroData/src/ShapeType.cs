/*
 * Names shape kinds, from geometric outlines to text, image, bubble and link entries.
 */
namespace MineTro.Data
{
    public enum ShapeType
    {

        /// <summary>
        /// Rectangle is value zero, so an unset ShapeType reads as Rectangle, not Default or None.
        /// </summary>
        Rectangle,

        Line,

        Flexiline,

        Oval,

        Cloud,

        ParallelogramLeft,

        ParallelogramRight,

        RoundedRectangle,

        ChamferedRectangle,

        AngledRectangle,

        ArrowLeft,

        ArrowRight,

        Custom,

        Text,

        Default,

        Underline,

        None,

        Image,

        Bubble,

        Link
    }

}
