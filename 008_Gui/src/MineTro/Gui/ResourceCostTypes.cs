namespace MineTro.GUI
{
    /// <summary>
    /// How a resource's cost is counted: by the hour (with an overtime rate) or once per use.
    /// </summary>
    public enum ResourceCostTypes
    {
        CostPerHour,
        CostPerUse
    }
}
