/*
 * Keeps the application's command objects as static members of one class, so any code that reads a
 * member gets the same instance each time. Two kinds are used: ButtonDropDownCommand from the
 * DevComponents ribbon library, and plain WPF RoutedCommand. Commands held in private readonly
 * fields are created by field initializers. Commands exposed as auto-properties with private
 * setters are created in the static constructor, which runs after every field initializer and once
 * before any member is first used. The static constructor also attaches keyboard gestures and
 * changes one command's settings.
 */
using DevComponents.WpfRibbon;
using MenuItem = System.Windows.Controls.MenuItem;
using RoutedCommand = System.Windows.Input.RoutedCommand;

namespace MineTro.GUI
{
    /// <summary>
    /// The class is static, so it cannot be instantiated and each command below exists once per
    /// application domain. WPF command bindings match a command by object reference, not by its
    /// name string. A handler must therefore bind to the instance returned here; a new command
    /// built with the same name would not reach it.
    /// </summary>
    public static class Commands
    {
        #region Commands

        /// <summary>
        /// Uses the three-argument form: a MsgStr text, a name string and typeof Ribbon as the
        /// owner type, with no image path. Field initializers such as this one run in textual order
        /// before the static constructor body, so that body can already use this instance.
        /// </summary>
        private static readonly ButtonDropDownCommand _about = new ButtonDropDownCommand(MsgStr.About, "About", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand About
        {
            // Returns the same readonly instance on every call. A caller that compares commands by
            // reference therefore always sees equality with other callers.
            get { return _about; }
        }

        /// <summary>
        /// Same three-argument form as About, differing only in its text and name. Its owner type
        /// is also the Ribbon type.
        /// </summary>
        private static readonly ButtonDropDownCommand _website = new ButtonDropDownCommand(MsgStr.Website, "Website", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand Website
        {
            get { return _website; }
        }

        /// <summary>
        /// Built with the parameterless constructor, so it gets no text, name, image or owner type
        /// here. Anything displayed for it has to come from wherever it is used.
        /// </summary>
        private static readonly ButtonDropDownCommand _navigateTo = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter Must be string type
        /// </summary>
        public static ButtonDropDownCommand NavigateTo
        {
            get { return _navigateTo; }
        }

        /// <summary>
        /// The static constructor adds a Ctrl+Shift+T key gesture to this instance. The gesture's
        /// display string is formatted as "{0}+{1}+T" from MsgStr.Ctrl and MsgStr.Shift. For
        /// example, if those held "Ctrl" and "Shift", the shortcut would read "Ctrl+Shift+T". The
        /// gesture is added after this initializer has run, so the instance already exists then.
        /// </summary>
        private static readonly ButtonDropDownCommand _pasteAsPlaintext = new ButtonDropDownCommand(MsgStr.PasteAsUnformattedText, "PasteAsPlaintext", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand PasteAsPlaintext
        {
            get { return _pasteAsPlaintext; }
        }

        /// <summary>
        /// Three-argument form like PasteAsPlaintext, with no image path.
        /// </summary>
        private static readonly ButtonDropDownCommand _pasteAsShape = new ButtonDropDownCommand(MsgStr.PasteAsShape, "PasteAsShape", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand PasteAsShape
        {
            get { return _pasteAsShape; }
        }

        /// <summary>
        /// Uses the four-argument form: text, name, image path and owner type. Every non-empty
        /// image path in this class starts with "/images/".
        /// </summary>
        private static readonly ButtonDropDownCommand _copyAsPng = new ButtonDropDownCommand(MsgStr.CopyAsPng, "CopyAsPng", "/images/CopyAsImage.png", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand CopyAsPng
        {
            get { return _copyAsPng; }
        }

        /// <summary>
        /// Four-argument form like CopyAsPng, but with its own text, name and image. Changing one
        /// of the two images leaves the other unaffected.
        /// </summary>
        private static readonly ButtonDropDownCommand _copyAsRtf = new ButtonDropDownCommand(MsgStr.CopyAsRtf, "CopyAsRtf", "/images/CopyAsText.png", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand CopyAsRtf
        {
            get { return _copyAsRtf; }
        }

        /// <summary>
        /// Parameterless like NavigateTo, so no text, name or image is set for it in this class.
        /// </summary>
        private static readonly ButtonDropDownCommand _pasteStyle = new ButtonDropDownCommand();

        /// <summary>
        /// parameter must be NodeStyle
        /// </summary>
        public static ButtonDropDownCommand PasteStyle
        {
            get { return _pasteStyle; }
        }

        /// <summary>
        /// NewBranch and NewSiblingBranch share the image "/images/NewMindMap32.png" but have
        /// separate texts and names. They remain two distinct instances for binding purposes.
        /// </summary>
        private static readonly ButtonDropDownCommand _newBranch = new ButtonDropDownCommand(MsgStr.ChildBranch, "NewBranch", "/images/NewMindMap32.png", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand NewBranch
        {
            get { return _newBranch; }
        }

        /// <summary>
        /// Its name string is "InsertSiblingBranch" while the property is NewSiblingBranch. Code
        /// that looks the command up by name has to use the string given here.
        /// </summary>
        private static readonly ButtonDropDownCommand _newSiblingBranch = new ButtonDropDownCommand(MsgStr.Branch, "InsertSiblingBranch", "/images/NewMindMap32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand NewSiblingBranch
        {
            get { return _newSiblingBranch; }
        }

        /// <summary>
        /// Passes an empty string as the image path instead of using the three-argument form.
        /// ZoomToWindow, ToggleBoundaryVisibility, LayoutSelection and ApplyStyle do the same. Its
        /// text MsgStr.Shape is also used by ChangeBranchType.
        /// </summary>
        private static readonly ButtonDropDownCommand _attachGraphic = new ButtonDropDownCommand(MsgStr.Shape, "AttachGraphic", "", typeof (DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// Parameter must be string, or string[]
        /// </summary>
        public static ButtonDropDownCommand AttachGraphic
        {
            get { return _attachGraphic; }
        }

        /// <summary>
        /// Shares "/images/LinkLine16.png" with ToggleLinkLinesVisibility further down.
        /// </summary>
        private static readonly ButtonDropDownCommand _createLinkLine = new ButtonDropDownCommand(MsgStr.LinkLine, "CreateLinkLine", "/images/LinkLine16.png", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand CreateLinkLine
        {
            get { return _createLinkLine; }
        }

        /// <summary>
        /// Uses the same text, MsgStr.Boundary, as ToggleBoundary. The two commands differ in name
        /// ("InsertBoundary" versus "ToggleBoundary") and image. Its image path is the same one
        /// DeleteMap uses.
        /// </summary>
        private static readonly ButtonDropDownCommand _newBoundary = new ButtonDropDownCommand(MsgStr.Boundary, "InsertBoundary", "/images/deleteMap16.png", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand NewBoundary
        {
            get { return _newBoundary; }
        }


        /// <summary>
        /// Select and the four selection commands after it all use "/images/select16.png". They
        /// differ only by MsgStr text and name string.
        /// </summary>
        private static readonly ButtonDropDownCommand _select = new ButtonDropDownCommand(MsgStr.Select, "Select", "/images/select16.png", typeof(DevComponents.WpfRibbon.Ribbon));

        /// <summary>
        /// must be IEnumerable&lt;Branch&gt;
        /// </summary>
        public static ButtonDropDownCommand Select
        {
            get { return _select; }
        }

        /// <summary>
        /// Four-argument form sharing the selection image. Its name string matches the property
        /// name.
        /// </summary>
        private static readonly ButtonDropDownCommand _selectChildren = new ButtonDropDownCommand(MsgStr.SelectChildren, "SelectChildren", "/images/select16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SelectChildren
        {
            get { return _selectChildren; }
        }

        private static readonly ButtonDropDownCommand _selectSiblings = new ButtonDropDownCommand(MsgStr.SelectSiblings, "SelectSiblings", "/images/select16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SelectSiblings
        {
            get { return _selectSiblings; }
        }

        /// <summary>
        /// The text is MsgStr.SelectDescendants, while the property and name string say
        /// SelectAllSubBranches.
        /// </summary>
        private static readonly ButtonDropDownCommand _selectAllSubBranches = new ButtonDropDownCommand(MsgStr.SelectDescendants, "SelectAllSubBranches", "/images/select16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SelectAllSubBranches
        {
            get { return _selectAllSubBranches; }
        }

        private static readonly ButtonDropDownCommand _selectAll = new ButtonDropDownCommand(MsgStr.SelectAll, "SelectAll", "/images/select16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SelectAll
        {
            get { return _selectAll; }
        }

        /// <summary>
        /// Parameterless like the other instances that get their display data elsewhere.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleStrikeout = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter mast be boolean
        /// </summary>
        public static ButtonDropDownCommand ToggleStrikeout
        {
            get { return _toggleStrikeout;}
        }

        /// <summary>
        /// Kerning and Baseline each carry their own image; Baseline's image is
        /// "/images/Superscript.png".
        /// </summary>
        private static readonly ButtonDropDownCommand _kerning = new ButtonDropDownCommand(MsgStr.Kerning, "Kerning", "/images/Kerning.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand Kerning
        {
            get { return _kerning; }
        }

        private static readonly ButtonDropDownCommand _baseline = new ButtonDropDownCommand(MsgStr.Baseline, "Baseline", "/images/Superscript.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand Baseline
        {
            get { return _baseline; }
        }

        /// <summary>
        /// Auto-property with a private setter, so only this class can assign it. It is null until
        /// the static constructor stores a new RoutedCommand in it. Because that constructor runs
        /// before any outside access, readers never see the null.
        /// </summary>
        public static RoutedCommand FontFamily { get; private set; }

        /// <summary>
        /// Assigned a plain RoutedCommand in the static constructor, right after FontFamily.
        /// </summary>
        public static RoutedCommand FontSize { get; private set; }

        /// <summary>
        /// EditOutlineAppearance and the five outline commands after it all use
        /// "/images/outline.png". The two outline commands that follow those five, SetCornerAmount
        /// and SetOutlineColor, are parameterless.
        /// </summary>
        private static readonly ButtonDropDownCommand _editOutlineAppearance = new ButtonDropDownCommand(MsgStr.ShapeOutline, "ShapeOutline", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand EditOutlineAppearance
        {
            get { return _editOutlineAppearance; }
        }

        private static readonly ButtonDropDownCommand _setNoOutline = new ButtonDropDownCommand(MsgStr.NoOutline, "NoOutline", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetNoOutline
        {
            get { return _setNoOutline; }
        }

        private static readonly ButtonDropDownCommand _setDefaultOutlineColor = new ButtonDropDownCommand(MsgStr.DefaultOutline, "DefaultOutline", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetDefaultOutlineColor
        {
            get { return _setDefaultOutlineColor; }
        }

        /// <summary>
        /// Its name string is "Outlinewidth", spelled exactly as written. Lookups by name must
        /// match that spelling.
        /// </summary>
        private static readonly ButtonDropDownCommand _setOutlineWidth = new ButtonDropDownCommand(MsgStr.Weight, "Outlinewidth", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetOutlineWidth
        {
            get { return _setOutlineWidth; }
        }

        private static readonly ButtonDropDownCommand _setLineStyle = new ButtonDropDownCommand(MsgStr.Dashes, "LineStyle", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetLineStyle
        {
            get { return _setLineStyle; }
        }

        private static readonly ButtonDropDownCommand _setCornerStyle = new ButtonDropDownCommand(MsgStr.Corner, "CornerStyle", "/images/outline.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetCornerStyle
        {
            get { return _setCornerStyle; }
        }

        /// <summary>
        /// Parameterless, and unlike most neighbouring setters it has no summary naming a parameter
        /// type.
        /// </summary>
        private static readonly ButtonDropDownCommand _setCornerAmount = new ButtonDropDownCommand();
        public static ButtonDropDownCommand SetCornerAmount
        {
            get { return _setCornerAmount; }
        }
       
        /// <summary>
        /// Parameterless; its summary names Color as the parameter, as do the text, strikethrough
        /// and underline color setters below.
        /// </summary>
        private static readonly ButtonDropDownCommand _setOutlineColor = new ButtonDropDownCommand();
        /// <summary>
        /// must be Color
        /// </summary>
        public static ButtonDropDownCommand SetOutlineColor
        {
            get { return _setOutlineColor; }
        }

        /// <summary>
        /// Assigned a plain RoutedCommand near the end of the static constructor.
        /// </summary>
        public static RoutedCommand BranchConnectionLineStyle { get; private set; }

        /// <summary>
        /// EditFillAppearance and the fill commands after it up to SetDefaultFillColor use
        /// "/images/fill.png". So does every background command with an image further down.
        /// </summary>
        private static readonly ButtonDropDownCommand _editFillAppearance = new ButtonDropDownCommand(MsgStr.ShapeFill, "ShapeFill", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand EditFillAppearance
        {
            get { return _editFillAppearance; }
        }

        private static readonly ButtonDropDownCommand _setNoFill = new ButtonDropDownCommand(MsgStr.NoFill, "NoFill", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetNoFill
        {
            get { return _setNoFill; }
        }

        /// <summary>
        /// Its text is MsgStr.PictureWithEllipsis, while RemoveShapePicture beside it uses
        /// MsgStr.RemovePicture.
        /// </summary>
        private static readonly ButtonDropDownCommand _setShapePicture = new ButtonDropDownCommand(MsgStr.PictureWithEllipsis, "ShapePicture", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetShapePicture
        {
            get { return _setShapePicture; }
        }

        private static readonly ButtonDropDownCommand _removeShapePicture = new ButtonDropDownCommand(MsgStr.RemovePicture, "RemoveShapePicture", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand RemoveShapePicture
        {
            get { return _removeShapePicture; }
        }

        /// <summary>
        /// Parameterless; no display data is given for it in this class.
        /// </summary>
        private static readonly ButtonDropDownCommand _setBranchTextRelativePosition = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter must be Branch.RelativePosition
        /// </summary>
        public static ButtonDropDownCommand SetBranchTextRelativePosition
        {
            get { return _setBranchTextRelativePosition; }
        }

        /// <summary>
        /// Its name string is "Default Fill", with a space, unlike the property name. Unlike
        /// SetFillColor just below, it carries its own text, name and image.
        /// </summary>
        private static readonly ButtonDropDownCommand _setDefaultFillColor = new ButtonDropDownCommand(MsgStr.DefaultFill, "Default Fill", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// must be usable for Branch.Fill
        /// </summary>
        public static ButtonDropDownCommand SetDefaultFillColor
        {
            get { return _setDefaultFillColor; }
        }

        /// <summary>
        /// Parameterless counterpart of SetDefaultFillColor, with the same parameter rule in its
        /// summary.
        /// </summary>
        private static readonly ButtonDropDownCommand _setFillColor = new ButtonDropDownCommand();
        /// <summary>
        /// must be usable for Branch.Fill
        /// </summary>
        public static ButtonDropDownCommand SetFillColor
        {
            get { return _setFillColor; }
        }

        private static readonly ButtonDropDownCommand _setTextColor = new ButtonDropDownCommand();
        /// <summary>
        /// must be Color
        /// </summary>
        public static ButtonDropDownCommand SetTextColor
        {
            get { return _setTextColor; }
        }

        private static readonly ButtonDropDownCommand _setStrikethroughColor = new ButtonDropDownCommand();
        /// <summary>
        /// must be Color
        /// </summary>
        public static ButtonDropDownCommand SetStrikethroughColor
        {
            get { return _setStrikethroughColor; }
        }

        private static readonly ButtonDropDownCommand _setUnderlineColor = new ButtonDropDownCommand();
        /// <summary>
        /// must be Color
        /// </summary>
        public static ButtonDropDownCommand SetUnderlineColor
        {
            get { return _setUnderlineColor; }
        }

        /// <summary>
        /// AdjustZOrder uses MsgStr.Arrange, the same text LayoutSelection uses. The four ordering
        /// commands after it each have their own image.
        /// </summary>
        private static readonly ButtonDropDownCommand _adjustZOrder = new ButtonDropDownCommand(MsgStr.Arrange, "AdjustZOrder", "/images/Arrange.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand AdjustZOrder
        {
            get { return _adjustZOrder; }
        }

        private static readonly ButtonDropDownCommand _sendToBack = new ButtonDropDownCommand(MsgStr.SendToBack, "SendToBack", "/images/SendToBack16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SendToBack
        {
            get { return _sendToBack; }
        }

        private static readonly ButtonDropDownCommand _bringToFront = new ButtonDropDownCommand(MsgStr.BringToFront, "BringToFront", "/images/BringToFront16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand BringToFront
        {
            get { return _bringToFront; }
        }

        private static readonly ButtonDropDownCommand _bringForward = new ButtonDropDownCommand(MsgStr.BringForward, "BringForward", "/images/BringForward16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand BringForward
        {
            get { return _bringForward; }
        }

        private static readonly ButtonDropDownCommand _sendBackward = new ButtonDropDownCommand(MsgStr.SendBackward, "SendBackward", "/images/SendBackward16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SendBackward
        {
            get { return _sendBackward; }
        }

        /// <summary>
        /// Three-argument form, so it has no image path.
        /// </summary>
        private static readonly ButtonDropDownCommand _addHyperlink = new ButtonDropDownCommand(MsgStr.Hyperlink, "AddHyperlink", typeof(DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// Parameter must be Uri type
        /// </summary>
        public static ButtonDropDownCommand AddHyperlink
        {
            get { return _addHyperlink; }
        }

        /// <summary>
        /// Parameter must be boolean
        /// </summary>
        public static ButtonDropDownCommand ToggleSnapLines { get; private set; }

        /// <summary>
        /// Assigned a new RoutedCommand as the first property in the static constructor, together
        /// with NewMapFromBranch.
        /// </summary>
        public static RoutedCommand NewMap { get; private set; }

        public static RoutedCommand NewMapFromBranch { get; private set; }

        /// <summary>
        /// Shares "/images/deleteMap16.png" with NewBoundary. Both keep separate names and texts.
        /// </summary>
        private static readonly ButtonDropDownCommand _deleteMap = new ButtonDropDownCommand(MsgStr.Delete, "DeleteMap", "/images/deleteMap16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand DeleteMap
        {
            get { return _deleteMap; }
        }

        /// <summary>
        /// Passes an empty string as the text, where other commands pass a MsgStr value. Its name
        /// "LTR" and image are the only display data set here.
        /// </summary>
        private static readonly ButtonDropDownCommand _writingDirectionLTR = new ButtonDropDownCommand("", "LTR", "/images/LTR.png", typeof (DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// parameter: Branch.WritingDirection
        /// </summary>
        public static ButtonDropDownCommand WritingDirectionLTR
        {
            get { return _writingDirectionLTR; }
        }

        /// <summary>
        /// Mirrors WritingDirectionLTR, with an empty text and the name "RTL". Both take the same
        /// parameter type according to their summaries.
        /// </summary>
        private static readonly ButtonDropDownCommand _writingDirectionRTL = new ButtonDropDownCommand("", "RTL", "/images/RTL.png", typeof (DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// parameter: Branch.WritingDirection
        /// </summary>
        public static ButtonDropDownCommand WritingDirectionRTL
        {
            get { return _writingDirectionRTL; }
        }

        /// <summary>
        /// Assigned in the static constructor with the four-argument form: text MsgStr.Notes, name
        /// "Notes" and "/images/branchnotes16.png".
        /// </summary>
        public static ButtonDropDownCommand EditBranchNotes
        {
            get;
            private set;
        }

        /// <summary>
        /// The static constructor assigns a parameterless instance and then adds an F2 key gesture.
        /// Pressing F2 therefore raises this command when the key reaches an element that has a
        /// binding for it.
        /// </summary>
        public static ButtonDropDownCommand EditText
        {
            get;
            private set;
        }

        /// <summary>
        /// Created in the static constructor with text MsgStr.Adornments and the image
        /// "/images/Adornments16.png".
        /// </summary>
        public static ButtonDropDownCommand ActivateAdornmentsLibrary
        {
            get;
            private set;
        }

        /// <summary>
        /// Created in the static constructor with the name "Graphics". Its image is
        /// "/images/AttachedImage16.png".
        /// </summary>
        public static ButtonDropDownCommand ActivateGraphicsLibrary
        {
            get;
            private set;
        }

        /// <summary>
        /// Parameter must be IList&lt;Branch&gt;
        /// </summary>
        public static ButtonDropDownCommand FormatShape
        {
            // Holds a parameterless instance created in the static constructor. Its summary names
            // IList of Branch as the parameter.
            get;
            private set;
        }

        /// <summary>
        /// The static constructor assigns a parameterless instance and gives it an F11 key gesture.
        /// </summary>
        public static ButtonDropDownCommand ToggleRapidFireMode
        {
            get;
            private set;
        }

        /// <summary>
        /// PageSetup and PageLayoutMode both use "/images/PageSetup32.png".
        /// </summary>
        private static readonly ButtonDropDownCommand _pageSetup = new ButtonDropDownCommand(MsgStr.PageSetup, "PageSetup", "/images/PageSetup32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand PageSetup
        {
            get { return _pageSetup; }
        }

        private static readonly ButtonDropDownCommand _pageOrientation = new ButtonDropDownCommand(MsgStr.PageOrientation, "PageOrientation", "/images/PageOrientation32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand PageOrientation
        {
            get { return _pageOrientation; }
        }

        /// <summary>
        /// The check-box commands below mix three images: CheckMixed16, CheckBoxUnchecked16 and
        /// CheckBoxChecked16. ToggleAutomaticCheckBoxes and ToggleCheckBoxForDescendants share
        /// CheckMixed16.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleAutomaticCheckBoxes = new ButtonDropDownCommand(MsgStr.AutomaticCheckBoxes, "AutomaticCheckBox", "/images/CheckMixed16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleAutomaticCheckBoxes
        {
            get { return _toggleAutomaticCheckBoxes; }
        }

        /// <summary>
        /// Its name string "DisplayCheckBox" is also used by ToggleCheckBoxForDescendants.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleCheckBox = new ButtonDropDownCommand(MsgStr.CheckBox, "DisplayCheckBox", "/images/CheckBoxUnchecked16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleCheckBox
        {
            get { return _toggleCheckBox; }
        }

        private static readonly ButtonDropDownCommand _toggleCheckBoxValue = new ButtonDropDownCommand(MsgStr.Value, "CheckboxValue", "/images/CheckBoxChecked16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleCheckBoxValue
        {
            get { return _toggleCheckBoxValue; }
        }

        /// <summary>
        /// Same name string as ToggleCheckBox but a separate instance. Bindings and gestures attach
        /// to the object, so the two commands are handled independently.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleCheckBoxForDescendants = new ButtonDropDownCommand(MsgStr.ForDescendants, "DisplayCheckBox", "/images/CheckMixed16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleCheckBoxForDescendants
        {
            get { return _toggleCheckBoxForDescendants; }
        }

        private static readonly ButtonDropDownCommand _toggleCheckBoxVisibility = new ButtonDropDownCommand(MsgStr.CheckBoxes, "DisplayCheckBoxes", "/images/RibbonCheckbox16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleCheckBoxVisibility
        {
            get { return _toggleCheckBoxVisibility; }
        }

        /// <summary>
        /// Shares its image with CreateLinkLine.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleLinkLinesVisibility = new ButtonDropDownCommand(MsgStr.LinkLines, "DisplayLinkLines", "/images/LinkLine16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleLinkLinesVisibility
        {
            get { return _toggleLinkLinesVisibility; }
        }

        private static readonly ButtonDropDownCommand _toggleAttachedGraphicsVisibility = new ButtonDropDownCommand(MsgStr.Shapes, "DisplayAttachedGraphics", "/images/Shapes16.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleAttachedGraphicsVisibility
        {
            get { return _toggleAttachedGraphicsVisibility; }
        }

        private static readonly ButtonDropDownCommand _pageLayoutMode = new ButtonDropDownCommand(MsgStr.PageLayout, "PageLayoutMode", "/images/PageSetup32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand PageLayoutMode
        {
            get { return _pageLayoutMode; }
        }

        /// <summary>
        /// Empty image path with text MsgStr.FitToWindow.
        /// </summary>
        private static readonly ButtonDropDownCommand _zoomToWindow = new ButtonDropDownCommand(MsgStr.FitToWindow, "ZoomToWindow", "", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ZoomToWindow
        {
            get { return _zoomToWindow; }
        }

        /// <summary>
        /// Zoom and Scale hold plain RoutedCommands, while ZoomPopup between them gets a
        /// ButtonDropDownCommand.
        /// </summary>
        public static RoutedCommand Zoom { get; private set; }

        /// <summary>
        /// Declared as RoutedCommand, but the static constructor stores a ButtonDropDownCommand in
        /// it. Callers see only RoutedCommand members unless they cast.
        /// </summary>
        public static RoutedCommand ZoomPopup { get; private set; }

        public static RoutedCommand Scale { get; private set; }

        /// <summary>
        /// Uses MsgStr.Shape, the same text AttachGraphic uses, with the image
        /// "/images/MultiBranch32.png".
        /// </summary>
        private static readonly ButtonDropDownCommand _changeBranchType = new ButtonDropDownCommand(MsgStr.Shape, "ChangeBranchType", "/images/MultiBranch32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ChangeBranchType
        {
            get { return _changeBranchType; }
        }

        private static readonly ButtonDropDownCommand _changeLayoutMode = new ButtonDropDownCommand(MsgStr.Mode, "ChangeLayoutMode", "/images/AssistedLayout32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ChangeLayoutMode
        {
            get { return _changeLayoutMode; }
        }

        /// <summary>
        /// ToggleOutlineNumbering and the numbering commands below with images all use
        /// "/images/BranchOutlineNumbering32.png". ToggleOutlineNumbersVisibility and
        /// SetOutlineFormat are the exceptions.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleOutlineNumbering = new ButtonDropDownCommand(MsgStr.Numbering, "OutlineNumbering", "/images/BranchOutlineNumbering32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleOutlineNumbering
        {
            get { return _toggleOutlineNumbering; }
        }

        /// <summary>
        /// Assigned in the static constructor with the three-argument form, so it has no image
        /// path.
        /// </summary>
        public static ButtonDropDownCommand ToggleOutlineNumbersVisibility
        {
            get;
            private set;
        }

        private static readonly ButtonDropDownCommand _setupOutlineNumbering = new ButtonDropDownCommand(MsgStr.Format, "SetupOutlineNumbering", "/images/BranchOutlineNumbering32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetupOutlineNumbering
        {
            get { return _setupOutlineNumbering; }
        }

        /// <summary>
        /// Parameterless; its summary allows two parameter kinds, an enum value or a format string.
        /// </summary>
        private static readonly ButtonDropDownCommand _setOutlineFormat = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter mast be Branch.OutlineNumbering enum or string for format of branch numbering.
        /// </summary>
        public static ButtonDropDownCommand SetOutlineFormat
        {
            get { return _setOutlineFormat; }
        }

        /// <summary>
        /// The property OutlineOrderingNumberOrder returns this field, whose name differs from the
        /// property's.
        /// </summary>
        private static readonly ButtonDropDownCommand _outlineOrderingNumber = new ButtonDropDownCommand(MsgStr.Order, "OutlineNumberingOrder", "/images/BranchOutlineNumbering32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand OutlineOrderingNumberOrder
        {
            get { return _outlineOrderingNumber; }
        }

        private static readonly ButtonDropDownCommand _resetChildrenOutlineNumbering = new ButtonDropDownCommand(MsgStr.Reset, "ResetChildrenOutlineNumbering", "/images/BranchOutlineNumbering32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ResetChildrenOutlineNumbering
        {
            get { return _resetChildrenOutlineNumbering; }
        }

        private static readonly ButtonDropDownCommand _childrenOutlineNumbersTopDown = new ButtonDropDownCommand(MsgStr.ChildrenOutlineNumbersTopDown, "ChildrenOutlineNumbersTopDown", "/images/BranchOutlineNumbering32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ChildrenOutlineNumbersTopDown
        {
            get { return _childrenOutlineNumbersTopDown; }
        }

        /// <summary>
        /// Its name string "ToggleBoundary" is reused by ToggleBoundaryVisibility.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleBoundary = new ButtonDropDownCommand(MsgStr.Boundary, "ToggleBoundary", "/images/Boundary32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleBoundary
        {
            get { return _toggleBoundary; }
        }

        /// <summary>
        /// Shares the name string "ToggleBoundary" with ToggleBoundary but is a separate instance
        /// with the text MsgStr.Boundaries and an empty image path. Handlers reach it only through
        /// this property's instance.
        /// </summary>
        private static readonly ButtonDropDownCommand _toggleBoundaryVisibility = new ButtonDropDownCommand(MsgStr.Boundaries, "ToggleBoundary", "", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ToggleBoundaryVisibility
        {
            get { return _toggleBoundaryVisibility; }
        }

        /// <summary>
        /// This auto-property and the five after it are assigned as a block in the static
        /// constructor, each with a MsgStr text and its own name.
        /// </summary>
        public static ButtonDropDownCommand ToggleBranchNotesIndicatorVisibility
        {
            get;
            private set;
        }

        public static ButtonDropDownCommand ToggleScreenwritingTextIndicatorVisibility
        {
            get;
            private set;
        }

        /// <summary>
        /// Created in the static constructor with MsgStr.Print as the text and
        /// MsgStr.PrintScreenScript as the name argument. It is the only command here whose name
        /// comes from MsgStr instead of a literal.
        /// </summary>
        public static ButtonDropDownCommand TogglePrintScreenScript
        {
            get;
            private set;
        }

        public static ButtonDropDownCommand ToggleAllocatedResourcesIndicatorVisibility
        {
            get;
            private set;
        }

        public static ButtonDropDownCommand TogglePercentageCompleteIndicatorVisibility
        {
            get;
            private set;
        }

        public static ButtonDropDownCommand TogglePriorityIndicatorVisibility
        {
            get;
            private set;
        }

        /// <summary>
        /// Shares "/images/Boundary32.png" with ToggleBoundary.
        /// </summary>
        private static readonly ButtonDropDownCommand _boundaryMargin = new ButtonDropDownCommand(MsgStr.Margin, "BoundaryMargin", "/images/Boundary32.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand BoundaryMargin
        {
            get { return _boundaryMargin; }
        }

        private static readonly ButtonDropDownCommand _layoutSelection = new ButtonDropDownCommand(MsgStr.Arrange, "LayoutSelection", "", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand LayoutSelection
        {
            get { return _layoutSelection; }
        }

        /// <summary>
        /// The static constructor sets SyncHeader to false on this instance. No other command in
        /// this class has that setting changed.
        /// </summary>
        private static readonly ButtonDropDownCommand _applyStyle = new ButtonDropDownCommand(MsgStr.ApplyStyle, "ApplyStyle", "", typeof(DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// parameter must be IMindMapStylish
        /// </summary>
        public static ButtonDropDownCommand ApplyStyle
        {
            get { return _applyStyle; }
        }

        /// <summary>
        /// Assigned in the static constructor without the "Commands." prefix. Inside the class the
        /// bare name still refers to this same static property.
        /// </summary>
        public static ButtonDropDownCommand BrowseStyles
        {
            get; private set;
        }

        /// <summary>
        /// EditMapStyle and EditShapeStyle both get parameterless instances in the static
        /// constructor.
        /// </summary>
        public static ButtonDropDownCommand EditMapStyle
        {
            get; private set;
        }

        public static ButtonDropDownCommand EditShapeStyle
        {
            get; private set;
        }

        /// <summary>
        /// Its summary requires System.Drawing.Color, unlike SetOutlineColor and SetTextColor,
        /// whose summaries just say Color.
        /// </summary>
        private static readonly ButtonDropDownCommand _setBackgroundColor = new ButtonDropDownCommand(MsgStr.Background, "SetBackgroundColor", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// Parameter must be System.Drawing.Color
        /// </summary>
        public static ButtonDropDownCommand SetBackgroundColor
        {
            get { return _setBackgroundColor; }
        }

        /// <summary>
        /// EmptyBackground, NoBackgroundColor and NoBackgroundImage are three distinct commands
        /// with separate texts and names, all using the fill image.
        /// </summary>
        private static readonly ButtonDropDownCommand _emptyBackground = new ButtonDropDownCommand(MsgStr.NoBackground, "NoBackground", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand EmptyBackground
        {
            get { return _emptyBackground; }
        }

        private static readonly ButtonDropDownCommand _noBackgroundColor = new ButtonDropDownCommand(MsgStr.NoBackgroundColor, "NoBackgroundColor", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand NoBackgroundColor
        {
            get { return _noBackgroundColor; }
        }

        private static readonly ButtonDropDownCommand _noBackgroundImage = new ButtonDropDownCommand(MsgStr.NoBackgroundImage, "NoBackgroundImage", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand NoBackgroundImage
        {
            get { return _noBackgroundImage; }
        }

        private static readonly ButtonDropDownCommand _formatBackground = new ButtonDropDownCommand(MsgStr.FormatBackgroundWithEllipsis, "FormatBackground", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        /// <summary>
        /// Parameter must be IList&lt;MineTro.Gui.BackgroundExtents.MapBackground&gt; for multi format
        /// </summary>
        public static ButtonDropDownCommand FormatBackground
        {
            get { return _formatBackground; }
        }

        private static readonly ButtonDropDownCommand _setBackgroundImage = new ButtonDropDownCommand(MsgStr.SetBackgroundWithEllipsis, "SetBackground", "/images/fill.png", typeof(DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand SetBackgroundImage
        {
            get { return _setBackgroundImage; }
        }

        /// <summary>
        /// This command and the opacity and offset setters below are parameterless. They share the
        /// summary that allows a list of MapBackground for formatting several backgrounds at once.
        /// </summary>
        private static readonly ButtonDropDownCommand _setBackgroundImageTilingMode = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter must be IList&lt;MineTro.Gui.BackgroundExtents.MapBackground&gt; for multi format
        /// </summary>
        public static ButtonDropDownCommand SetBackgroundImageTilingMode
        {
            get { return _setBackgroundImageTilingMode; }
        }

        /// <summary>
        /// SetBackgroundImageSize and ResetBackgroundImageSize are plain RoutedCommands assigned
        /// next to each other in the static constructor.
        /// </summary>
        public static RoutedCommand SetBackgroundImageSize { get; private set; }

        public static RoutedCommand ResetBackgroundImageSize { get; private set; }

        private static readonly ButtonDropDownCommand _setBackgroundImageOpacity = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter must be IList&lt;MineTro.Gui.BackgroundExtents.MapBackground&gt; for multi format
        /// </summary>
        public static ButtonDropDownCommand SetBackgroundImageOpacity
        {
            get { return _setBackgroundImageOpacity; }
        }
        
        private static readonly ButtonDropDownCommand _setBackgroundImageOffsetX = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter must be IList&lt;MineTro.Gui.BackgroundExtents.MapBackground&gt; for multi format
        /// </summary>
        public static ButtonDropDownCommand SetBackgroundImageOffsetX
        {
            get { return _setBackgroundImageOffsetX; }
        }
        
        private static readonly ButtonDropDownCommand _setBackgroundImageOffsetY = new ButtonDropDownCommand();
        /// <summary>
        /// Parameter must be IList&lt;MineTro.Gui.BackgroundExtents.MapBackground&gt; for multi format
        /// </summary>
        public static ButtonDropDownCommand SetBackgroundImageOffsetY
        {
            get { return _setBackgroundImageOffsetY; }
        }


        /// <summary>
        /// Three-argument form like About, so it has no image.
        /// </summary>
        private static readonly ButtonDropDownCommand _checkForUpdate = new ButtonDropDownCommand(MsgStr.CheckForUpdate, "CheckForUpdate", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand CheckForUpdate
        {
            get { return _checkForUpdate; }
        }

        /// <summary>
        /// The field is named _exitapp while the property is ExitApp. Only the property is visible
        /// outside the class.
        /// </summary>
        private static readonly ButtonDropDownCommand _exitapp = new ButtonDropDownCommand(MsgStr.Exit, "ExitApp", typeof (DevComponents.WpfRibbon.Ribbon));
        public static ButtonDropDownCommand ExitApp
        {
            get { return _exitapp; }
        }

        /// <summary>
        /// The six arrow commands are assigned in the static constructor in the order style, width,
        /// length for the start arrow and then for the end arrow. Each is an independent
        /// RoutedCommand, so the order does not matter.
        /// </summary>
        public static RoutedCommand StartArrowStyle
        {
            get;
            private set;
        }

        public static RoutedCommand StartArrowLength
        {
            get;
            private set;
        }

        public static RoutedCommand StartArrowWidth
        {
            get;
            private set;
        }

        public static RoutedCommand EndArrowStyle
        {
            get;
            private set;
        }

        public static RoutedCommand EndArrowLength
        {
            get;
            private set;
        }

        public static RoutedCommand EndArrowWidth
        {
            get;
            private set;
        }

        /// <summary>
        /// SetTextWidthConstrained and SetConstrainedTextMaxWidth are assigned one after the other
        /// as plain RoutedCommands.
        /// </summary>
        public static RoutedCommand SetTextWidthConstrained
        {
            get;
            private set;
        }

        public static RoutedCommand SetConstrainedTextMaxWidth
        {
            get;
            private set;
        }

        public static RoutedCommand ChangeViewMode { get; private set; }

        /// <summary>
        /// Assigned a parameterless instance near the end of the static constructor.
        /// </summary>
        public static ButtonDropDownCommand EditScreenScript
        {
            get;
            private set;
        }

        /// <summary>
        /// Assigned a parameterless instance early in the static constructor, before the background
        /// and rainbow commands.
        /// </summary>
        public static ButtonDropDownCommand AddSuggestion
        {
            get;
            private set;
        }

        public static RoutedCommand SetRainbowColorAngle { get; private set; }

        public static RoutedCommand SetRainbowSaturation { get; private set; }

        /// <summary>
        /// Declared as RoutedCommand but holds a ButtonDropDownCommand with a text and name. Those
        /// members are reachable only after a cast.
        /// </summary>
        public static RoutedCommand SetGraphicColoringMode { get; private set; }

        public static RoutedCommand QuickPrint { get; private set; }

        /// <summary>
        /// Declared as ButtonDropDownCommand; it is given the image "/images/Navigator32.png" in
        /// the static constructor.
        /// </summary>
        public static ButtonDropDownCommand Navigator { get; private set; }

        public static RoutedCommand TogglePagesViewMode { get; private set; }

        public static RoutedCommand FocusTarget { get; private set; }

        public static RoutedCommand SetUILanguage { get; private set; }

        public static RoutedCommand SetImageOpacity { get; private set; }

        public static RoutedCommand SetReflection { get; private set; }

        public static RoutedCommand SetConnectionStyle { get; private set; }

        public static RoutedCommand SetOverlayType { get; private set; }

        public static RoutedCommand SetEnclosedImageLayoutMode { get; private set; }

        public static RoutedCommand EditShapeEffects { get; private set; }

        /// <summary>
        /// Runs once, after all static field initializers and before the first access to any
        /// member. It assigns every auto-property declared above, so none is null once it finishes.
        /// If any statement here throws, the type fails to initialize, and every later access to
        /// Commands throws a TypeInitializationException.
        /// </summary>
        static Commands()
        {
            // This acts on the instance created by ApplyStyle's field initializer, which already
            // exists because initializers finish before this body runs.
            Commands.ApplyStyle.SyncHeader = false;

            Commands.NewMap = new RoutedCommand();
            Commands.NewMapFromBranch = new RoutedCommand();

            // Three-argument form, so ToggleSnapLines has no image path.
            Commands.ToggleSnapLines = new ButtonDropDownCommand(MsgStr.SnapLines, "ToggleSnapLines", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.EditBranchNotes = new ButtonDropDownCommand(MsgStr.Notes, "Notes", "/images/branchnotes16.png", typeof (DevComponents.WpfRibbon.Ribbon));
            Commands.EditText = new ButtonDropDownCommand();
            // A KeyGesture made from a function key with no modifier is accepted. WPF rejects a
            // plain letter key without a modifier, and the T gesture added to PasteAsPlaintext
            // below carries Ctrl and Shift.
            Commands.EditText.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F2));
            Commands.ActivateAdornmentsLibrary = new ButtonDropDownCommand(MsgStr.Adornments, "Adornments", "/images/Adornments16.png", typeof (DevComponents.WpfRibbon.Ribbon));
            Commands.ActivateGraphicsLibrary = new ButtonDropDownCommand(MsgStr.GraphicsLibrary, "Graphics", "/images/AttachedImage16.png", typeof (DevComponents.WpfRibbon.Ribbon));
            Commands.FormatShape = new ButtonDropDownCommand();

            Commands.FontFamily = new RoutedCommand();
            Commands.FontSize = new RoutedCommand();

            Commands.ToggleRapidFireMode = new ButtonDropDownCommand();
            // F11 with no modifier, accepted for the same reason as F2 above.
            Commands.ToggleRapidFireMode.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F11));

            Commands.AddSuggestion = new ButtonDropDownCommand();
            
            Commands.SetBackgroundImageSize = new RoutedCommand();
            Commands.ResetBackgroundImageSize = new RoutedCommand();
            Commands.SetRainbowColorAngle = new RoutedCommand();
            Commands.SetRainbowSaturation = new RoutedCommand();

            #region GraphicColoringMode
            // A ButtonDropDownCommand stored in a property typed RoutedCommand. This assignment
            // compiles only because ButtonDropDownCommand derives from RoutedCommand.
            Commands.SetGraphicColoringMode = new ButtonDropDownCommand(MsgStr.ColorMode, "ColorMode", null, typeof (DevComponents.WpfRibbon.Ribbon));
            #endregion

            Commands.QuickPrint = new RoutedCommand();
            Commands.Navigator = new ButtonDropDownCommand(MsgStr.Navigator, "Navigator", "/images/Navigator32.png", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.Zoom = new RoutedCommand();
            // Like SetGraphicColoringMode, a ButtonDropDownCommand kept behind a
            // RoutedCommand-typed property.
            Commands.ZoomPopup = new ButtonDropDownCommand(MsgStr.Zoom, "ZoomPopup", "/images/Zoom32.png", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.Scale = new RoutedCommand();

            // The seven indicator and print toggles are assigned together. Two of them share
            // "/images/BranchNotesIndicator16.png", and three use the image-less three-argument
            // form.
            Commands.ToggleAllocatedResourcesIndicatorVisibility = new ButtonDropDownCommand(MsgStr.AllocatedResources, "AllocatedResources", "/images/Resources16.png", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.ToggleBranchNotesIndicatorVisibility        = new ButtonDropDownCommand(MsgStr.NotesIndicators, "NotesIndicators", "/images/BranchNotesIndicator16.png", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.ToggleOutlineNumbersVisibility              = new ButtonDropDownCommand(MsgStr.OutlineNumbers, "OutlineNumbers", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.ToggleScreenwritingTextIndicatorVisibility  = new ButtonDropDownCommand(MsgStr.ScreenWritingScriptIndicators, "ScreenWritingScriptIndicators", "/images/BranchNotesIndicator16.png", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.TogglePrintScreenScript                     = new ButtonDropDownCommand(MsgStr.Print, MsgStr.PrintScreenScript, typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.TogglePriorityIndicatorVisibility           = new ButtonDropDownCommand(MsgStr.Priority, "Priority", typeof(DevComponents.WpfRibbon.Ribbon));
            Commands.TogglePercentageCompleteIndicatorVisibility = new ButtonDropDownCommand(MsgStr.PercentageComplete, "PercentageComplete", typeof(DevComponents.WpfRibbon.Ribbon));

            Commands.StartArrowStyle = new RoutedCommand();
            Commands.StartArrowWidth = new RoutedCommand();
            Commands.StartArrowLength = new RoutedCommand();
            Commands.EndArrowStyle = new RoutedCommand();
            Commands.EndArrowWidth = new RoutedCommand();
            Commands.EndArrowLength = new RoutedCommand();

            // Both style editors get parameterless instances, so they carry no display data from
            // this class.
            Commands.EditMapStyle = new ButtonDropDownCommand();
            Commands.EditShapeStyle = new ButtonDropDownCommand();
     
            BrowseStyles = new ButtonDropDownCommand(MsgStr.BrowseStylesWithEllipsis, "BrowseStyles", typeof(DevComponents.WpfRibbon.Ribbon));
            
            Commands.BranchConnectionLineStyle = new RoutedCommand();

            Commands.SetTextWidthConstrained = new RoutedCommand();
            Commands.SetConstrainedTextMaxWidth = new RoutedCommand();

            Commands.ChangeViewMode = new RoutedCommand();

            Commands.FocusTarget = new RoutedCommand();
            
            Commands.TogglePagesViewMode = new RoutedCommand();

            // The statement after this one gives PasteAsPlaintext its Ctrl+Shift+T gesture through
            // an as-cast to RoutedCommand. That upcast cannot produce null here: the field was set
            // by its initializer, and ButtonDropDownCommand is a RoutedCommand.
            Commands.EditScreenScript = new ButtonDropDownCommand();

            (Commands.PasteAsPlaintext as System.Windows.Input.RoutedCommand).InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift, string.Format("{0}+{1}+T", MsgStr.Ctrl, MsgStr.Shift)));

            // The remaining assignments are plain RoutedCommands with no text, name or gestures.
            Commands.SetUILanguage = new RoutedCommand();

            Commands.SetImageOpacity = new RoutedCommand();
            Commands.SetReflection = new RoutedCommand();

            Commands.SetConnectionStyle = new RoutedCommand();

            Commands.SetOverlayType = new RoutedCommand();

            Commands.SetEnclosedImageLayoutMode = new RoutedCommand();

            // Last assignment; after it, every property in the class holds an instance.
            Commands.EditShapeEffects = new RoutedCommand();
        }
        #endregion
    }
}
