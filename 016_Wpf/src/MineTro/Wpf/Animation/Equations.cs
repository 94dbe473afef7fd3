namespace MineTro.Wpf.Animation
{
    /// <summary>
    /// The easing curves a <see cref="PennerDoubleAnimation"/> can follow.
    /// </summary>
    public enum Equations
    {
        /// <summary>Fast start that slows exponentially towards the end.</summary>
        ExpoEaseOut,

        /// <summary>Circular acceleration in the first half and deceleration in the second.</summary>
        CircEaseInOut,

        /// <summary>Speed rises linearly to the middle and falls linearly to the end.</summary>
        InverseTriangle
    }
}
