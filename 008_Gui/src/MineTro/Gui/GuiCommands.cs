using System.Windows.Input;

namespace MineTro.Gui
{
    /// <summary>
    /// The routed commands of the map views, which the ribbon, menus and views raise and bind.
    /// </summary>
    public static class GuiCommands
    {
        public static readonly RoutedCommand ActivateSidePanel = new RoutedCommand("ActivateSidePanel", typeof(GuiCommands));
        public static readonly RoutedCommand AddHyperlink = new RoutedCommand("AddHyperlink", typeof(GuiCommands));
        public static readonly RoutedCommand ApplyGradientFillToBackground = new RoutedCommand("ApplyGradientFillToBackground", typeof(GuiCommands));
        public static readonly RoutedCommand ApplyGradientFillToNodes = new RoutedCommand("ApplyGradientFillToNodes", typeof(GuiCommands));
        public static readonly RoutedCommand ApplyTerminatorPairToTopics = new RoutedCommand("ApplyTerminatorPairToTopics", typeof(GuiCommands));
        public static readonly RoutedCommand ApplyTheme = new RoutedCommand("ApplyTheme", typeof(GuiCommands));
        public static readonly RoutedCommand BringToFront = new RoutedCommand("BringToFront", typeof(GuiCommands));
        public static readonly RoutedCommand ChangeBoundaryType = new RoutedCommand("ChangeBoundaryType", typeof(GuiCommands));
        public static readonly RoutedCommand ChangeShapeType = new RoutedCommand("ChangeShapeType", typeof(GuiCommands));
        public static readonly RoutedCommand CollapseMap = new RoutedCommand("CollapseMap", typeof(GuiCommands));
        public static readonly RoutedCommand CreateTheme = new RoutedCommand("CreateTheme", typeof(GuiCommands));
        public static readonly RoutedCommand DeleteTheme = new RoutedCommand("DeleteTheme", typeof(GuiCommands));
        public static readonly RoutedCommand EditColorSet = new RoutedCommand("EditColorSet", typeof(GuiCommands));
        public static readonly RoutedCommand EditFontSet = new RoutedCommand("EditFontSet", typeof(GuiCommands));
        public static readonly RoutedCommand EditTheme = new RoutedCommand("EditTheme", typeof(GuiCommands));
        public static readonly RoutedCommand ExportTheme = new RoutedCommand("ExportTheme", typeof(GuiCommands));
        public static readonly RoutedCommand FitToView = new RoutedCommand("FitToView", typeof(GuiCommands));
        public static readonly RoutedCommand FocusAndCenterRoot = new RoutedCommand("FocusAndCenterRoot", typeof(GuiCommands));
        public static readonly RoutedCommand FocusTarget = new RoutedCommand("FocusTarget", typeof(GuiCommands));
        public static readonly RoutedCommand FocusTopic = new RoutedCommand("FocusTopic", typeof(GuiCommands));
        public static readonly RoutedCommand FontFamily = new RoutedCommand("FontFamily", typeof(GuiCommands));
        public static readonly RoutedCommand FontSize = new RoutedCommand("FontSize", typeof(GuiCommands));
        public static readonly RoutedCommand ImageLayoutMode = new RoutedCommand("ImageLayoutMode", typeof(GuiCommands));
        public static readonly RoutedCommand ImportTheme = new RoutedCommand("ImportTheme", typeof(GuiCommands));
        public static readonly RoutedCommand InsertLinkLine = new RoutedCommand("InsertLinkLine", typeof(GuiCommands));
        public static readonly RoutedCommand RemoveChildrenNumbering = new RoutedCommand("RemoveChildrenNumbering", typeof(GuiCommands));
        public static readonly RoutedCommand RemoveCustomLayoutLocations = new RoutedCommand("RemoveCustomLayoutLocations", typeof(GuiCommands));
        public static readonly RoutedCommand ResetToTheme = new RoutedCommand("ResetToTheme", typeof(GuiCommands));
        public static readonly RoutedCommand SendToBack = new RoutedCommand("SendToBack", typeof(GuiCommands));
        public static readonly RoutedCommand SetBackgroundFillMode = new RoutedCommand("SetBackgroundFillMode", typeof(GuiCommands));
        public static readonly RoutedCommand SetBoundaryCloudSeedIndex = new RoutedCommand("SetBoundaryCloudSeedIndex", typeof(GuiCommands));
        public static readonly RoutedCommand SetBoundaryCornerAmount = new RoutedCommand("SetBoundaryCornerAmount", typeof(GuiCommands));
        public static readonly RoutedCommand SetCheckedStateFromParameter = new RoutedCommand("SetCheckedStateFromParameter", typeof(GuiCommands));
        public static readonly RoutedCommand SetChildrenOffset = new RoutedCommand("SetChildrenOffset", typeof(GuiCommands));
        public static readonly RoutedCommand SetCloudSeedIndex = new RoutedCommand("SetCloudSeedIndex", typeof(GuiCommands));
        public static readonly RoutedCommand SetColorArray = new RoutedCommand("SetColorArray", typeof(GuiCommands));
        public static readonly RoutedCommand SetColorSet = new RoutedCommand("SetColorSet", typeof(GuiCommands));
        public static readonly RoutedCommand SetDefaultTheme = new RoutedCommand("SetDefaultTheme", typeof(GuiCommands));
        public static readonly RoutedCommand SetEndTerminatorScale = new RoutedCommand("SetEndTerminatorScale", typeof(GuiCommands));
        public static readonly RoutedCommand SetFillMode = new RoutedCommand("SetFillMode", typeof(GuiCommands));
        public static readonly RoutedCommand SetFontSet = new RoutedCommand("SetFontSet", typeof(GuiCommands));
        public static readonly RoutedCommand SetLayoutDistance = new RoutedCommand("SetLayoutDistance", typeof(GuiCommands));
        public static readonly RoutedCommand SetOutlineDepth = new RoutedCommand("SetOutlineDepth", typeof(GuiCommands));
        public static readonly RoutedCommand SetRainbowBrightness = new RoutedCommand("SetRainbowBrightness", typeof(GuiCommands));
        public static readonly RoutedCommand SetReflectionHeight = new RoutedCommand("SetReflectionHeight", typeof(GuiCommands));
        public static readonly RoutedCommand SetReflectionOffset = new RoutedCommand("SetReflectionOffset", typeof(GuiCommands));
        public static readonly RoutedCommand SetReflectionOpacity = new RoutedCommand("SetReflectionOpacity", typeof(GuiCommands));
        public static readonly RoutedCommand SetRepelDistance = new RoutedCommand("SetRepelDistance", typeof(GuiCommands));
        public static readonly RoutedCommand SetShadowColor = new RoutedCommand("SetShadowColor", typeof(GuiCommands));
        public static readonly RoutedCommand SetShadowDraw = new RoutedCommand("SetShadowDraw", typeof(GuiCommands));
        public static readonly RoutedCommand SetShadowOffset = new RoutedCommand("SetShadowOffset", typeof(GuiCommands));
        public static readonly RoutedCommand SetShadowRadius = new RoutedCommand("SetShadowRadius", typeof(GuiCommands));
        public static readonly RoutedCommand SetStartTerminatorScale = new RoutedCommand("SetStartTerminatorScale", typeof(GuiCommands));
        public static readonly RoutedCommand SetStrikethroughColor = new RoutedCommand("SetStrikethroughColor", typeof(GuiCommands));
        public static readonly RoutedCommand SetTextBackground = new RoutedCommand("SetTextBackground", typeof(GuiCommands));
        public static readonly RoutedCommand SetTextColor = new RoutedCommand("SetTextColor", typeof(GuiCommands));
        public static readonly RoutedCommand SetUnderlineColor = new RoutedCommand("SetUnderlineColor", typeof(GuiCommands));
        public static readonly RoutedCommand SetZoom = new RoutedCommand("SetZoom", typeof(GuiCommands));
        public static readonly RoutedCommand SmoothLinkLine = new RoutedCommand("SmoothLinkLine", typeof(GuiCommands));
        public static readonly RoutedCommand SwapTerminators = new RoutedCommand("SwapTerminators", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleAutomaticFlexibleLine = new RoutedCommand("ToggleAutomaticFlexibleLine", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleAutomaticLinkLine = new RoutedCommand("ToggleAutomaticLinkLine", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleDrawsFill = new RoutedCommand("ToggleDrawsFill", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleFullscreenMode = new RoutedCommand("ToggleFullscreenMode", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleGlassyEffect = new RoutedCommand("ToggleGlassyEffect", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleIsFavoriteTheme = new RoutedCommand("ToggleIsFavoriteTheme", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleLineStroke = new RoutedCommand("ToggleLineStroke", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleRainbowAlternating = new RoutedCommand("ToggleRainbowAlternating", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleReflection = new RoutedCommand("ToggleReflection", typeof(GuiCommands));
        public static readonly RoutedCommand ToggleStrikeThrough = new RoutedCommand("ToggleStrikeThrough", typeof(GuiCommands));
        public static readonly RoutedCommand ZoomTo100 = new RoutedCommand("ZoomTo100", typeof(GuiCommands));
    }
}
