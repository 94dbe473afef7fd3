using System.Windows.Input;

namespace MineTro.Gui
{
    /// <summary>
    /// The routed commands of the map views, which the ribbon, menus and views raise and bind.
    /// </summary>
    public static class GuiCommands
    {
        public static RoutedCommand ActivateSidePanel { get; } = new RoutedCommand("ActivateSidePanel", typeof(GuiCommands));
        public static RoutedCommand AddHyperlink { get; } = new RoutedCommand("AddHyperlink", typeof(GuiCommands));
        public static RoutedCommand ApplyGradientFillToBackground { get; } = new RoutedCommand("ApplyGradientFillToBackground", typeof(GuiCommands));
        public static RoutedCommand ApplyGradientFillToNodes { get; } = new RoutedCommand("ApplyGradientFillToNodes", typeof(GuiCommands));
        public static RoutedCommand ApplyTerminatorPairToTopics { get; } = new RoutedCommand("ApplyTerminatorPairToTopics", typeof(GuiCommands));
        public static RoutedCommand ApplyTheme { get; } = new RoutedCommand("ApplyTheme", typeof(GuiCommands));
        public static RoutedCommand BringToFront { get; } = new RoutedCommand("BringToFront", typeof(GuiCommands));
        public static RoutedCommand ChangeBoundaryType { get; } = new RoutedCommand("ChangeBoundaryType", typeof(GuiCommands));
        public static RoutedCommand ChangeShapeType { get; } = new RoutedCommand("ChangeShapeType", typeof(GuiCommands));
        public static RoutedCommand CollapseMap { get; } = new RoutedCommand("CollapseMap", typeof(GuiCommands));
        public static RoutedCommand CreateTheme { get; } = new RoutedCommand("CreateTheme", typeof(GuiCommands));
        public static RoutedCommand DeleteTheme { get; } = new RoutedCommand("DeleteTheme", typeof(GuiCommands));
        public static RoutedCommand EditColorSet { get; } = new RoutedCommand("EditColorSet", typeof(GuiCommands));
        public static RoutedCommand EditFontSet { get; } = new RoutedCommand("EditFontSet", typeof(GuiCommands));
        public static RoutedCommand EditTheme { get; } = new RoutedCommand("EditTheme", typeof(GuiCommands));
        public static RoutedCommand ExportTheme { get; } = new RoutedCommand("ExportTheme", typeof(GuiCommands));
        public static RoutedCommand FitToView { get; } = new RoutedCommand("FitToView", typeof(GuiCommands));
        public static RoutedCommand FocusAndCenterRoot { get; } = new RoutedCommand("FocusAndCenterRoot", typeof(GuiCommands));
        public static RoutedCommand FocusTarget { get; } = new RoutedCommand("FocusTarget", typeof(GuiCommands));
        public static RoutedCommand FocusTopic { get; } = new RoutedCommand("FocusTopic", typeof(GuiCommands));
        public static RoutedCommand FontFamily { get; } = new RoutedCommand("FontFamily", typeof(GuiCommands));
        public static RoutedCommand FontSize { get; } = new RoutedCommand("FontSize", typeof(GuiCommands));
        public static RoutedCommand ImageLayoutMode { get; } = new RoutedCommand("ImageLayoutMode", typeof(GuiCommands));
        public static RoutedCommand ImportTheme { get; } = new RoutedCommand("ImportTheme", typeof(GuiCommands));
        public static RoutedCommand InsertLinkLine { get; } = new RoutedCommand("InsertLinkLine", typeof(GuiCommands));
        public static RoutedCommand RemoveChildrenNumbering { get; } = new RoutedCommand("RemoveChildrenNumbering", typeof(GuiCommands));
        public static RoutedCommand RemoveCustomLayoutLocations { get; } = new RoutedCommand("RemoveCustomLayoutLocations", typeof(GuiCommands));
        public static RoutedCommand ResetToTheme { get; } = new RoutedCommand("ResetToTheme", typeof(GuiCommands));
        public static RoutedCommand SendToBack { get; } = new RoutedCommand("SendToBack", typeof(GuiCommands));
        public static RoutedCommand SetBackgroundFillMode { get; } = new RoutedCommand("SetBackgroundFillMode", typeof(GuiCommands));
        public static RoutedCommand SetBoundaryCloudSeedIndex { get; } = new RoutedCommand("SetBoundaryCloudSeedIndex", typeof(GuiCommands));
        public static RoutedCommand SetBoundaryCornerAmount { get; } = new RoutedCommand("SetBoundaryCornerAmount", typeof(GuiCommands));
        public static RoutedCommand SetCheckedStateFromParameter { get; } = new RoutedCommand("SetCheckedStateFromParameter", typeof(GuiCommands));
        public static RoutedCommand SetChildrenOffset { get; } = new RoutedCommand("SetChildrenOffset", typeof(GuiCommands));
        public static RoutedCommand SetCloudSeedIndex { get; } = new RoutedCommand("SetCloudSeedIndex", typeof(GuiCommands));
        public static RoutedCommand SetColorArray { get; } = new RoutedCommand("SetColorArray", typeof(GuiCommands));
        public static RoutedCommand SetColorSet { get; } = new RoutedCommand("SetColorSet", typeof(GuiCommands));
        public static RoutedCommand SetDefaultTheme { get; } = new RoutedCommand("SetDefaultTheme", typeof(GuiCommands));
        public static RoutedCommand SetEndTerminatorScale { get; } = new RoutedCommand("SetEndTerminatorScale", typeof(GuiCommands));
        public static RoutedCommand SetFillMode { get; } = new RoutedCommand("SetFillMode", typeof(GuiCommands));
        public static RoutedCommand SetFontSet { get; } = new RoutedCommand("SetFontSet", typeof(GuiCommands));
        public static RoutedCommand SetLayoutDistance { get; } = new RoutedCommand("SetLayoutDistance", typeof(GuiCommands));
        public static RoutedCommand SetOutlineDepth { get; } = new RoutedCommand("SetOutlineDepth", typeof(GuiCommands));
        public static RoutedCommand SetRainbowBrightness { get; } = new RoutedCommand("SetRainbowBrightness", typeof(GuiCommands));
        public static RoutedCommand SetReflectionHeight { get; } = new RoutedCommand("SetReflectionHeight", typeof(GuiCommands));
        public static RoutedCommand SetReflectionOffset { get; } = new RoutedCommand("SetReflectionOffset", typeof(GuiCommands));
        public static RoutedCommand SetReflectionOpacity { get; } = new RoutedCommand("SetReflectionOpacity", typeof(GuiCommands));
        public static RoutedCommand SetRepelDistance { get; } = new RoutedCommand("SetRepelDistance", typeof(GuiCommands));
        public static RoutedCommand SetShadowColor { get; } = new RoutedCommand("SetShadowColor", typeof(GuiCommands));
        public static RoutedCommand SetShadowDraw { get; } = new RoutedCommand("SetShadowDraw", typeof(GuiCommands));
        public static RoutedCommand SetShadowOffset { get; } = new RoutedCommand("SetShadowOffset", typeof(GuiCommands));
        public static RoutedCommand SetShadowRadius { get; } = new RoutedCommand("SetShadowRadius", typeof(GuiCommands));
        public static RoutedCommand SetStartTerminatorScale { get; } = new RoutedCommand("SetStartTerminatorScale", typeof(GuiCommands));
        public static RoutedCommand SetStrikethroughColor { get; } = new RoutedCommand("SetStrikethroughColor", typeof(GuiCommands));
        public static RoutedCommand SetTextBackground { get; } = new RoutedCommand("SetTextBackground", typeof(GuiCommands));
        public static RoutedCommand SetTextColor { get; } = new RoutedCommand("SetTextColor", typeof(GuiCommands));
        public static RoutedCommand SetUnderlineColor { get; } = new RoutedCommand("SetUnderlineColor", typeof(GuiCommands));
        public static RoutedCommand SetZoom { get; } = new RoutedCommand("SetZoom", typeof(GuiCommands));
        public static RoutedCommand SmoothLinkLine { get; } = new RoutedCommand("SmoothLinkLine", typeof(GuiCommands));
        public static RoutedCommand SwapTerminators { get; } = new RoutedCommand("SwapTerminators", typeof(GuiCommands));
        public static RoutedCommand ToggleAutomaticFlexibleLine { get; } = new RoutedCommand("ToggleAutomaticFlexibleLine", typeof(GuiCommands));
        public static RoutedCommand ToggleAutomaticLinkLine { get; } = new RoutedCommand("ToggleAutomaticLinkLine", typeof(GuiCommands));
        public static RoutedCommand ToggleDrawsFill { get; } = new RoutedCommand("ToggleDrawsFill", typeof(GuiCommands));
        public static RoutedCommand ToggleFullscreenMode { get; } = new RoutedCommand("ToggleFullscreenMode", typeof(GuiCommands));
        public static RoutedCommand ToggleGlassyEffect { get; } = new RoutedCommand("ToggleGlassyEffect", typeof(GuiCommands));
        public static RoutedCommand ToggleIsFavoriteTheme { get; } = new RoutedCommand("ToggleIsFavoriteTheme", typeof(GuiCommands));
        public static RoutedCommand ToggleLineStroke { get; } = new RoutedCommand("ToggleLineStroke", typeof(GuiCommands));
        public static RoutedCommand ToggleRainbowAlternating { get; } = new RoutedCommand("ToggleRainbowAlternating", typeof(GuiCommands));
        public static RoutedCommand ToggleReflection { get; } = new RoutedCommand("ToggleReflection", typeof(GuiCommands));
        public static RoutedCommand ToggleStrikeThrough { get; } = new RoutedCommand("ToggleStrikeThrough", typeof(GuiCommands));
        public static RoutedCommand ZoomTo100 { get; } = new RoutedCommand("ZoomTo100", typeof(GuiCommands));
    }
}
