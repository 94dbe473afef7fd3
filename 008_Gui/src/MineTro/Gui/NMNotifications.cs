using System;
using System.Linq;

namespace MineTro.GUI {
    /// @class NMNotifications

    /// @brief Protocol of notifications in Minetro
    public static class NMNotifications {
        /// @brief Generic notification for need to follow hyperlink.
        /// @details When a @link #NMGraphic is clicked, NMNotificationManager notification is sent.
        /// Key for NMMapsDoc that was clicked. Key for NMGraphic. Key for NMHyperlink.
        /// see #NMMapsDoc::FollowHyperlink
        public const String MNFollowHyperlink = "MNFollowHyperlink";

        /// @brief MultiDoc creation
        /// @details The notification for when a NMMapsDoc is created is done by calling a method
        /// with signature of selNMMapsDocCreatedNotification
        public const String MineTroDocumentMapsDocCreatedNotification = "MineTroDocumentMapsDocCreatedNotification";

        /// @brief Notification for when the canvas is starting full screen mode.

        /// @details It's a good place to clear hover effects, etc in preparation for moving into full screen mode.
        /// Key for NMMapsDoc that is starting full screen mode.
        /// see #NMMapsDoc::WillStartFullScreenMode
        public const String MineTroDocumentWillStartFullScreenMode = "MineTroDocumentWillStartFullScreenMode";

        /// @brief Notification for when the canvas is ending full screen mode.
        /// @details It's a good place to clear hover effects, etc in preparation for moving out of 
        /// full screen mode.  Also a good place to remove full screen only overlay controls.
        /// Key for NMMapsDoc that is ending full screen mode.
        /// see #NMMapsDoc::WillEndFullScreenMode
        public const String MineTroDocumentWillEndFullScreenMode = "MineTroDocumentWillEndFullScreenMode";

        /// @brief Notification for when the canvas is changing in full screen mode.
        /// @details A canvas will change when moving to the next slide. It's a good place to clear hover effects, etc in preparation for moving in full screen mode.
        /// Key for NMMapsDoc that is changing full screen mode.
        /// see #NMMapsDoc::WillChangeFullScreenMode; see also #NMMapsDoc::DidChangeFullScreenMode
        public const String MineTroDocumentWillChangeFullScreenMode = "MineTroDocumentWillChangeFullScreenMode";

        /// @brief Notification for when the canvas has succesfully started full screen mode
        /// @details If the map fails to start full screen mode, this won't get called. DidStart is the
        /// right place to specify full screen controls.
        /// Key for NMMapsDoc that is starting full screen mode.
        /// see #NMMapsDoc::DidStartFullScreenModeIn
        public const String MineTroDocumentDidStartFullScreenMode = "MineTroDocumentDidStartFullScreenMode";

        /// @brief Notification for when the canvas has finished ending full screen mode.
        /// @details This is the right place to remove full screen controls.
        /// Key for NMMapsDoc that is ending full screen mode.
        /// see #NMMapsDoc::DidEndFullScreenModeIn
        public const String MineTroDocumentDidEndFullScreenMode = "MineTroDocumentDidEndFullScreenMode";

        /// @brief Notification for when the canvas has finished changing full screen mode.
        /// @details This is right place to clear and update full screen views after changing canvases.
        /// Key for NMMapsDoc that is ending full screen mode.
        /// see #NMMapsDoc::DidChangeFullScreenModeIn
        public const String MineTroDocumentDidChangeFullScreenMode = "MineTroDocumentDidChangeFullScreenMode";

        /// @date NMNotifications::NMMapsDocZoomShouldChangeNotification
        /// Zoom changes are relative to the canvas.
        /// If the zoom should be changed this notification will be sent to all
        /// observers.
        /// The doc sending this will have the sender set in NMNotificationMethod and will set
        /// the NMZoomSettingChangedKey in the NMNotification which will contain an NSValue
        /// with a NSSize, both the height and width of the new zoom, which must range
        /// from 0.01 to 100.00 in each axis.  The NMZoomAnchorPointKey will contain an
        /// NSValue with an NSPoint of the anchor point to use as the new zoom center.
        public const String NMMapsDocZoomShouldChangeNotification = "NMMapsDocZoomShouldChangeNotification";

        /// @date NMNotifications::NMMapsDocZoomWillChangeNotification 
        /// Preparation for zoom change.  Sent to the doc that is changing zoom levels,
        /// and the notification will have the sender object set, and a
        /// NMOldZoomKey which contains a NSValue with an NSSize of the current zoom
        /// and a NMZoomChangeKey which contains an NSValue with an NSSize of the new
        /// zoom level.
        public const String NMMapsDocZoomWillChangeNotification = "NMMapsDocZoomWillChangeNotification";

        /// @date NMNotifications::NMMapsDocZoomDidChangeNotification
        /// The map changed zoom after loading.  Sent to the doc that changed zoom levels,
        /// and the notification will have the sender object set set, a NMOldZoomKey
        /// containing a NSValue with an NSSize for the previous zoom level, and a
        /// NMZoomChangeKey containing a NSValue with an NSSize for the new zoom level.
        public const String NMMapsDocZoomDidChangeNotification = "NMMapsDocZoomDidChangeNotification";

        /// @date NMNotifications::NMMapsDocScaleShouldChangeNotification
        /// If the scale should be changed this notification will be sent to all
        /// observers.
        /// The doc sending this will have the sender set in NMNotificationMethod
        /// and will set the 
        /// NMScaleSettingChangedKey in the NMNotification which will contain an 
        /// NSValue with a 
        /// NSSize, which must range from 0.1 to 10.00 in each axis.
        public const String NMMapsDocScaleShouldChangeNotification = "NMMapsDocScaleShouldChangeNotification";

        /// @date NMNotifications::NMMapsDocScaleWillChangeNotification
        /// Preparation for scale change.  Sent to the doc that is changing scale
        /// level, and the notification will have the sender object set, and a
        /// NMOldScaleKey which contains a NSValue with an NSSize of the current
        /// scale and a NMScaleChangeKey which contains an NSValue with an
        /// NSSize of the new scale level.
        public const String NMMapsDocScaleWillChangeNotification = "NMMapsDocScaleWillChangeNotification";

        /// @date NMNotifications::NMMapsDocScaleDidChangeNotification 
        /// The map changed scale after loading.  Sent to the doc that changed scale
        /// levels, and the notification will have the sender object set set, a
        /// NMOldScaleKey containing a NSValue with an NSSize for the previous scale
        /// level, and a NMScaleChangeKey containing a NSValue with an NSSize for the
        /// new scale level.
        public const String NMMapsDocScaleDidChangeNotification = "NMMapsDocScaleDidChangeNotification";

        /// @date NMNotifications::NMMapsDocCurrentMapWillChange
        /// Sent when the NMMapsDoc is about to change the
        /// current NMMap.  The sender will be set.  A NMOldMapKey containing
        /// the old NMMap will be sent in as well.
        public const String NMMapsDocCurrentMapWillChange = "NMMapsDocCurrentMapWillChange";

        /// @date NMNotifications::NMMapsDocCurrentMapDidChange
        /// Sent after the NMMapsDoc has successfully changed the current NMMap.
        /// The sender will be set.  A NMOldMapKey containing the old NMMap will be
        /// sent in as well, and a NMNewMapKey containing the new NMMap.
        /// The object parameter will have been changed to the new NMMap in question.
        public const String NMMapsDocCurrentMapDidChange = "NMMapsDocCurrentMapDidChange";

        /// @date NMNotifications::NMMapZoomNeedsUpdateNotification
        /// If something wishes all maps changed, the doc can send SetCanvasZoom
        /// messages and have this notification sent.  The sender will not be set,
        /// the object parameter will contain the doc being changed, and the
        /// NMZoomSettingChangedKey will contain an NSValue with an NSSize of the
        /// new zoom in a range from 0.01 to 100.00, and the
        /// NMAnchorPointKey will contain an NSValue with an NSPoint to use
        /// as the new center.  Observers must update their views.
        public const String NMMapZoomNeedsUpdateNotification = "NMMapZoomNeedsUpdateNotification";

        /// @date NMNotifications::NMMapZoomWillChangeNotification
        /// The preparation notification that this object's zoom level will change.
        /// Objects can prepare themselves and then send out an NMMapZoomDidChangeNotification
        /// when they are ready.  If an object does replace a new value into its userInfo dictionary,
        /// the user info should be stored in a custom dictionary so as not to contaminate
        /// the NMMapNotification model.
        public const String NMMapZoomWillChangeNotification = "NMMapZoomWillChangeNotification";

        /// @date NMNotifications::NMMapZoomDidChangeNotification
        /// Sent with the zoom change information.
        public const String NMMapZoomDidChangeNotification = "NMMapZoomDidChangeNotification";

        /// @date NMNotifications::NMMapScaleNeedsUpdateNotification
        /// Notification for when the map is about to change it's scale.
        public const String NMMapScaleNeedsUpdateNotification = "NMMapScaleNeedsUpdateNotification";

        /// @date NMNotifications::NMMapScaleWillChangeNotification
        /// The preparation notification that this object's scale level will change.
        /// Objects can prepare themselves and then send out an NMMapScaleDidChangeNotification
        /// when they are ready.  If an object does replace a new value into its userInfo dictionary,
        /// the user info should be stored in a custom dictionary so as not to contaminate
        /// the NMMapNotification model.
        public const String NMMapScaleWillChangeNotification = "NMMapScaleWillChangeNotification";

        /// @date NMNotifications::NMMapScaleDidChangeNotification
        /// Sent with the scale change information.
        public const String NMMapScaleDidChangeNotification = "NMMapScaleDidChangeNotification";

        /// @date NMNotifications::NMMapsDocBranchesAddedNotification
        public const String NMMapsDocBranchesAddedNotification = "NMMapsDocBranchesAddedNotification";

        /// @date NMNotifications::NMMapsDocBranchesDeletedNotification
        public const String NMMapsDocBranchesDeletedNotification = "NMMapsDocBranchesDeletedNotification";

        /// @date NMNotifications::NMMapsDocGraphicsAddedNotification
        public const String NMMapsDocGraphicsAddedNotification = "NMMapsDocGraphicsAddedNotification";

        /// @date NMNotifications::NMMapsDocGraphicsDeletedNotification
        public const String NMMapsDocGraphicsDeletedNotification = "NMMapsDocGraphicsDeletedNotification";

        /// @date NMNotifications::InvalidateOutlineNumberNotification
        public const String InvalidateOutlineNumberNotification = "InvalidateOutlineNumberNotification";

        /// @date NMNotifications::SubtreeNeedsRedrawNotification
        public const String SubtreeNeedsRedrawNotification = "SubtreeNeedsRedrawNotification";

        /// @date NMNotifications::BranchNeedsRedrawNotification
        public const String BranchNeedsRedrawNotification = "BranchNeedsRedrawNotification";

        /// @date NMNotifications::GraphicNeedsRedrawNotification
        public const String GraphicNeedsRedrawNotification = "GraphicNeedsRedrawNotification";
     
        /// @date NMNotifications::OutlineReloadedNotification
        public const String OutlineReloadedNotification = "OutlineReloadedNotification";

        /// @date NMNotifications::OutlineNeedsReloadNotification
        public const String OutlineNeedsReloadNotification = "OutlineNeedsReloadNotification";

        /// @date NMNotifications::DefaultBranchTypeChangedNotification
        public const String DefaultBranchTypeChangedNotification = "DefaultBranchTypeChangedNotification";

        /// @date NMNotifications::DefaultGraphicTypeChangedNotification
        public const String DefaultGraphicTypeChangedNotification = "DefaultGraphicTypeChangedNotification";

        /// @date NMNotifications::ShowingCollapseSignChangedNotification
        public const String ShowingCollapseSignChangedNotification = "ShowingCollapseSignChangedNotification";

        /// @date NMNotifications::UpdateMapTabsNotification
        public const String UpdateMapTabsNotification = "UpdateMapTabsNotification";

        /// @date NMNotifications::PageFramesVisibilityChangedNotificaiton
        public const String PageFramesVisibilityChangedNotificaiton = "PageFramesVisibilityChangedNotificaiton";

        /// @date NMNotifications::SnapLinesSettingChangedNotification
        public const String SnapLinesSettingChangedNotification = "SnapLinesSettingChangedNotification";

        /// @date NMNotifications::PrintSetupChangedNotification
        public const String PrintSetupChangedNotification = "PrintSetupChangedNotification";

        /// @date NMNotifications::HtmlSetupChangedNotification
        public const String HtmlSetupChangedNotification = "HtmlSetupChangedNotification";

        /// @date NMNotifications::PresentationSetupChangedNotification
        public const String PresentationSetupChangedNotification = "PresentationSetupChangedNotification";

        /// @date NMNotifications::ScreenwriterLayoutChangedNotification
        public const String ScreenwriterLayoutChangedNotification = "ScreenwriterLayoutChangedNotification";

        /// @date NMNotifications::DisplayingOutlineNumbersChangedNotification
        public const String DisplayingOutlineNumbersChangedNotification = "DisplayingOutlineNumbersChangedNotification";

        /// @date NMNotifications::OutlineNumbersToLevelChangedNotification
        public const String OutlineNumbersToLevelChangedNotification = "OutlineNumbersToLevelChangedNotification";

        /// @date NMNotifications::OutlineFormatSettingChangedNotification
        public const String OutlineFormatSettingChangedNotification = "OutlineFormatSettingChangedNotification";

        /// @date NMNotifications::OutlineFontChangedNotification
        public const String OutlineFontChangedNotification = "OutlineFontChangedNotification";

        /// @date NMNotifications::ChildOutlineNumbersTopDownChangedNotification
        public const String ChildOutlineNumbersTopDownChangedNotification = "ChildOutlineNumbersTopDownChangedNotification";

        /// @date NMNotifications::ConstrainTextMaxWidthChangedNotification
        public const String ConstrainTextMaxWidthChangedNotification = "ConstrainTextMaxWidthChangedNotification";

        /// @date NMNotifications::DefaultFillColorChangedNotification
        public const String DefaultFillColorChangedNotification = "DefaultFillColorChangedNotification";

        /// @date NMNotifications::DefaultLineColorChangedNotification
        public const String DefaultLineColorChangedNotification = "DefaultLineColorChangedNotification";

        /// @date NMNotifications::FirstLevelSpacingChangedNotification
        public const String FirstLevelSpacingChangedNotification = "FirstLevelSpacingChangedNotification";

        /// @date NMNotifications::InterChildSpacingChangedNotification
        public const String InterChildSpacingChangedNotification = "InterChildSpacingChangedNotification";

        /// @date NMNotifications::RepelDistanceChangedNotification
        public const String RepelDistanceChangedNotification = "RepelDistanceChangedNotification";

        /// @date NMNotifications::ContinuousSpellCheckChangedNotification
        public const String ContinuousSpellCheckChangedNotification = "ContinuousSpellCheckChangedNotification";

        /// @date NMNotifications::ZoomChangedNotification
        public const String ZoomChangedNotification = "ZoomChangedNotification";

        /// @date NMNotifications::BranchHideLevelChangedNotification
        public const String BranchHideLevelChangedNotification = "BranchHideLevelChangedNotification";

        /// @date NMNotifications::ShowLinkLinesChangedNotification
        public const String ShowLinkLinesChangedNotification = "ShowLinkLinesChangedNotification";

        /// @date NMNotifications::HideAttachedGraphicsChangedNotification
        public const String HideAttachedGraphicsChangedNotification = "HideAttachedGraphicsChangedNotification";

        /// @date NMNotifications::RainbowSaturationChangedNotification
        public const String RainbowSaturationChangedNotification = "RainbowSaturationChangedNotification";

        /// @date NMNotifications::RainbowAngleChangedNotification
        public const String RainbowAngleChangedNotification = "RainbowAngleChangedNotification";

        /// @date NMNotifications::CanvasSizeChangedNotification
        public const String CanvasSizeChangedNotification = "CanvasSizeChangedNotification";

        /// @date NMNotifications::BackgroundColorChangedNotification
        public const String BackgroundColorChangedNotification = "BackgroundColorChangedNotification";

        /// @date NMNotifications::BackgroundImageChangedNotification
        public const String BackgroundImageChangedNotification = "BackgroundImageChangedNotification";

        /// @date NMNotifications::BackgroundImageOpacityChangedNotification
        public const String BackgroundImageOpacityChangedNotification = "BackgroundImageOpacityChangedNotification";

        /// @date NMNotifications::BackgroundImageSizeChangedNotification
        public const String BackgroundImageSizeChangedNotification = "BackgroundImageSizeChangedNotification";

        /// @date NMNotifications::BackgroundImageTilingModeChangedNotification
        public const String BackgroundImageTilingModeChangedNotification = "BackgroundImageTilingModeChangedNotification";

        /// @date NMNotifications::BackgroundImageOffsetChangedNotification
        public const String BackgroundImageOffsetChangedNotification = "BackgroundImageOffsetChangedNotification";

        /// @date NMNotifications::LayoutAssistanceModeChangedNotification
        public const String LayoutAssistanceModeChangedNotification = "LayoutAssistanceModeChangedNotification";

        /// @date NMNotifications::BranchOrderingModeChangedNotification
        public const String BranchOrderingModeChangedNotification = "BranchOrderingModeChangedNotification";

        /// @date NMNotifications::GraphicColoringModeChangedNotification
        public const String GraphicColoringModeChangedNotification = "GraphicColoringModeChangedNotification";

        /// @date NMNotifications::LineThicknessPerLevelChangedNotification
        public const String LineThicknessPerLevelChangedNotification = "LineThicknessPerLevelChangedNotification";

        /// @date NMNotifications::LeafLineThicknessChangedNotification
        public const String LeafLineThicknessChangedNotification = "LeafLineThicknessChangedNotification";

        /// @date NMNotifications::HideCheckboxesChangedNotification
        public const String HideCheckboxesChangedNotification = "HideCheckboxesChangedNotification";

        /// @date NMNotifications::HidePrioritiesChangedNotification
        public const String HidePrioritiesChangedNotification = "HidePrioritiesChangedNotification";

        /// @date NMNotifications::HidePercentageCompleteChangedNotification
        public const String HidePercentageCompleteChangedNotification = "HidePercentageCompleteChangedNotification";

        /// @date NMNotifications::HideTextIndicatorsChangedNotification
        public const String HideTextIndicatorsChangedNotification = "HideTextIndicatorsChangedNotification";

        /// @date NMNotifications::HideSWTextIndicatorsChangedNotification
        public const String HideSWTextIndicatorsChangedNotification = "HideSWTextIndicatorsChangedNotification";

        /// @date NMNotifications::AdornmentMeaningsChangedNotification
        public const String AdornmentMeaningsChangedNotification = "AdornmentMeaningsChangedNotification";

        /// @date NMNotifications::InterpolatedColorSettingChangedNotification
        public const String InterpolatedColorSettingChangedNotification = "InterpolatedColorSettingChangedNotification";

        /// @date NMNotifications::AutoLayoutModeChangedNotification
        public const String AutoLayoutModeChangedNotification = "AutoLayoutModeChangedNotification";

        /// @date NMNotifications::LinkLineAddedNotification
        public const String LinkLineAddedNotification = "LinkLineAddedNotification";

        /// @date NMNotifications::TemporaryLinkLineRemovedNotification
        public const String TemporaryLinkLineRemovedNotification = "TemporaryLinkLineRemovedNotification";

        /// @date NMNotifications::TemporaryLinkLineUpdatedNotification
        public const String TemporaryLinkLineUpdatedNotification = "TemporaryLinkLineUpdatedNotification";

        /// @date NMNotifications::LinkLineDeletedNotification
        public const String LinkLineDeletedNotification = "LinkLineDeletedNotification";

        /// @date NMNotifications::BranchesDeletedNotification
        public const String BranchesDeletedNotification = "BranchesDeletedNotification";

        /// @date NMNotifications::BranchesAddedNotification
        public const String BranchesAddedNotification = "BranchesAddedNotification";

        /// @date NMNotifications::SelectedGraphicsChangedNotification
        public const String SelectedGraphicsChangedNotification = "SelectedGraphicsChangedNotification";

        /// @date NMNotifications::MapNameChangedNotification
        public const String MapNameChangedNotification = "MapNameChangedNotification";

        /// @date NMNotifications::GraphicAddedToSelectedGraphicsNotification
        public const String GraphicSelectedStateChangedNotification = "GraphicAddedToSelectedGraphicsNotification";

        /// @date NMNotifications::RecalculateDetailLevelMaxNotification
        public const String RecalculateDetailLevelMaxNotification = "RecalculateDetailLevelMaxNotification";

        /// @date NMNotifications::BranchTypeChangedNotification
        public const String BranchTypeChangedNotification = "BranchTypeChangedNotification";

        /// @date NMNotifications::BranchImageChangedNotification
        public const String BranchImageChangedNotification = "BranchImageChangedNotification";

        /// @date NMNotifications::BranchImageLayoutChangedNotification
        public const String BranchImageLayoutChangedNotification = "BranchImageLayoutChangedNotification";

        /// @date NMNotifications::BranchSoundFileChangedNotification
        public const String BranchSoundFileChangedNotification = "BranchSoundFileChangedNotification";

        /// @date NMNotifications::LinkedGraphicAddedNotification
        public const String LinkedGraphicAddedNotification = "LinkedGraphicAddedNotification";

        /// @date NMNotifications::LinkedGraphicRemovedNotification
        public const String LinkedGraphicRemovedNotification = "LinkedGraphicRemovedNotification";

        /// @date NMNotifications::AddAdornmentNotification
        public const String AddAdornmentNotification = "AddAdornmentNotification";

        /// @date NMNotifications::RemoveAdornmentNotification
        public const String RemoveAdornmentNotification = "RemoveAdornmentNotification";

        /// @date NMNotifications::ConstrainTextWidthNotification
        public const String ConstrainTextWidthNotification = "ConstrainTextWidthNotification";

        /// @date NMNotifications::AddHyperlinkNotification
        public const String AddHyperlinkNotification = "AddHyperlinkNotification";

        /// @date NMNotifications::RemoveHyperlinkNotification
        public const String RemoveHyperlinkNotification = "RemoveHyperlinkNotification";

        /// @date NMNotifications::UpdateHyperlinkNotification
        public const String UpdateHyperlinkNotification = "UpdateHyperlinkNotification";

        /// @date NMNotifications::HideChildrenNotification
        public const String HideChildrenNotification = "HideChildrenNotification";

        /// @date NMNotifications::ShowChildrenNotification
        public const String ShowChildrenNotification = "ShowChildrenNotification";

        /// @date NMNotifications::UpdateScreenwriterTextNotification
        public const String UpdateScreenwriterTextNotification = "UpdateScreenwriterTextNotification";

        /// @date NMNotifications::UpdateAttachedTextDisplayNotification
        public const String UpdateAttachedTextDisplayNotification = "UpdateAttachedTextDisplayNotification";

        /// @date NMNotifications::PrintSWTextChangedNotification
        public const String PrintSWTextChangedNotification = "PrintSWTextChangedNotification";

        /// @date NMNotifications::BranchTextPositionChangedNotification
        public const String BranchTextPositionChangedNotification = "BranchTextPositionChangedNotification";

        /// @date NMNotifications::ExpandInOutlineViewNotification
        public const String ExpandInOutlineViewNotification = "ExpandInOutlineViewNotification";

        /// @date NMNotifications::ContractInOutlineViewNotification
        public const String ContractInOutlineViewNotification = "ContractInOutlineViewNotification";

        /// @date NMNotifications::AddBoundaryNotification
        public const String AddBoundaryNotification = "AddBoundaryNotification";

        /// @date NMNotifications::RemoveBoundaryNotification
        public const String RemoveBoundaryNotification = "RemoveBoundaryNotification";

        /// @date NMNotifications::SetBoundaryLineColorNotification
        public const String SetBoundaryLineColorNotification = "SetBoundaryLineColorNotification";

        /// @date NMNotifications::SetBoundaryFillColorNotification
        public const String SetBoundaryFillColorNotification = "SetBoundaryFillColorNotification";

        /// @date NMNotifications::SetBoundaryLineStyleNotification
        public const String SetBoundaryLineStyleNotification = "SetBoundaryLineStyleNotification";

        /// @date NMNotifications::SetBoundaryLineWidthNotification
        public const String SetBoundaryLineWidthNotification = "SetBoundaryLineWidthNotification";

        /// @date NMNotifications::SetBoundaryCurveRadiusNotification
        public const String SetBoundaryCurveRadiusNotification = "SetBoundaryCurveRadiusNotification";

        /// @date NMNotifications::SetBoundaryCornerStyleNotification
        public const String SetBoundaryCornerStyleNotification = "SetBoundaryCornerStyleNotification";

        /// @date NMNotifications::SetBoundaryMarginNotification
        public const String SetBoundaryMarginNotification = "SetBoundaryMarginNotification";

        /// @date NMNotifications::AddCheckboxNotification
        public const String AddCheckboxNotification = "AddCheckboxNotification";

        /// @date NMNotifications::RemoveCheckboxNotification
        public const String RemoveCheckboxNotification = "RemoveCheckboxNotification";

        /// @date NMNotifications::CheckboxStateChangedNotification
        public const String CheckboxStateChangedNotification = "CheckboxStateChangedNotification";

        /// @date NMNotifications::PriorityChangedNotification
        public const String PriorityChangedNotification = "PriorityChangedNotification";

        /// @date NMNotifications::StartDateChangedNotification
        public const String StartDateChangedNotification = "StartDateChangedNotification";

        /// @date NMNotifications::EndDateChangedNotification
        public const String EndDateChangedNotification = "EndDateChangedNotification";

        /// @date NMNotifications::PercentageCompleteChangedNotification
        public const String PercentageCompleteChangedNotification = "PercentageCompleteChangedNotification";

        /// @date NMNotifications::ResourceAllocatedNotification
        public const String ResourceAllocatedNotification = "ResourceAllocatedNotification";

        /// @date NMNotifications::ResourceRemovedNotification
        public const String ResourceRemovedNotification = "ResourceRemovedNotification";

        /// @date NMNotifications::TaskDurationChangedNotification
        public const String TaskDurationChangedNotification = "TaskDurationChangedNotification";

        /// @date NMNotifications::TaskDurationUnitsChangedNotification
        public const String TaskDurationUnitsChangedNotification = "TaskDurationUnitsChangedNotification";

        /// @date NMNotifications::TrackedChangeAddedNotification
        public const String TrackedChangeAddedNotification = "TrackedChangeAddedNotification";

        /// @date NMNotifications::TrackedChangeRemovedNotification
        public const String TrackedChangeRemovedNotification = "TrackedChangeRemovedNotification";

        /// @date NMNotifications::SetDecisionRankingNotification
        public const String SetDecisionRankingNotification = "SetDecisionRankingNotification";

        /// @date NMNotifications::CheckCanvasSizeNotification
        public const String CheckCanvasSizeNotification = "CheckCanvasSizeNotification";

        /// @date NMNotifications::GraphicWillChangeBoundsNotification
        public const String GraphicWillChangeBoundsNotification = "GraphicWillChangeBoundsNotification";

        /// @date NMNotifications::GraphicDidChangeBoundsNotification
        public const String GraphicDidChangeBoundsNotification = "GraphicDidChangeBoundsNotification";

        /// @date NMNotifications::GraphicInheritsFillChangedNotification
        public const String GraphicInheritsFillChangedNotification = "GraphicInheritsFillChangedNotification";

        /// @date NMNotifications::GraphicDrawsFillChangedNotification
        public const String GraphicDrawsFillChangedNotification = "GraphicDrawsFillChangedNotification";

        /// @date NMNotifications::GraphicFillColorChangedNotification
        public const String GraphicFillColorChangedNotification = "GraphicFillColorChangedNotification";

        /// @date NMNotifications::GraphicInheritsStrokeChangedNotification
        public const String GraphicInheritsStrokeChangedNotification = "GraphicInheritsStrokeChangedNotification";

        /// @date NMNotifications::GraphicDrawsStrokeChangedNotification
        public const String GraphicDrawsStrokeChangedNotification = "GraphicDrawsStrokeChangedNotification";

        /// @date NMNotifications::GraphicStrokeColorChangedNotification
        public const String GraphicStrokeColorChangedNotification = "GraphicStrokeColorChangedNotification";

        /// @date NMNotifications::GraphicStrokeWidthChangedNotification
        public const String GraphicStrokeWidthChangedNotification = "GraphicStrokeWidthChangedNotification";

        /// @date NMNotifications::GraphicImageChangedNotification
        public const String GraphicImageChangedNotification = "GraphicImageChangedNotification";

        /// @date NMNotifications::GraphicRectangleCornersChangedNotification
        public const String GraphicRectangleCornersChangedNotification = "GraphicRectangleCornersChangedNotification";

        /// @date NMNotifications::GraphicInheritsShadowChangedNotification
        public const String GraphicInheritsShadowChangedNotification = "GraphicInheritsShadowChangedNotification";

        /// @date NMNotifications::GraphicDrawsShadowChangedNotification
        public const String GraphicDrawsShadowChangedNotification = "GraphicDrawsShadowChangedNotification";

        /// @date NMNotifications::GraphicShadowBlurRadiusChangedNotification
        public const String GraphicShadowBlurRadiusChangedNotification = "GraphicShadowBlurRadiusChangedNotification";

        /// @date NMNotifications::GraphicShadowColorChangedNotification
        public const String GraphicShadowColorChangedNotification = "GraphicShadowColorChangedNotification";

        /// @date NMNotifications::GraphicShadowOffsetChangedNotification
        public const String GraphicShadowOffsetChangedNotification = "GraphicShadowOffsetChangedNotification";

        /// @date NMNotifications::GraphicNeedsCachedImageUpdatedNotification
        public const String GraphicNeedsCachedImageUpdatedNotification = "GraphicNeedsCachedImageUpdatedNotification";

        /// @date NMNotifications::GraphicsDeletedNotification
        public const String GraphicsDeletedNotification = "GraphicsDeletedNotification";

        public const String StopAllTextEditingNotification = "StopAllTextEditingNotification";
        public const String TextAreaEditingStateChangedNotification = "TextAreaEditingStateChangedNotification";
        public const String UpdateTextEditorFrameNotification = "UpdateTextEditorFrameNotification";
        public const String UpdateTextEditorTextNotification = "UpdateTextEditorTextNotification";
        public const String AppAboutToTerminateNotification = "AppAboutToTerminateNotification";
        public const String RemoveFromCachedDataNotification = "RemoveFromCachedDataNotification";

        public const String RedrawInRectNotification = "RedrawInRectNotification";
        public const String DelayedRedrawInRectNotification = "DelayedRedrawInRectNotification";

        /// @date NMNotifications::BranchDidResizeNotification
        public const String BranchDidResizeNotification = "BranchDidResizeNotification";

        public const String ClearMovedBranchesNotification = "ClearMovedBranchesNotification";
        public const String FlushPendingRedrawsNotification = "FlushPendingRedrawsNotification";
        public const String ShowAttachedTextWindowNotification = "ShowAttachedTextWindowNotification";
        public const String ShowAttachedScreenwriterTextNotification = "ShowAttachedScreenwriterTextNotification";
        public const String NMPrintCanvasControllerNeedsUpdateNow = "NMPrintCanvasControllerNeedsUpdateNow";
        public const String NMPrintCanvasControllerNeedsUpdateWhenIdle = "NMPrintCanvasControllerNeedsUpdateWhenIdle";
        public const String NMPrintCanvasControllerDidUpdate = "NMPrintCanvasControllerDidUpdate";
    }
}
