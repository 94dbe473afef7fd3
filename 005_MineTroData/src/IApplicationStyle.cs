namespace MineTro.Data
{
    /// <summary>
    /// A named style that the user can apply to an object, with a preview map.
    /// </summary>
    public interface IApplicationStyle
    {
        string Name { get; }

        string Category { get; set; }

        bool UseCurrentColorSetForPreview { get; set; }

        Map CreatePreviewMap();

        bool CanApply(object obj);

        void Apply(object obj);
    }
}
