namespace MineTro.GUI
{
    /// <summary>
    /// The texts of the MineTro.GUI views, read from GuiMsgStr.resx.
    /// </summary>
    internal class MsgStr
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MineTro.GUI.MsgStr", typeof(MsgStr).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap CheckMixed { get { return GetBitmap("CheckMixed"); } }
        internal static global::System.Drawing.Bitmap CheckBoxChecked { get { return GetBitmap("CheckBoxChecked"); } }
        internal static global::System.Drawing.Bitmap CheckBoxUnchecked { get { return GetBitmap("CheckBoxUnchecked"); } }
        internal static global::System.Drawing.Bitmap BorderCircle { get { return GetBitmap("BorderCircle"); } }
        internal static global::System.Drawing.Bitmap Circle3 { get { return GetBitmap("Circle3"); } }
        internal static global::System.Drawing.Bitmap RainbowSliderEnabledKnob { get { return GetBitmap("RainbowSliderEnabledKnob"); } }

        private static global::System.Drawing.Bitmap GetBitmap(string name)
        {
            return new global::System.Drawing.Bitmap(typeof(MsgStr).Assembly.GetManifestResourceStream("MineTro.GUI.MsgStr." + name + ".png"));
        }

        internal static string About { get { return ResourceManager.GetString("About", Culture); } }
        internal static string Action { get { return ResourceManager.GetString("Action", Culture); } }
        internal static string Adornments { get { return ResourceManager.GetString("Adornments", Culture); } }
        internal static string AllocatedResources { get { return ResourceManager.GetString("AllocatedResources", Culture); } }
        internal static string ApplyStyle { get { return ResourceManager.GetString("ApplyStyle", Culture); } }
        internal static string Arrange { get { return ResourceManager.GetString("Arrange", Culture); } }
        internal static string AutomaticCheckBoxes { get { return ResourceManager.GetString("AutomaticCheckBoxes", Culture); } }
        internal static string Background { get { return ResourceManager.GetString("Background", Culture); } }
        internal static string Baseline { get { return ResourceManager.GetString("Baseline", Culture); } }
        internal static string Boundaries { get { return ResourceManager.GetString("Boundaries", Culture); } }
        internal static string Boundary { get { return ResourceManager.GetString("Boundary", Culture); } }
        internal static string Branch { get { return ResourceManager.GetString("Branch", Culture); } }
        internal static string BringForward { get { return ResourceManager.GetString("BringForward", Culture); } }
        internal static string BringToFront { get { return ResourceManager.GetString("BringToFront", Culture); } }
        internal static string BrowseStylesWithEllipsis { get { return ResourceManager.GetString("BrowseStylesWithEllipsis", Culture); } }
        internal static string CharacterName { get { return ResourceManager.GetString("CharacterName", Culture); } }
        internal static string CheckBox { get { return ResourceManager.GetString("CheckBox", Culture); } }
        internal static string CheckBoxes { get { return ResourceManager.GetString("CheckBoxes", Culture); } }
        internal static string CheckForUpdate { get { return ResourceManager.GetString("CheckForUpdate", Culture); } }
        internal static string ChildBranch { get { return ResourceManager.GetString("ChildBranch", Culture); } }
        internal static string ChildrenOutlineNumbersTopDown { get { return ResourceManager.GetString("ChildrenOutlineNumbersTopDown", Culture); } }
        internal static string ColorMode { get { return ResourceManager.GetString("ColorMode", Culture); } }
        internal static string CopyAsPng { get { return ResourceManager.GetString("CopyAsPng", Culture); } }
        internal static string CopyAsRtf { get { return ResourceManager.GetString("CopyAsRtf", Culture); } }
        internal static string Corner { get { return ResourceManager.GetString("Corner", Culture); } }
        internal static string CouldNotOpen_FILE_ { get { return ResourceManager.GetString("CouldNotOpen_FILE_", Culture); } }
        internal static string CreateBranches { get { return ResourceManager.GetString("CreateBranches", Culture); } }
        internal static string CreateLinkedGraphics { get { return ResourceManager.GetString("CreateLinkedGraphics", Culture); } }
        internal static string Ctrl { get { return ResourceManager.GetString("Ctrl", Culture); } }
        internal static string Cut { get { return ResourceManager.GetString("Cut", Culture); } }
        internal static string Dashes { get { return ResourceManager.GetString("Dashes", Culture); } }
        internal static string Days { get { return ResourceManager.GetString("Days", Culture); } }
        internal static string DefaultFill { get { return ResourceManager.GetString("DefaultFill", Culture); } }
        internal static string DefaultOutline { get { return ResourceManager.GetString("DefaultOutline", Culture); } }
        internal static string DemoMode { get { return ResourceManager.GetString("DemoMode", Culture); } }
        internal static string DemoModeWarning { get { return ResourceManager.GetString("DemoModeWarning", Culture); } }
        internal static string Dialogue { get { return ResourceManager.GetString("Dialogue", Culture); } }
        internal static string DontAskAgain { get { return ResourceManager.GetString("DontAskAgain", Culture); } }
        internal static string Download { get { return ResourceManager.GetString("Download", Culture); } }
        internal static string Exit { get { return ResourceManager.GetString("Exit", Culture); } }
        internal static string ExportsToXXXFile { get { return ResourceManager.GetString("ExportsToXXXFile", Culture); } }
        internal static string file_AllFiles { get { return ResourceManager.GetString("file_AllFiles", Culture); } }
        internal static string FitToWindow { get { return ResourceManager.GetString("FitToWindow", Culture); } }
        internal static string ForDescendants { get { return ResourceManager.GetString("ForDescendants", Culture); } }
        internal static string Format { get { return ResourceManager.GetString("Format", Culture); } }
        internal static string FormatBackgroundWithEllipsis { get { return ResourceManager.GetString("FormatBackgroundWithEllipsis", Culture); } }
        internal static string General { get { return ResourceManager.GetString("General", Culture); } }
        internal static string GraphicsLibrary { get { return ResourceManager.GetString("GraphicsLibrary", Culture); } }
        internal static string Hours { get { return ResourceManager.GetString("Hours", Culture); } }
        internal static string Hyperlink { get { return ResourceManager.GetString("Hyperlink", Culture); } }
        internal static string JpgQuality { get { return ResourceManager.GetString("JpgQuality", Culture); } }
        internal static string Kerning { get { return ResourceManager.GetString("Kerning", Culture); } }
        internal static string LinkLine { get { return ResourceManager.GetString("LinkLine", Culture); } }
        internal static string LinkLines { get { return ResourceManager.GetString("LinkLines", Culture); } }
        internal static string Margin { get { return ResourceManager.GetString("Margin", Culture); } }
        internal static string Minutes { get { return ResourceManager.GetString("Minutes", Culture); } }
        internal static string Mode { get { return ResourceManager.GetString("Mode", Culture); } }
        internal static string Months { get { return ResourceManager.GetString("Months", Culture); } }
        internal static string Navigator { get { return ResourceManager.GetString("Navigator", Culture); } }
        internal static string NewMap { get { return ResourceManager.GetString("NewMap", Culture); } }
        internal static string NoBackground { get { return ResourceManager.GetString("NoBackground", Culture); } }
        internal static string NoBackgroundColor { get { return ResourceManager.GetString("NoBackgroundColor", Culture); } }
        internal static string NoBackgroundImage { get { return ResourceManager.GetString("NoBackgroundImage", Culture); } }
        internal static string NoFill { get { return ResourceManager.GetString("NoFill", Culture); } }
        internal static string No { get { return ResourceManager.GetString("No", Culture); } }
        internal static string NoOutline { get { return ResourceManager.GetString("NoOutline", Culture); } }
        internal static string Notes { get { return ResourceManager.GetString("Notes", Culture); } }
        internal static string NotesIndicators { get { return ResourceManager.GetString("NotesIndicators", Culture); } }
        internal static string Numbering { get { return ResourceManager.GetString("Numbering", Culture); } }
        internal static string OpenImageFileDialogFilter { get { return ResourceManager.GetString("OpenImageFileDialogFilter", Culture); } }
        internal static string OpenTutorials { get { return ResourceManager.GetString("OpenTutorials", Culture); } }
        internal static string Order { get { return ResourceManager.GetString("Order", Culture); } }
        internal static string OutlineNumbers { get { return ResourceManager.GetString("OutlineNumbers", Culture); } }
        internal static string PageLayout { get { return ResourceManager.GetString("PageLayout", Culture); } }
        internal static string PageOrientation { get { return ResourceManager.GetString("PageOrientation", Culture); } }
        internal static string PageSetup { get { return ResourceManager.GetString("PageSetup", Culture); } }
        internal static string Parenthetical { get { return ResourceManager.GetString("Parenthetical", Culture); } }
        internal static string PasteAsShape { get { return ResourceManager.GetString("PasteAsShape", Culture); } }
        internal static string PasteAsUnformattedText { get { return ResourceManager.GetString("PasteAsUnformattedText", Culture); } }
        internal static string PercentageComplete { get { return ResourceManager.GetString("PercentageComplete", Culture); } }
        internal static string PictureWithEllipsis { get { return ResourceManager.GetString("PictureWithEllipsis", Culture); } }
        internal static string Print { get { return ResourceManager.GetString("Print", Culture); } }
        internal static string PrintScreenScript { get { return ResourceManager.GetString("PrintScreenScript", Culture); } }
        internal static string Priority { get { return ResourceManager.GetString("Priority", Culture); } }
        internal static string Problem { get { return ResourceManager.GetString("Problem", Culture); } }
        internal static string Remove { get { return ResourceManager.GetString("Remove", Culture); } }
        internal static string RemoveAll { get { return ResourceManager.GetString("RemoveAll", Culture); } }
        internal static string RemovePicture { get { return ResourceManager.GetString("RemovePicture", Culture); } }
        internal static string Reset { get { return ResourceManager.GetString("Reset", Culture); } }
        internal static string Scene { get { return ResourceManager.GetString("Scene", Culture); } }
        internal static string ScreenWritingScriptIndicators { get { return ResourceManager.GetString("ScreenWritingScriptIndicators", Culture); } }
        internal static string Select { get { return ResourceManager.GetString("Select", Culture); } }
        internal static string SelectAll { get { return ResourceManager.GetString("SelectAll", Culture); } }
        internal static string SelectChildren { get { return ResourceManager.GetString("SelectChildren", Culture); } }
        internal static string SelectDescendants { get { return ResourceManager.GetString("SelectDescendants", Culture); } }
        internal static string SelectFiles { get { return ResourceManager.GetString("SelectFiles", Culture); } }
        internal static string SelectSiblings { get { return ResourceManager.GetString("SelectSiblings", Culture); } }
        internal static string SendBackward { get { return ResourceManager.GetString("SendBackward", Culture); } }
        internal static string SendToBack { get { return ResourceManager.GetString("SendToBack", Culture); } }
        internal static string SetBackgroundWithEllipsis { get { return ResourceManager.GetString("SetBackgroundWithEllipsis", Culture); } }
        internal static string Shape { get { return ResourceManager.GetString("Shape", Culture); } }
        internal static string ShapeFill { get { return ResourceManager.GetString("ShapeFill", Culture); } }
        internal static string ShapeOutline { get { return ResourceManager.GetString("ShapeOutline", Culture); } }
        internal static string Shapes { get { return ResourceManager.GetString("Shapes", Culture); } }
        internal static string Shift { get { return ResourceManager.GetString("Shift", Culture); } }
        internal static string Shot { get { return ResourceManager.GetString("Shot", Culture); } }
        internal static string SnapLines { get { return ResourceManager.GetString("SnapLines", Culture); } }
        internal static string Title { get { return ResourceManager.GetString("Title", Culture); } }
        internal static string Transition { get { return ResourceManager.GetString("Transition", Culture); } }
        internal static string TutorialMessageBoxText { get { return ResourceManager.GetString("TutorialMessageBoxText", Culture); } }
        internal static string Unlicensed { get { return ResourceManager.GetString("Unlicensed", Culture); } }
        internal static string Value { get { return ResourceManager.GetString("Value", Culture); } }
        internal static string VisitMineTroToPurchase { get { return ResourceManager.GetString("VisitMineTroToPurchase", Culture); } }
        internal static string Website { get { return ResourceManager.GetString("Website", Culture); } }
        internal static string Weeks { get { return ResourceManager.GetString("Weeks", Culture); } }
        internal static string Weight { get { return ResourceManager.GetString("Weight", Culture); } }
        internal static string XFiles { get { return ResourceManager.GetString("XFiles", Culture); } }
        internal static string Yes { get { return ResourceManager.GetString("Yes", Culture); } }
        internal static string WouldYouAbortDownload { get { return ResourceManager.GetString("WouldYouAbortDownload", Culture); } }
        internal static string Years { get { return ResourceManager.GetString("Years", Culture); } }
        internal static string Cancel { get { return ResourceManager.GetString("Cancel", Culture); } }
        internal static string CouldNotSendErrorReport { get { return ResourceManager.GetString("CouldNotSendErrorReport", Culture); } }
        internal static string Feedback { get { return ResourceManager.GetString("Feedback", Culture); } }
        internal static string ReportDefect { get { return ResourceManager.GetString("ReportDefect", Culture); } }
        internal static string Send { get { return ResourceManager.GetString("Send", Culture); } }
        internal static string SendindReportToMineTro { get { return ResourceManager.GetString("SendindReportToMineTro", Culture); } }
        internal static string Zoom { get { return ResourceManager.GetString("Zoom", Culture); } }
        internal static string ReOrderAdornmentGraphics { get { return ResourceManager.GetString("ReOrderAdornmentGraphics", Culture); } }
        internal static string MoveBranches { get { return ResourceManager.GetString("MoveBranches", Culture); } }
        internal static string Zooming { get { return ResourceManager.GetString("Zooming", Culture); } }
        internal static string LinkTextFile { get { return ResourceManager.GetString("LinkTextFile", Culture); } }
        internal static string LinkTextUrl { get { return ResourceManager.GetString("LinkTextUrl", Culture); } }
        internal static string LinkTextNMUrl { get { return ResourceManager.GetString("LinkTextNMUrl", Culture); } }
        internal static string LinkTextNMFile { get { return ResourceManager.GetString("LinkTextNMFile", Culture); } }
        internal static string LinkTextEmail { get { return ResourceManager.GetString("LinkTextEmail", Culture); } }
        internal static string MultipleSelection { get { return ResourceManager.GetString("MultipleSelection", Culture); } }
        internal static string CannotMoveUnlessFreeLayoutMode { get { return ResourceManager.GetString("CannotMoveUnlessFreeLayoutMode", Culture); } }
        internal static string AttachImage { get { return ResourceManager.GetString("AttachImage", Culture); } }
        internal static string Paste { get { return ResourceManager.GetString("Paste", Culture); } }
        internal static string AttachText { get { return ResourceManager.GetString("AttachText", Culture); } }
        internal static string Delete { get { return ResourceManager.GetString("Delete", Culture); } }
        internal static string PrintingFailed { get { return ResourceManager.GetString("PrintingFailed", Culture); } }
        internal static string PasteBranch { get { return ResourceManager.GetString("PasteBranch", Culture); } }
        internal static string Resource { get { return ResourceManager.GetString("Resource", Culture); } }
        internal static string Assigned { get { return ResourceManager.GetString("Assigned", Culture); } }
        internal static string MindMapFiles { get { return ResourceManager.GetString("MindMapFiles", Culture); } }
    }
}
