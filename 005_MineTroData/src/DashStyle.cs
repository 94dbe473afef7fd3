namespace MineTro.Data
{
    /// <summary>
    /// The dash patterns of a line; DashStylesHelper turns each into a WPF dash style.
    /// </summary>
    public enum DashStyle
    {
        Pattern0,
        Pattern1,
        Pattern2,
        Pattern3,
        Pattern4,
        Pattern5,
        Pattern6,
        Pattern7,
        Pattern8,
        Pattern9,
        Pattern10,
        Pattern11,
        Pattern12,
        Pattern13,
        Pattern14,
        Pattern15,
        Pattern16,
        Pattern17,
        Pattern18,
        Pattern19,
        Pattern20,
        Pattern21,
        Pattern22,
        Pattern23,
        Pattern24,

        Dash = Pattern1
    }
}
