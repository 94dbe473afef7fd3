/*
 * Measurement units for printing: inches, centimetres, typographic points and printer points.
 */
namespace MineTro.GUI.Printing {
    public enum PrintingUnit {
        Inch,
        Centimetre,
        TypoGraphicPoints,
        PrinterPoints,
    }
}
