namespace MineTro.Data
{
    public enum ChildrenConnectionStyle
    {
        Inherit,

        None,

        Straight,

        Curve,

        Curved,

        Arc,

        Angle,

        Angled,

        RightAngled,

        Elbow,

        RoundedElbow,

        ShearedElbow,

        NoLine,

        Manual,

        ConnectionStyleStraight,

        ConnectionStyleCurvedHorizontal,

        ConnectionStyleCurvedRadial,

        ConnectionStyleOrthogonal,

        ConnectionStylePolyline
    }

}
