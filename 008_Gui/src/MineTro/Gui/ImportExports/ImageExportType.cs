/*
 * Image formats offered for export: JPEG or PNG.
 */
namespace MineTro.GUI.ImportExports {
    public enum ImageExportType {
        Jpeg,
        Png,
    }
}
