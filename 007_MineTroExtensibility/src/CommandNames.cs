/*
 * Names of commands and of their parameters, shared by the command bindings and the views that
 * show them. The style names are lower case, as the bindings compare them after ToLowerInvariant;
 * the others are texts that the views localize.
 */
namespace MineTro.Extensibility
{
    public static class CommandNames
    {
        public const string Fill = "fill";

        public const string Line = "line";

        public const string Shape = "shape";

        public const string Effect = "effect";

        public const string CreatePresentationSlideCommand = "Create Slide";

        public const string CreatePresentationSlideCommand_Tooltip = "Creates a presentation slide from the current view of the map.";

        public const string ToggleIsHiddenPresentationSlide = "Hide Slide";
    }
}
