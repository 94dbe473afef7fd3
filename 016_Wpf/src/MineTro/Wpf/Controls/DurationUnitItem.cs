namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A unit in the list of a <see cref="DurationEditor"/>, shown and stored under its key
    /// ("Days"...).
    /// </summary>
    public class DurationUnitItem
    {
        public string Key { get; set; }

        public override string ToString()
        {
            return Key;
        }
    }
}
