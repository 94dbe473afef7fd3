/*
 * An extra gallery entry, carrying only a category, that a loader can append after the documents.
 */
namespace MineTro.MainApplication.MapGallery
{
    public class CustomizedItem
    {
        public string category { get; set; }
    }
}
