namespace MineTro.Data
{
    public enum BoundaryType
    {
        Round,

        RoundLeft,

        Oval,

        Capsule,

        RoundCorners,

        Box,

        RoundedBox,

        Ellipse,

        Diamond,

        Path,

        RoundedRectangularBoundary,

        ThoughtBubbleBoundary,

        RectangularOverLeftBoundary
    }

}
