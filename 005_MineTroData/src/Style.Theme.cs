namespace MineTro.Data
{
    public abstract partial class Style
    {
        /// <summary>
        /// Makes the copy of this style that a theme stores. Styles with enclosed styles or
        /// resolved values override it; the plain copy keeps the locally set values.
        /// </summary>
        public virtual Style CreateThemeStyle()
        {
            return Clone();
        }
    }
}
