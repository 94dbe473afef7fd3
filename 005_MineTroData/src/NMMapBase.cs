/*
 * Holds thirteen layout and coloring settings for a map, each paired with a flag that chooses
 * between the parent map's effective value and a local value seeded from the global preferences.
 * Getters walk up the parent chain while the flag is set. Setters store a local value, clear the
 * flag, mark the map dirty and record undo steps in one labelled group. Assigning a parent
 * subscribes to the parent's change events, and each is re-raised here only for settings still
 * inherited, so changes travel down a chain of maps. Flipping a flag raises the value event only
 * if the effective value moves.
 */
using System;
using MineTro.Utils;

namespace MineTro.Data {
    /// <summary>
    /// Base class for maps whose settings can be inherited from a parent map.
    /// </summary>
    public abstract class NMMapBase : NMBase {
        /// <summary>
        /// Backing flag for IsDirty; starts false and is set true by each value setter and each
        /// inherit setter below, always inside that change's undo group.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Every inherit flag starts true, so a new map follows its parent for all settings until
        /// one is set locally; the bool constructor can override all thirteen flags at once.
        /// </summary>
        private bool _inheritChildOutlineNumberingTopDown = true;
        /// <summary>
        /// Local values are read from NMPreferences.Instance once, by field initializers that run
        /// before either constructor body; nothing in this class reads the preferences again
        /// afterwards.
        /// </summary>
        private bool _ChildOutlineNumberingTopDown = NMPreferences.Instance.ChildOutlineNumberingTopDown;
        private bool _inheritBranchOrderingMode = true;
        private BranchOrderingMode _BranchOrderingMode = NMPreferences.Instance.BranchOrderingMode;
        private bool _inheritLayoutAssistanceMode = true;
        private LayoutAssistanceMode _layoutAssistanceMode = NMPreferences.Instance.LayoutAssistanceMode;
        private bool _inheritDisplayingOutlineNumbers = true;
        private bool _DisplayingOutlineNumbers = NMPreferences.Instance.DisplayingOutlineNumbers;
        private bool _inheritOutlineNumbersToLevel = true;
        /// <summary>
        /// This is the one local value with no initializer, so it holds 0 until set; while a parent
        /// exists and the flag is true, the getter returns the parent's level instead.
        /// </summary>
        private int _OutlineNumbersToLevel;
        private bool _inheritFirstLevelSpacing = true;
        private int _FirstLevelSpacing = NMPreferences.Instance.BranchSpacingFirstLevel;
        private bool _inheritInterChildSpacing = true;
        private int _InterChildSpacing = NMPreferences.Instance.BranchSpacingBetweenChildren;
        private bool _inheritRepelDistance = true;
        private int _RepelDistance = NMPreferences.Instance.BranchRepelDistance;
        private bool _inheritGraphicColoringMode = true;
        /// <summary>
        /// Enum-like settings use Equals in the checks below; int, float and bool settings compare
        /// exactly, so 0.5f and 0.50001f count as different values.
        /// </summary>
        private GraphicColoringMode _GraphicColoringMode = NMPreferences.Instance.ColoringMode;
        private bool _inheritRainbowSaturation = true;
        private float _RainbowSaturation = NMPreferences.Instance.RainbowSaturation;
        private bool _inheritRainbowAngle = true;
        private float _RainbowAngle = NMPreferences.Instance.RainbowAngle;
        private bool _inheritDefaultStrokeColor = true;
        /// <summary>
        /// For System.Drawing.Color, Equals compares name and known-color state as well as ARGB, so
        /// a named color and the same ARGB built with FromArgb are treated as different values by
        /// the checks below.
        /// </summary>
        private System.Drawing.Color _DefaultStrokeColor = NMPreferences.Instance.LineColor;
        private bool _inheritDefaultFillColor = true;
        private System.Drawing.Color _DefaultFillColor = NMPreferences.Instance.FillColor;

        /// <summary>
        /// Keeps the field defaults, so every one of the thirteen settings starts out inheriting.
        /// </summary>
        public NMMapBase() {
        }

        /// <summary>
        /// Sets all thirteen inherit flags to the same value. Passing false makes the map use its
        /// preference-seeded local values even after a parent is assigned, until a flag is turned
        /// back on. The fields are written directly, so no undo entry, dirty marking or event
        /// results.
        /// </summary>
        public NMMapBase(bool inheriting) {
            _inheritLayoutAssistanceMode = inheriting;
            _inheritDisplayingOutlineNumbers = inheriting;
            _inheritOutlineNumbersToLevel = inheriting;
            _inheritFirstLevelSpacing = inheriting;
            _inheritInterChildSpacing = inheriting;
            _inheritRepelDistance = inheriting;
            _inheritGraphicColoringMode = inheriting;
            _inheritRainbowSaturation = inheriting;
            _inheritRainbowAngle = inheriting;
            _inheritDefaultStrokeColor = inheriting;
            _inheritDefaultFillColor = inheriting;
            _inheritBranchOrderingMode = inheriting;
            _inheritChildOutlineNumberingTopDown = inheriting;
        }

        #region IsDirty

        /// <summary>
        /// Overrides the base dirty flag with an undoable one; every setting setter sets it true
        /// inside its own labelled undo group, so the dirty change is recorded alongside the
        /// setting change.
        /// </summary>
        public override bool IsDirty {
            get { return _isDirty; }

            set {
                // Assigning the current value does nothing: no undo entry and no IsDirtyChanged
                // event. Successive edits that each set true therefore record only the first
                // transition from false.
                if (_isDirty.Equals(value)) {
                    return;
                }

                // Opens an unlabelled group; when reached from a setting setter, that setter's
                // labelled group is still open at this point.
                using (UndoManager.BeginGroup(this)) {
                    // undo
                    var oldValue = _isDirty;
                    // The undo action goes back through this setter, so undoing also raises
                    // IsDirtyChanged with the restored value.
                    UndoManager.Add(this,
                                    () => IsDirty = oldValue);

                    // The field is written inside the group, but IsDirtyChanged is raised only
                    // after the group has been disposed.
                    _isDirty = value;
                }

                // raise event
                OnIsDirtyChanged(new GenericEventArgs<bool>(value));
            }
        }

        /// <summary>
        /// Forwards the args built by the setter rather than re-reading IsDirty, so listeners get
        /// the value that was just assigned.
        /// </summary>
        protected virtual void OnIsDirtyChanged(GenericEventArgs<bool> e) {
            if (IsDirtyChanged != null) {
                IsDirtyChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>>
            IsDirtyChanged;

        #endregion

        #region Parent Map

        /// <summary>
        /// Gets or sets the parent map the settings are inherited from.
        /// </summary>
        /// <exception cref="System.ArgumentException">If New Parent
        /// not NMMapBase</exception>
        public override ElementBase ParentElement {
            get { return base.ParentElement; }

            // Only subclasses can set the parent. Handlers are detached from the old parent while
            // ParentElement still refers to it, then attached to the new one, so the map never
            // listens to two parents at once.
            protected set {
                // Null is accepted and detaches the map, after which every getter falls back to
                // its local field; any parent that is not a map is rejected before anything
                // changes. The casts throughout this class rely on this check.
                if (value != null && !(value is NMMapBase)) {
                    throw new ArgumentException("value");
                }

                // StopListening casts ParentElement, so this check skips it when there was no
                // previous parent.
                if (ParentElement != null) {
                    StopListening();
                }

                base.ParentElement = value;

                // Re-reading the property after the base assignment means a null value skips
                // subscription entirely.
                if (ParentElement != null) {
                    StartListening();
                }
            }
        }

        /// <summary>
        /// Subscribes one handler to each of the parent's thirteen setting change events. It must
        /// stay in step with StopListening so that every += has a matching -=, or handlers would
        /// keep firing from a former parent.
        /// </summary>
        private void StartListening() {
            var parentMap = (NMMapBase) ParentElement;
            parentMap.LayoutAssistanceModeChanged += pmap_LayoutAssistanceModeChanged;
            parentMap.DisplayingOutlineNumbersChanged += pmap_DisplayingOutlineNumbersChanged;
            parentMap.OutlineNumbersToLevelChanged += pmap_OutlineNumbersToLevelChanged;
            parentMap.FirstLevelSpacingChanged += pmap_FirstLevelSpacingChanged;
            parentMap.InterChildSpacingChanged += pmap_InterChildSpacingChanged;
            parentMap.RepelDistanceChanged += pmap_RepelDistanceChanged;
            parentMap.GraphicColoringModeChanged += pmap_GraphicColoringModeChanged;
            parentMap.RainbowSaturationChanged += pmap_RainbowSaturationChanged;
            parentMap.RainbowAngleChanged += pmap_RainbowAngleChanged;
            parentMap.DefaultStrokeColorChanged += pmap_DefaultStrokeColorChanged;
            // The fill color event is paired with pmap_DefaultGraphicColorChanged; StopListening
            // uses the same pairing.
            parentMap.DefaultFillColorChanged += pmap_DefaultGraphicColorChanged;
            parentMap.BranchOrderingModeChanged += pmap_BranchOrderingModeChanged;
            parentMap.ChildOutlineNumberingTopDownChanged += pmap_ChildOutlineNumberingTopDownChanged;
        }

        /// <summary>
        /// Removes exactly the handlers StartListening added, from the map ParentElement currently
        /// refers to; it runs before the parent reference is replaced.
        /// </summary>
        private void StopListening() {
            var parentMap = (NMMapBase) ParentElement;
            parentMap.LayoutAssistanceModeChanged -= pmap_LayoutAssistanceModeChanged;
            parentMap.DisplayingOutlineNumbersChanged -= pmap_DisplayingOutlineNumbersChanged;
            parentMap.OutlineNumbersToLevelChanged -= pmap_OutlineNumbersToLevelChanged;
            parentMap.FirstLevelSpacingChanged -= pmap_FirstLevelSpacingChanged;
            parentMap.InterChildSpacingChanged -= pmap_InterChildSpacingChanged;
            parentMap.RepelDistanceChanged -= pmap_RepelDistanceChanged;
            parentMap.GraphicColoringModeChanged -= pmap_GraphicColoringModeChanged;
            parentMap.RainbowSaturationChanged -= pmap_RainbowSaturationChanged;
            parentMap.RainbowAngleChanged -= pmap_RainbowAngleChanged;
            parentMap.DefaultStrokeColorChanged -= pmap_DefaultStrokeColorChanged;
            parentMap.DefaultFillColorChanged -= pmap_DefaultGraphicColorChanged;
            parentMap.BranchOrderingModeChanged -= pmap_BranchOrderingModeChanged;
            parentMap.ChildOutlineNumberingTopDownChanged -= pmap_ChildOutlineNumberingTopDownChanged;
        }

        /// <summary>
        /// Re-raises only while inheriting; a map holding a local level ignores the parent's
        /// change, since its own value did not move. The argument e is not forwarded: the raise
        /// method reads OutlineNumbersToLevel, which resolves through the parent to the same
        /// number.
        /// </summary>
        private void pmap_OutlineNumbersToLevelChanged(object sender, GenericEventArgs<int> e) {
            if (InheritsOutlineNumbersToLevel) {
                OnOutlineNumbersToLevelChanged();
            }
        }

        /// <summary>
        /// If the parent starts showing outline numbers and this map inherits, this map raises its
        /// own event with true, which in turn reaches any inheriting children of this map.
        /// </summary>
        private void pmap_DisplayingOutlineNumbersChanged(object sender, GenericEventArgs<bool> e) {
            if (InheritsDisplayingOutlineNumbers) {
                OnDisplayingOutlineNumbersChanged();
            }
        }

        /// <summary>
        /// Same gate for layout assistance mode: a parent change is echoed only while the flag says
        /// this map's value follows the parent.
        /// </summary>
        private void pmap_LayoutAssistanceModeChanged(object sender, GenericEventArgs<LayoutAssistanceMode> e) {
            if (InheritsLayoutAssistanceMode) {
                OnLayoutAssistanceModeChanged();
            }
        }

        /// <summary>
        /// When inheriting, this also triggers OnPropertyChanged for FirstLevelSpacing through the
        /// raise method, so property observers of this map see parent edits too.
        /// </summary>
        private void pmap_FirstLevelSpacingChanged(object sender, GenericEventArgs<int> e) {
            if (InheritsFirstLevelSpacing) {
                OnFirstLevelSpacingChanged();
            }
        }

        /// <summary>
        /// Parent spacing going from 12 to 16 makes an inheriting child raise
        /// InterChildSpacingChanged with 16 plus a property-changed notification; a child with a
        /// local value stays silent.
        /// </summary>
        private void pmap_InterChildSpacingChanged(object sender, GenericEventArgs<int> e) {
            if (InheritsInterChildSpacing) {
                OnInterChildSpacingChanged();
            }
        }

        /// <summary>
        /// Parent repel distance going from 10 to 15: an inheriting child raises
        /// RepelDistanceChanged with 15, while a child holding a local 8 raises nothing.
        /// </summary>
        private void pmap_RepelDistanceChanged(object sender, GenericEventArgs<int> e) {
            if (InheritsRepelDistance) {
                OnRepelDistanceChanged();
            }
        }

        /// <summary>
        /// Coloring mode changes pass through only while inheriting, so descendants below a map
        /// with a local mode never hear about the top map's mode changes.
        /// </summary>
        private void pmap_GraphicColoringModeChanged(object sender, GenericEventArgs<GraphicColoringMode> e) {
            if (InheritsGraphicColoringMode) {
                OnGraphicColoringModeChanged();
            }
        }

        /// <summary>
        /// Saturation edits on the parent are echoed here only while inheriting; the echoed value
        /// is this map's own getter result, which equals the parent's.
        /// </summary>
        private void pmap_RainbowSaturationChanged(object sender, GenericEventArgs<float> e) {
            if (InheritsRainbowSaturation) {
                OnRainbowSaturationChanged();
            }
        }

        /// <summary>
        /// Angle changes follow the same gate; a grandchild hears a grandparent's change only if
        /// both it and the map between inherit the angle.
        /// </summary>
        private void pmap_RainbowAngleChanged(object sender, GenericEventArgs<float> e) {
            if (InheritsRainbowAngle) {
                OnRainbowAngleChanged();
            }
        }

        /// <summary>
        /// Stroke color changes from the parent are echoed only while this map inherits the stroke
        /// color.
        /// </summary>
        private void pmap_DefaultStrokeColorChanged(object sender, GenericEventArgs<System.Drawing.Color> e) {
            if (InheritsDefaultStrokeColor) {
                OnDefaultStrokeColorChanged();
            }
        }

        /// <summary>
        /// Handles the parent's DefaultFillColorChanged and is gated on InheritsDefaultFillColor.
        /// </summary>
        private void pmap_DefaultGraphicColorChanged(object sender, GenericEventArgs<System.Drawing.Color> e) {
            if (InheritsDefaultFillColor) {
                OnDefaultFillColorChanged();
            }
        }

        /// <summary>
        /// Branch ordering mode changes from the parent pass through only while this map inherits
        /// the mode.
        /// </summary>
        private void pmap_BranchOrderingModeChanged(object sender, GenericEventArgs<BranchOrderingMode> e) {
            if (InheritsBranchOrderingMode) {
                OnBranchOrderingModeChanged();
            }
        }

        /// <summary>
        /// Top-down numbering changes on the parent are echoed only while inherited, with this
        /// map's own resolved value.
        /// </summary>
        private void pmap_ChildOutlineNumberingTopDownChanged(object sender, GenericEventArgs<bool> e) {
            if (InheritsChildOutlineNumberingTopDown) {
                OnChildOutlineNumberingTopDownChanged();
            }
        }

        #endregion

        #region Inheriting Properties

        /// <summary>
        /// Gets or sets whether child outline numbering runs top down.
        /// </summary>
        /// <value>The child outline numbering top
        /// down.</value>
        public bool ChildOutlineNumberingTopDown {
            get {
                // Inherited values are resolved on every read by recursing into the parent's
                // public getter, so a chain of three inheriting maps returns the topmost map's
                // local value. With no parent, the local field is returned even while the flag is
                // true.
                if (ParentElement != null && InheritsChildOutlineNumberingTopDown) {
                    return ((NMMapBase) ParentElement).ChildOutlineNumberingTopDown;
                }
                return _ChildOutlineNumberingTopDown;
            }

            set {
                // Returns early only when the value is already effective and already local.
                // Assigning the same value while inheriting still goes on and pins it: with parent
                // true, setting an inheriting child to true leaves the child with the flag false
                // and a local true that no longer follows the parent.
                if (ChildOutlineNumberingTopDown.Equals(value) && !InheritsChildOutlineNumberingTopDown) {
                    return;
                }

                // One labelled group spans the dirty flag, the inherit flag and the value; each is
                // recorded by its own setter or Add call inside it.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "ChildOutlineNumberingTopDown"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsChildOutlineNumberingTopDown = false;

                    // undo
                    var oldValue = _ChildOutlineNumberingTopDown;
                    // By now the inherit setter has run and may already have raised
                    // ChildOutlineNumberingTopDownChanged, if the old local field differed from
                    // the parent's value. The undo action saves the old local field, not the old
                    // effective value.
                    UndoManager.Add(this,
                                    () =>
                                    ChildOutlineNumberingTopDown =
                                    oldValue);

                    // Stored after the flag is off, so the event below reports the new local
                    // value. With parent false, local false and inheriting, setting true keeps the
                    // flag flip quiet and raises one event with true; with parent true and local
                    // false, the same call raises false first, then true.
                    _ChildOutlineNumberingTopDown = value;

                    // raise event
                    OnChildOutlineNumberingTopDownChanged();
                }
            }
        }


        /// <summary>
        /// Gets the child outline numbering top down.
        /// </summary>
        /// <value>The child outline numbering top
        /// down.</value>
        public bool
            InternalChildOutlineNumberingTopDown {
            // Returns the stored local value without consulting the parent or the flag, so it can
            // differ from ChildOutlineNumberingTopDown while inheriting.
            get { return _ChildOutlineNumberingTopDown; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// child outline numbering top down from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// child outline numbering top down; otherwise,
        /// <c>false</c>.
        /// </value>
        public bool InheritsChildOutlineNumberingTopDown {
            get { return _inheritChildOutlineNumberingTopDown; }

            set {
                // An unchanged flag is ignored, so the value setter's unconditional clear adds no
                // undo entry or event when the flag is already false.
                if (_inheritChildOutlineNumberingTopDown.Equals(value)) {
                    return;
                }

                // Declared outside the group only because it is assigned inside it; it holds the
                // effective value from before the flip.
                bool oldCachedValue;

                // Uses the same label as the value setter; when called from there, this group
                // opens while that one is still open.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "ChildOutlineNumberingTopDown"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = ChildOutlineNumberingTopDown;

                    // undo
                    var oldValue = _inheritChildOutlineNumberingTopDown;
                    // Undo goes back through this setter, so restoring the flag repeats the dirty
                    // marking and the before-and-after comparison.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsChildOutlineNumberingTopDown =
                                    oldValue);

                    // local change
                    _inheritChildOutlineNumberingTopDown = value;

                    // raise event
                    OnInheritsChildOutlineNumberingTopDownChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(
                            ChildOutlineNumberingTopDown)) {
                        // Turning inheritance on with parent true and local false gives cached
                        // false and new true, so this fires after the flag event. Without a parent
                        // both reads return the local field, and only the flag event is raised.
                        OnChildOutlineNumberingTopDownChanged();
                    }
                }
            }
        }

        #region ChildOutlineNumberingTopDown Event

        /// <summary>
        /// Raised with the effective value whenever it may have moved: local sets, inherit flips
        /// that change what readers see, and parent changes while inheriting.
        /// </summary>
        public event EventHandler<GenericEventArgs<bool>>
            ChildOutlineNumberingTopDownChanged;

        /// <summary>
        /// Takes no argument and reads the property at raise time, so listeners always get the
        /// current effective value, resolved through the parent when inheriting.
        /// </summary>
        protected virtual void OnChildOutlineNumberingTopDownChanged() {
            if (ChildOutlineNumberingTopDownChanged != null) {
                ChildOutlineNumberingTopDownChanged(this,
                                                    new
                                                    GenericEventArgs
                                                    <bool>(
                                                    ChildOutlineNumberingTopDown));
            }
        }

        #endregion

        #region InheritsChildOutlineNumberingTopDown Event

        /// <summary>
        /// Raised after every real flip of the inherit flag, before any value event that the flip
        /// causes.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsChildOutlineNumberingTopDownChanged;

        protected virtual void
            OnInheritsChildOutlineNumberingTopDownChanged() {
            if (InheritsChildOutlineNumberingTopDownChanged != null) {
                InheritsChildOutlineNumberingTopDownChanged(this,
                                                            new
                                                            GenericEventArgs
                                                            <bool>(
                                                            InheritsChildOutlineNumberingTopDown
                                                            ));
            }
        }

        #endregion

        public BranchOrderingMode BranchOrderingMode {
            get {
                // Walks up through each inheriting ancestor until one has the flag off or has no
                // parent, and returns that map's local mode.
                if (ParentElement != null && InheritsBranchOrderingMode) {
                    return ((NMMapBase) ParentElement).BranchOrderingMode;
                }
                return _BranchOrderingMode;
            }

            set {
                // If the mode is already effective but only through inheritance, the setter still
                // runs and copies it locally, cutting the link to the parent.
                if (BranchOrderingMode.Equals(value) && !InheritsBranchOrderingMode) {
                    return;
                }

                // The label is built from MsgStr.ChangeX with the property name; the inherit
                // setter below uses the same text, so both steps carry one description.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "BranchOrderingMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsBranchOrderingMode = false;

                    // undo
                    var oldValue = _BranchOrderingMode;
                    // Captures the local field before assignment; undoing calls the public setter,
                    // which again leaves the flag false.
                    UndoManager.Add(this,
                                    () => BranchOrderingMode
                                          = oldValue);

                    // If the parent's mode is A, the old local is B and the map inherits, setting
                    // C raises BranchOrderingModeChanged twice: B from the flag flip, then C here.
                    _BranchOrderingMode = value;

                    // raise event
                    OnBranchOrderingModeChanged();
                }
            }
        }


        /// <summary>
        /// Gets the branch ordering mode.
        /// </summary>
        /// <value>The branch ordering mode.</value>
        public BranchOrderingMode InternalBranchOrderingMode {
            // The stored local mode, ignoring the flag and the parent.
            get { return _BranchOrderingMode; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// branch ordering mode from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// branch ordering mode; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsBranchOrderingMode {
            get { return _inheritBranchOrderingMode; }

            set {
                // No-op on the current flag value; nothing is recorded and no event fires.
                if (_inheritBranchOrderingMode.Equals(value)) {
                    return;
                }

                // Receives the mode readers saw before the flag flip, for the comparison at the
                // end.
                BranchOrderingMode oldCachedValue;

                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "BranchOrderingMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = BranchOrderingMode;

                    // undo
                    var oldValue = _inheritBranchOrderingMode;
                    // The flag's old value is recorded; the local mode is not touched by a flag
                    // flip, so it needs no entry here.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsBranchOrderingMode =
                                    oldValue);

                    // local change
                    _inheritBranchOrderingMode = value;

                    // raise event
                    OnInheritsBranchOrderingModeChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(BranchOrderingMode)) {
                        // Fires only if readers now see a different mode; with parent and local
                        // both equal to A, flipping the flag raises only the flag event.
                        OnBranchOrderingModeChanged();
                    }
                }
            }
        }

        #region BranchOrderingMode Event

        /// <summary>
        /// Carries the effective mode, which for an inheriting map is the nearest non-inheriting
        /// ancestor's local mode.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<BranchOrderingMode>>
            BranchOrderingModeChanged;

        /// <summary>
        /// The payload is read from the property after the state change, so a listener querying the
        /// map gets the same value.
        /// </summary>
        protected virtual void OnBranchOrderingModeChanged() {
            if (BranchOrderingModeChanged != null) {
                BranchOrderingModeChanged(this,
                                          new
                                          GenericEventArgs
                                          <BranchOrderingMode>(
                                          BranchOrderingMode));
            }
        }

        #endregion

        #region InheritsBranchOrderingMode Event

        /// <summary>
        /// Flag-change notification, raised before any resulting mode event.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsBranchOrderingModeChanged;

        protected virtual void OnInheritsBranchOrderingModeChanged() {
            if (InheritsBranchOrderingModeChanged != null) {
                InheritsBranchOrderingModeChanged(this,
                                                  new
                                                  GenericEventArgs
                                                  <bool>(
                                                  InheritsBranchOrderingMode));
            }
        }

        #endregion

        public LayoutAssistanceMode LayoutAssistanceMode {
            get {
                // Returns the parent's resolved mode while inheriting and a parent is set,
                // otherwise the preference-seeded or locally assigned field.
                if (ParentElement != null &&
                    InheritsLayoutAssistanceMode) {
                    return ((NMMapBase) ParentElement).
                        LayoutAssistanceMode;
                }
                return _layoutAssistanceMode;
            }

            set {
                // The early exit needs both an equal effective value and a cleared flag; otherwise
                // the value is written locally and the flag cleared.
                if (LayoutAssistanceMode.Equals(value)
                    && !InheritsLayoutAssistanceMode) {
                    return;
                }

                // Groups the dirty flag, the flag clear and the new mode under one description for
                // undo.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "LayoutAssistanceMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsLayoutAssistanceMode = false;

                    // undo
                    var oldValue = _layoutAssistanceMode;
                    // Records the old local field; if the map was inheriting, the flag clear
                    // already recorded its own undo step before this one.
                    UndoManager.Add(this,
                                    () => LayoutAssistanceMode
                                          = oldValue);

                    // Written after the flag clear, so the inherit setter's comparison saw the old
                    // local value, not this one.
                    _layoutAssistanceMode = value;

                    // raise event
                    OnLayoutAssistanceModeChanged();
                }
            }
        }


        /// <summary>
        /// Gets the layout nudge option.
        /// </summary>
        /// <value>The layout nudge option.</value>
        public LayoutAssistanceMode
            InternalLayoutAssistanceMode {
            // Gives the stored mode even while the public getter would return the parent's.
            get { return _layoutAssistanceMode; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// layout nudge option from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// layout nudge option; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsLayoutAssistanceMode {
            get { return _inheritLayoutAssistanceMode; }

            set {
                // Repeating the current flag does nothing, which is what lets the value setter
                // clear it unconditionally.
                if (_inheritLayoutAssistanceMode.Equals(value)) {
                    return;
                }

                // Filled with the effective mode before the flag changes, for the comparison after
                // the flip.
                LayoutAssistanceMode oldCachedValue;

                // Same description as the value setter, so a flip made on its own and one made as
                // part of a local set look alike in the undo label.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "LayoutAssistanceMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = LayoutAssistanceMode;

                    // undo
                    var oldValue = _inheritLayoutAssistanceMode;
                    // Undoing re-enters this setter with the old flag, raising the flag event and
                    // possibly the mode event again.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsLayoutAssistanceMode =
                                    oldValue);

                    // local change
                    _inheritLayoutAssistanceMode = value;

                    // raise event
                    OnInheritsLayoutAssistanceModeChanged();

                    // raise change event if the value has changed
                    if (oldCachedValue != LayoutAssistanceMode) {
                        // Reached only when the flip changes what the getter returns, e.g. turning
                        // inheritance off while the parent and local modes differ.
                        OnLayoutAssistanceModeChanged();
                    }
                }
            }
        }

        #region LayoutAssistanceMode Event

        /// <summary>
        /// Raised by local sets, effective flag flips and echoed parent changes, always with the
        /// current effective mode.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<LayoutAssistanceMode>>
            LayoutAssistanceModeChanged;

        /// <summary>
        /// Reads LayoutAssistanceMode at raise time rather than taking the new value as an
        /// argument.
        /// </summary>
        protected virtual void OnLayoutAssistanceModeChanged() {
            if (LayoutAssistanceModeChanged != null) {
                LayoutAssistanceModeChanged(this,
                                            new
                                            GenericEventArgs
                                            <LayoutAssistanceMode>(
                                            LayoutAssistanceMode));
            }
        }

        #endregion

        #region InheritsLayoutAssistanceMode Event

        /// <summary>
        /// Announces the new flag value, before any mode event the flip causes.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsLayoutAssistanceModeChanged;

        protected virtual void OnInheritsLayoutAssistanceModeChanged() {
            if (InheritsLayoutAssistanceModeChanged != null) {
                InheritsLayoutAssistanceModeChanged(this,
                                                    new
                                                    GenericEventArgs
                                                    <bool>(
                                                    InheritsLayoutAssistanceMode
                                                    ));
            }
        }

        #endregion

        public bool DisplayingOutlineNumbers {
            get {
                // Resolved per read from the ancestor chain; no copy of the parent's value is kept
                // here.
                if (ParentElement != null && InheritsDisplayingOutlineNumbers) {
                    return ((NMMapBase) ParentElement).
                        DisplayingOutlineNumbers;
                }
                return _DisplayingOutlineNumbers;
            }

            set {
                // Setting true on a map that inherits true from its parent still proceeds, making
                // true local so later parent changes no longer reach it.
                if (DisplayingOutlineNumbers.Equals(value) && !InheritsDisplayingOutlineNumbers) {
                    return;
                }

                // Labelled group for the whole change: dirty flag, flag clear, value and their
                // undo entries.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "DisplayingOutlineNumbers"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsDisplayingOutlineNumbers = false;

                    // undo
                    var oldValue = _DisplayingOutlineNumbers;
                    // Stores the prior local field for undo, which may differ from what readers
                    // saw if the map was inheriting.
                    UndoManager.Add(this,
                                    () => DisplayingOutlineNumbers
                                          = oldValue);

                    // With parent true, local false and inheriting, setting false raises false
                    // from the flag clear, and then false again here.
                    _DisplayingOutlineNumbers = value;

                    // raise event
                    OnDisplayingOutlineNumbersChanged();
                }
            }
        }


        /// <summary>
        /// Gets whether outline numbers are displayed.
        /// </summary>
        /// <value>Whether outline numbers are displayed.</value>
        public bool
            InternalDisplayingOutlineNumbers {
            // The local field alone; differs from DisplayingOutlineNumbers whenever a parent
            // supplies a different value.
            get { return _DisplayingOutlineNumbers; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// displaying outline numbers from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// displaying outline numbers; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsDisplayingOutlineNumbers {
            get { return _inheritDisplayingOutlineNumbers; }

            set {
                // An unchanged flag returns at once, without dirty marking or events.
                if (_inheritDisplayingOutlineNumbers.Equals(value)) {
                    return;
                }

                // Keeps the pre-flip effective value for the comparison after the flag changes.
                bool oldCachedValue;

                // Same label as the value setter for this property.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "DisplayingOutlineNumbers"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = DisplayingOutlineNumbers;

                    // undo
                    var oldValue = _inheritDisplayingOutlineNumbers;
                    // The undo action re-enters this setter, so undoing a flip runs the same
                    // checks and events.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsDisplayingOutlineNumbers =
                                    oldValue);

                    // local change
                    _inheritDisplayingOutlineNumbers = value;

                    // raise event
                    OnInheritsDisplayingOutlineNumbersChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(DisplayingOutlineNumbers)) {
                        // Parent false, local true: turning inheritance off moves the value from
                        // false to true, so this fires with true.
                        OnDisplayingOutlineNumbersChanged();
                    }
                }
            }
        }

        #region DisplayingOutlineNumbers Event

        /// <summary>
        /// Raised with the resolved value after local sets, effective flips and echoed parent
        /// changes.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            DisplayingOutlineNumbersChanged;

        /// <summary>
        /// The payload comes from the property at raise time, resolved through the parent when
        /// inheriting.
        /// </summary>
        protected virtual void OnDisplayingOutlineNumbersChanged() {
            if (DisplayingOutlineNumbersChanged != null) {
                DisplayingOutlineNumbersChanged(this,
                                                new
                                                GenericEventArgs
                                                <bool>(
                                                DisplayingOutlineNumbers));
            }
        }

        #endregion

        #region InheritsDisplayingOutlineNumbers Event

        /// <summary>
        /// Announces flag flips, before any display change they cause.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsDisplayingOutlineNumbersChanged;

        /// <summary>
        /// Passes the flag value read after the assignment.
        /// </summary>
        protected virtual void
            OnInheritsDisplayingOutlineNumbersChanged() {
            if (InheritsDisplayingOutlineNumbersChanged != null) {
                InheritsDisplayingOutlineNumbersChanged(this,
                                                        new
                                                        GenericEventArgs
                                                        <bool>(
                                                        InheritsDisplayingOutlineNumbers
                                                        ));
            }
        }

        #endregion

        public int OutlineNumbersToLevel {
            get {
                // Walks the chain like the other getters; a map constructed with inheriting false
                // returns its own field, 0 until set.
                if (ParentElement != null && InheritsOutlineNumbersToLevel) {
                    return ((NMMapBase) ParentElement).
                        OutlineNumbersToLevel;
                }
                return _OutlineNumbersToLevel;
            }

            set {
                // Pins a local copy even when the level is unchanged but inherited: parent 3,
                // inheriting child set to 3 ends with a local 3 and the flag false.
                if (OutlineNumbersToLevel.Equals(value) && !InheritsOutlineNumbersToLevel) {
                    return;
                }

                // One labelled group for the dirty flag, flag clear and new level.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "OutlineNumbersToLevel"))
                    ) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsOutlineNumbersToLevel = false;

                    // undo
                    var oldValue = _OutlineNumbersToLevel;
                    // Saves the old local level; undoing sets it back through this setter.
                    UndoManager.Add(this,
                                    () => OutlineNumbersToLevel
                                          = oldValue);

                    // Parent 3, old local 0, inheriting, set 2: the flag clear raises the event
                    // with 0, then this raises it with 2.
                    _OutlineNumbersToLevel = value;

                    // raise event
                    OnOutlineNumbersToLevelChanged();
                }
            }
        }


        /// <summary>
        /// Gets the level up to which outline numbers are shown.
        /// </summary>
        /// <value>The outline numbers level.</value>
        public int
            InternalOutlineNumbersToLevel {
            // The stored level regardless of inheritance; the field starts at 0 until assigned.
            get { return _OutlineNumbersToLevel; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the outline numbers level from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the outline numbers level; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsOutlineNumbersToLevel {
            get { return _inheritOutlineNumbersToLevel; }

            set {
                // Repeating the current flag value returns without side effects.
                if (_inheritOutlineNumbersToLevel.Equals(value)) {
                    return;
                }

                // Holds the effective level from before the flip.
                int oldCachedValue;

                // Same description text as the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "OutlineNumbersToLevel"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = OutlineNumbersToLevel;

                    // undo
                    var oldValue = _inheritOutlineNumbersToLevel;
                    // Undo goes through this setter, so it re-checks and re-raises as a normal
                    // flip would.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsOutlineNumbersToLevel =
                                    oldValue);

                    // local change
                    _inheritOutlineNumbersToLevel = value;

                    // raise event
                    OnInheritsOutlineNumbersToLevelChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(
                            OutlineNumbersToLevel)) {
                        // Turning inheritance on with parent 3 and local 0 moves the level from 0
                        // to 3, so the level event fires after the flag event.
                        OnOutlineNumbersToLevelChanged();
                    }
                }
            }
        }

        #region OutlineNumbersToLevel Event

        /// <summary>
        /// Payload is the effective level at raise time.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<int>>
            OutlineNumbersToLevelChanged;

        /// <summary>
        /// Unlike the spacing properties, this raise method sends no OnPropertyChanged
        /// notification.
        /// </summary>
        protected virtual void OnOutlineNumbersToLevelChanged() {
            if (OutlineNumbersToLevelChanged != null) {
                OutlineNumbersToLevelChanged(this,
                                             new
                                             GenericEventArgs<int>(
                                             OutlineNumbersToLevel));
            }
        }

        #endregion

        #region InheritsOutlineNumbersToLevel Event

        /// <summary>
        /// Raised on each real flip of the inherit flag.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsOutlineNumbersToLevelChanged;

        /// <summary>
        /// Sends the flag's current value after assignment.
        /// </summary>
        protected virtual void
            OnInheritsOutlineNumbersToLevelChanged() {
            if (InheritsOutlineNumbersToLevelChanged != null) {
                InheritsOutlineNumbersToLevelChanged(this,
                                                     new
                                                     GenericEventArgs
                                                     <bool>(
                                                     InheritsOutlineNumbersToLevel
                                                     ));
            }
        }

        #endregion

        public int FirstLevelSpacing {
            get {
                // Returns the parent's resolved spacing while inheriting and a parent exists;
                // otherwise the local spacing seeded from the first-level preference.
                if (ParentElement != null && InheritsFirstLevelSpacing) {
                    return ((NMMapBase) ParentElement).
                        FirstLevelSpacing;
                }
                return _FirstLevelSpacing;
            }

            set {
                // Also proceeds when the spacing equals the parent's but is inherited, turning it
                // into a local copy.
                if (FirstLevelSpacing.Equals(value) && !InheritsFirstLevelSpacing) {
                    return;
                }

                // Labelled group spanning the dirty flag, the flag clear and the spacing.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "FirstLevelSpacing"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsFirstLevelSpacing = false;

                    // undo
                    var oldValue = _FirstLevelSpacing;
                    // The old local spacing is captured before assignment; the undo action uses
                    // the public setter.
                    UndoManager.Add(this,
                                    () => FirstLevelSpacing
                                          = oldValue);

                    // Parent 20, local 10, inheriting, set 30: the flag clear raises the event
                    // with 10, then this raises it with 30.
                    _FirstLevelSpacing = value;

                    // raise event
                    OnFirstLevelSpacingChanged();
                }
            }
        }


        /// <summary>
        /// Gets the first level spacing.
        /// </summary>
        /// <value>The first level spacing.</value>
        public int
            InternalFirstLevelSpacing {
            // Local spacing only; the public getter may return the parent's value instead.
            get { return _FirstLevelSpacing; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// first level spacing from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// first level spacing; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsFirstLevelSpacing {
            get { return _inheritFirstLevelSpacing; }

            set {
                // An unchanged flag returns immediately, so no property-changed notification is
                // sent.
                if (_inheritFirstLevelSpacing.Equals(value)) {
                    return;
                }

                // Keeps the spacing readers saw before the flip.
                int oldCachedValue;

                // Shares its description text with the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "FirstLevelSpacing"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = FirstLevelSpacing;

                    // undo
                    var oldValue = _inheritFirstLevelSpacing;
                    // Undoing re-runs this setter with the old flag.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsFirstLevelSpacing =
                                    oldValue);

                    // local change
                    _inheritFirstLevelSpacing = value;

                    // raise event
                    OnInheritsFirstLevelSpacingChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(FirstLevelSpacing)) {
                        // Parent 20, local 10: turning inheritance off changes 20 to 10 and fires
                        // here; with both at 20, nothing fires beyond the flag event.
                        OnFirstLevelSpacingChanged();
                    }
                }
            }
        }

        #region FirstLevelSpacing Event

        /// <summary>
        /// Raised with the effective spacing, after the property-changed notification.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<int>>
            FirstLevelSpacingChanged;

        /// <summary>
        /// Sends a name-based property notification first, then the typed event; both see the same
        /// resolved value.
        /// </summary>
        protected virtual void OnFirstLevelSpacingChanged() {
            // Reached for local sets, effective flips and echoed parent changes alike, so
            // name-based observers miss none of them.
            OnPropertyChanged("FirstLevelSpacing");
            if (FirstLevelSpacingChanged != null) {
                FirstLevelSpacingChanged(this,
                                         new
                                         GenericEventArgs<int>(
                                         FirstLevelSpacing));
            }
        }

        #endregion

        #region InheritsFirstLevelSpacing Event

        /// <summary>
        /// Flag notification; it sends no property-changed call, unlike the spacing event.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsFirstLevelSpacingChanged;

        /// <summary>
        /// Payload is the flag read after assignment.
        /// </summary>
        protected virtual void OnInheritsFirstLevelSpacingChanged() {
            if (InheritsFirstLevelSpacingChanged != null) {
                InheritsFirstLevelSpacingChanged(this,
                                                 new
                                                 GenericEventArgs
                                                 <bool>(
                                                 InheritsFirstLevelSpacing
                                                 ));
            }
        }

        #endregion

        public int InterChildSpacing {
            get {
                // Resolves through inheriting ancestors on every read; nothing is cached.
                if (ParentElement != null && InheritsInterChildSpacing) {
                    return ((NMMapBase) ParentElement).
                        InterChildSpacing;
                }
                return _InterChildSpacing;
            }

            set {
                // Inherited and equal still counts as a change: the local copy is pinned and the
                // flag cleared.
                if (InterChildSpacing.Equals(value) && !InheritsInterChildSpacing) {
                    return;
                }

                // One labelled group for the whole change.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "InterChildSpacing"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsInterChildSpacing = false;

                    // undo
                    var oldValue = _InterChildSpacing;
                    // Stores the old local spacing, which is not necessarily what readers saw
                    // before the call.
                    UndoManager.Add(this,
                                    () => InterChildSpacing
                                          = oldValue);

                    // Parent 8, local 12, inheriting, set 8: the flag clear raises the event with
                    // 12, then this raises it with 8, ending where it began.
                    _InterChildSpacing = value;

                    // raise event
                    OnInterChildSpacingChanged();
                }
            }
        }


        /// <summary>
        /// Gets the spacing between children.
        /// </summary>
        /// <value>The spacing between children.</value>
        public int
            InternalInterChildSpacing {
            // The stored value, independent of parent and flag.
            get { return _InterChildSpacing; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the spacing between children from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the spacing between children; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsInterChildSpacing {
            get { return _inheritInterChildSpacing; }

            set {
                // Same-value assignments are ignored.
                if (_inheritInterChildSpacing.Equals(value)) {
                    return;
                }

                // Pre-flip effective spacing, compared after the flag changes.
                int oldCachedValue;

                // Label shared with the value setter for this property.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "InterChildSpacing"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = InterChildSpacing;

                    // undo
                    var oldValue = _inheritInterChildSpacing;
                    // Undo re-enters this setter and repeats its events as needed.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsInterChildSpacing =
                                    oldValue);

                    // local change
                    _inheritInterChildSpacing = value;

                    // raise event
                    OnInheritsInterChildSpacingChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(InterChildSpacing)) {
                        // Turning inheritance on with parent 8 and local 12 drops the value from
                        // 12 to 8 and fires here.
                        OnInterChildSpacingChanged();
                    }
                }
            }
        }

        #region InterChildSpacing Event

        /// <summary>
        /// Carries the resolved spacing after a property-changed notification.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<int>>
            InterChildSpacingChanged;

        /// <summary>
        /// Like the other spacing setting, notifies by property name before raising the typed
        /// event.
        /// </summary>
        protected virtual void OnInterChildSpacingChanged() {
            // Runs even when no typed listeners are attached, since it comes before the null
            // check.
            OnPropertyChanged("InterChildSpacing");
            if (InterChildSpacingChanged != null) {
                InterChildSpacingChanged(this,
                                         new
                                         GenericEventArgs<int>(
                                         InterChildSpacing));
            }
        }

        #endregion

        #region InheritsInterChildSpacing Event

        /// <summary>
        /// Notifies flag flips only.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsInterChildSpacingChanged;

        /// <summary>
        /// Sends the new flag value.
        /// </summary>
        protected virtual void OnInheritsInterChildSpacingChanged() {
            if (InheritsInterChildSpacingChanged != null) {
                InheritsInterChildSpacingChanged(this,
                                                 new
                                                 GenericEventArgs
                                                 <bool>(
                                                 InheritsInterChildSpacing
                                                 ));
            }
        }

        #endregion

        public int RepelDistance {
            get {
                // Takes the parent's resolved distance while inheriting; otherwise the local
                // distance seeded from the repel preference.
                if (ParentElement != null && InheritsRepelDistance) {
                    return ((NMMapBase) ParentElement).
                        RepelDistance;
                }
                return _RepelDistance;
            }

            set {
                // Also runs when the distance is inherited and unchanged, converting it to a local
                // value.
                if (RepelDistance.Equals(value) && !InheritsRepelDistance) {
                    return;
                }

                // Labelled group for dirty flag, flag clear and distance.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RepelDistance"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsRepelDistance = false;

                    // undo
                    var oldValue = _RepelDistance;
                    // Saves the old local distance for undo through the public setter.
                    UndoManager.Add(this,
                                    () => RepelDistance
                                          = oldValue);

                    // Parent 15, local 15, inheriting, set 20: the flag clear sees 15 before and
                    // after and stays quiet, so only this raise reports 20.
                    _RepelDistance = value;

                    // raise event
                    OnRepelDistanceChanged();
                }
            }
        }


        /// <summary>
        /// Gets the repel distance.
        /// </summary>
        /// <value>The repel distance.</value>
        public int
            InternalRepelDistance {
            // The local distance, whatever the flag says.
            get { return _RepelDistance; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the repel distance from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the repel distance; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsRepelDistance {
            get { return _inheritRepelDistance; }

            set {
                // Unchanged flag: return without recording anything.
                if (_inheritRepelDistance.Equals(value)) {
                    return;
                }

                // Effective distance before the flip.
                int oldCachedValue;

                // Uses the same label as the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RepelDistance"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = RepelDistance;

                    // undo
                    var oldValue = _inheritRepelDistance;
                    // The flag's old value is restored through this setter on undo.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsRepelDistance =
                                    oldValue);

                    // local change
                    _inheritRepelDistance = value;

                    // raise event
                    OnInheritsRepelDistanceChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(RepelDistance)) {
                        // Parent 15, local 8: switching inheritance either way moves the value, so
                        // the distance event fires.
                        OnRepelDistanceChanged();
                    }
                }
            }
        }

        #region RepelDistance Event

        /// <summary>
        /// Resolved distance, sent after the name-based notification.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<int>>
            RepelDistanceChanged;

        /// <summary>
        /// Property notification first, then the typed event.
        /// </summary>
        protected virtual void OnRepelDistanceChanged() {
            // Sent on every path that reaches this method, including echoed parent changes.
            OnPropertyChanged("RepelDistance");
            if (RepelDistanceChanged != null) {
                RepelDistanceChanged(this,
                                     new
                                     GenericEventArgs<int>(
                                     RepelDistance));
            }
        }

        #endregion

        #region InheritsRepelDistance Event

        /// <summary>
        /// Flag flip notification.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsRepelDistanceChanged;

        /// <summary>
        /// Payload is the flag after assignment.
        /// </summary>
        protected virtual void OnInheritsRepelDistanceChanged() {
            if (InheritsRepelDistanceChanged != null) {
                InheritsRepelDistanceChanged(this,
                                             new
                                             GenericEventArgs
                                             <bool>(
                                             InheritsRepelDistance
                                             ));
            }
        }

        #endregion

        public GraphicColoringMode GraphicColoringMode {
            get {
                // Returns the parent's resolved mode while inheriting with a parent set, else the
                // field seeded from the coloring preference.
                if (ParentElement != null &&
                    InheritsGraphicColoringMode) {
                    return ((NMMapBase) ParentElement).
                        GraphicColoringMode;
                }
                return _GraphicColoringMode;
            }

            set {
                // An inherited mode equal to the value still leads to a local copy and a cleared
                // flag.
                if (GraphicColoringMode.Equals(value)
                    && !InheritsGraphicColoringMode) {
                    return;
                }

                // Groups dirty flag, flag clear and mode under one description.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "GraphicColoringMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsGraphicColoringMode = false;

                    // undo
                    var oldValue = _GraphicColoringMode;
                    // Records the old local mode; undo goes back through the public setter.
                    UndoManager.Add(this,
                                    () => GraphicColoringMode
                                          = oldValue);

                    // When the old local mode differs from the parent's, the flag clear already
                    // raised one event; this raises a second with the new mode.
                    _GraphicColoringMode = value;

                    // raise event
                    OnGraphicColoringModeChanged();
                }
            }
        }


        /// <summary>
        /// Gets the graphic coloring mode.
        /// </summary>
        /// <value>The graphic coloring mode.</value>
        public GraphicColoringMode
            InternalGraphicColoringMode {
            // Stored mode, ignoring inheritance.
            get { return _GraphicColoringMode; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// graphic coloring mode from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// graphic coloring mode; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsGraphicColoringMode {
            get { return _inheritGraphicColoringMode; }

            set {
                // No-op when the flag already has this value.
                if (_inheritGraphicColoringMode.Equals(value)) {
                    return;
                }

                // Effective mode before the flip.
                GraphicColoringMode oldCachedValue;

                // Same label as the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "GraphicColoringMode"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = GraphicColoringMode;

                    // undo
                    var oldValue = _inheritGraphicColoringMode;
                    // Undo restores the flag through this setter.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsGraphicColoringMode =
                                    oldValue);

                    // local change
                    _inheritGraphicColoringMode = value;

                    // raise event
                    OnInheritsGraphicColoringModeChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(GraphicColoringMode)) {
                        // Fires only when the parent's and local modes differ, since only then
                        // does a flip change the effective mode.
                        OnGraphicColoringModeChanged();
                    }
                }
            }
        }

        #region GraphicColoringMode Event

        /// <summary>
        /// Carries the effective mode at raise time.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<GraphicColoringMode>>
            GraphicColoringModeChanged;

        /// <summary>
        /// No property-changed notification is sent for this setting.
        /// </summary>
        protected virtual void OnGraphicColoringModeChanged() {
            if (GraphicColoringModeChanged != null) {
                GraphicColoringModeChanged(this,
                                           new
                                           GenericEventArgs
                                           <GraphicColoringMode>(
                                           GraphicColoringMode));
            }
        }

        #endregion

        #region InheritsGraphicColoringMode Event

        /// <summary>
        /// Flag-change notification, ahead of any mode event.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsGraphicColoringModeChanged;

        /// <summary>
        /// Sends the flag value after assignment.
        /// </summary>
        protected virtual void OnInheritsGraphicColoringModeChanged() {
            if (InheritsGraphicColoringModeChanged != null) {
                InheritsGraphicColoringModeChanged(this,
                                                   new
                                                   GenericEventArgs
                                                   <bool>(
                                                   InheritsGraphicColoringMode
                                                   ));
            }
        }

        #endregion

        public float RainbowSaturation {
            get {
                // Returns the parent's resolved saturation while inheriting, else the local value
                // seeded from the preference.
                if (ParentElement != null && InheritsRainbowSaturation) {
                    return ((NMMapBase) ParentElement).
                        RainbowSaturation;
                }
                return _RainbowSaturation;
            }

            set {
                // Comparison is exact; an inherited equal value is still pinned locally.
                if (RainbowSaturation.Equals(value) && !InheritsRainbowSaturation) {
                    return;
                }

                // One labelled group covers dirty flag, flag clear and saturation.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RainbowSaturation"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsRainbowSaturation = false;

                    // undo
                    var oldValue = _RainbowSaturation;
                    // The old local saturation goes into the undo entry.
                    UndoManager.Add(this,
                                    () => RainbowSaturation
                                          = oldValue);

                    // Parent 0.5, local 0.8, inheriting, set 0.6: the flag clear raises 0.8, then
                    // this raises 0.6.
                    _RainbowSaturation = value;

                    // raise event
                    OnRainbowSaturationChanged();
                }
            }
        }


        /// <summary>
        /// Gets the rainbow saturation.
        /// </summary>
        /// <value>The rainbow saturation.</value>
        public float
            InternalRainbowSaturation {
            // The stored saturation, independent of parent and flag.
            get { return _RainbowSaturation; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// rainbow saturation from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// rainbow saturation; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsRainbowSaturation {
            get { return _inheritRainbowSaturation; }

            set {
                // Unchanged flag returns at once.
                if (_inheritRainbowSaturation.Equals(value)) {
                    return;
                }

                // Saturation seen before the flip.
                float oldCachedValue;

                // Label shared with the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RainbowSaturation"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = RainbowSaturation;

                    // undo
                    var oldValue = _inheritRainbowSaturation;
                    // Undo re-enters this setter with the old flag.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsRainbowSaturation =
                                    oldValue);

                    // local change
                    _inheritRainbowSaturation = value;

                    // raise event
                    OnInheritsRainbowSaturationChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(RainbowSaturation)) {
                        // Parent 0.5 and local 0.8 differ, so turning inheritance on fires here
                        // with 0.5.
                        OnRainbowSaturationChanged();
                    }
                }
            }
        }

        #region RainbowSaturation Event

        /// <summary>
        /// Effective saturation at raise time.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<float>>
            RainbowSaturationChanged;

        /// <summary>
        /// Reads RainbowSaturation when raised; no property-changed call.
        /// </summary>
        protected virtual void OnRainbowSaturationChanged() {
            if (RainbowSaturationChanged != null) {
                RainbowSaturationChanged(this,
                                         new
                                         GenericEventArgs<float>(
                                         RainbowSaturation));
            }
        }

        #endregion

        #region InheritsRainbowSaturation Event

        /// <summary>
        /// Flag flip notification.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsRainbowSaturationChanged;

        /// <summary>
        /// Sends the flag's new value.
        /// </summary>
        protected virtual void OnInheritsRainbowSaturationChanged() {
            if (InheritsRainbowSaturationChanged != null) {
                InheritsRainbowSaturationChanged(this,
                                                 new
                                                 GenericEventArgs
                                                 <bool>(
                                                 InheritsRainbowSaturation
                                                 ));
            }
        }

        #endregion

        public float RainbowAngle {
            get {
                // Resolves through inheriting ancestors; with no parent the local angle is used.
                if (ParentElement != null && InheritsRainbowAngle) {
                    return ((NMMapBase) ParentElement).
                        RainbowAngle;
                }
                return _RainbowAngle;
            }

            set {
                // Exact float comparison; an inherited equal angle still becomes a local copy.
                if (RainbowAngle.Equals(value) && !InheritsRainbowAngle) {
                    return;
                }

                // Labelled group for dirty flag, flag clear and angle.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RainbowAngle"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsRainbowAngle = false;

                    // undo
                    var oldValue = _RainbowAngle;
                    // Old local angle captured for undo.
                    UndoManager.Add(this,
                                    () => RainbowAngle
                                          = oldValue);

                    // Parent 30, local 45, inheriting, set 30: events report 45 from the flag
                    // clear, then 30 here.
                    _RainbowAngle = value;

                    // raise event
                    OnRainbowAngleChanged();
                }
            }
        }


        /// <summary>
        /// Gets the rainbow angle.
        /// </summary>
        /// <value>The rainbow angle.</value>
        public float
            InternalRainbowAngle {
            // The stored angle alone.
            get { return _RainbowAngle; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the rainbow angle from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the rainbow angle; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsRainbowAngle {
            get { return _inheritRainbowAngle; }

            set {
                // An unchanged flag does nothing.
                if (_inheritRainbowAngle.Equals(value)) {
                    return;
                }

                // Angle readers saw before the flip.
                float oldCachedValue;

                // Same description as the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "RainbowAngle"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = RainbowAngle;

                    // undo
                    var oldValue = _inheritRainbowAngle;
                    // Undo restores the flag through this setter.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsRainbowAngle =
                                    oldValue);

                    // local change
                    _inheritRainbowAngle = value;

                    // raise event
                    OnInheritsRainbowAngleChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(RainbowAngle)) {
                        // Parent 30 and local 45 differ, so a flip in either direction fires here.
                        OnRainbowAngleChanged();
                    }
                }
            }
        }

        #region RainbowAngle Event

        /// <summary>
        /// Carries the effective angle.
        /// </summary>
        public event
            EventHandler<GenericEventArgs<float>>
            RainbowAngleChanged;

        /// <summary>
        /// Reads RainbowAngle at raise time; no property-changed call.
        /// </summary>
        protected virtual void OnRainbowAngleChanged() {
            if (RainbowAngleChanged != null) {
                RainbowAngleChanged(this,
                                    new
                                    GenericEventArgs<float>(
                                    RainbowAngle));
            }
        }

        #endregion

        #region InheritsRainbowAngle Event

        /// <summary>
        /// Flag flip notification.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsRainbowAngleChanged;

        /// <summary>
        /// Sends the flag's value after assignment.
        /// </summary>
        protected virtual void OnInheritsRainbowAngleChanged() {
            if (InheritsRainbowAngleChanged != null) {
                InheritsRainbowAngleChanged(this,
                                            new
                                            GenericEventArgs
                                            <bool>(
                                            InheritsRainbowAngle
                                            ));
            }
        }

        #endregion

        public System.Drawing.Color DefaultStrokeColor {
            get {
                // Parent's resolved stroke color while inheriting, else the local color seeded
                // from the line color preference.
                if (ParentElement != null && InheritsDefaultStrokeColor) {
                    return ((NMMapBase) ParentElement).
                        DefaultStrokeColor;
                }
                return _DefaultStrokeColor;
            }

            set {
                // An inherited color equal by Color.Equals is still copied locally and the flag
                // cleared.
                if (DefaultStrokeColor.Equals(value) && !InheritsDefaultStrokeColor) {
                    return;
                }

                // Labelled group for dirty flag, flag clear and color.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "DefaultStrokeColor"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsDefaultStrokeColor = false;

                    // undo
                    var oldValue = _DefaultStrokeColor;
                    // Old local color saved for undo through the public setter.
                    UndoManager.Add(this,
                                    () => DefaultStrokeColor
                                          = oldValue);

                    // If the old local color differs from the parent's, the flag clear already
                    // raised the event once; this raises it again with the new color.
                    _DefaultStrokeColor = value;

                    // raise event
                    OnDefaultStrokeColorChanged();
                }
            }
        }


        /// <summary>
        /// Gets the default stroke color.
        /// </summary>
        /// <value>The default stroke color.</value>
        public System.Drawing.Color
            InternalDefaultStrokeColor {
            // The stored color, independent of inheritance.
            get { return _DefaultStrokeColor; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the default stroke color from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the default stroke color; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsDefaultStrokeColor {
            get { return _inheritDefaultStrokeColor; }

            set {
                // An unchanged flag returns immediately.
                if (_inheritDefaultStrokeColor.Equals(value)) {
                    return;
                }

                // Color readers saw before the flip.
                System.Drawing.Color oldCachedValue;

                // Same label as the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX, "DefaultStrokeColor"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = DefaultStrokeColor;

                    // undo
                    var oldValue = _inheritDefaultStrokeColor;
                    // Undo restores the flag via this setter.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsDefaultStrokeColor =
                                    oldValue);

                    // local change
                    _inheritDefaultStrokeColor = value;

                    // raise event
                    OnInheritsDefaultStrokeColorChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(DefaultStrokeColor)) {
                        // Fires only if Color.Equals reports a difference, so a named color and an
                        // equal-ARGB unnamed one still trigger it.
                        OnDefaultStrokeColorChanged();
                    }
                }
            }
        }

        #region DefaultStrokeColor Event

        /// <summary>
        /// Carries the effective stroke color.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<System.Drawing.Color>>
            DefaultStrokeColorChanged;

        /// <summary>
        /// Reads DefaultStrokeColor when raised; no property-changed call.
        /// </summary>
        protected virtual void OnDefaultStrokeColorChanged() {
            if (DefaultStrokeColorChanged != null) {
                DefaultStrokeColorChanged(this,
                                          new
                                          GenericEventArgs
                                          <
                                          System.Drawing.Color>(
                                          DefaultStrokeColor));
            }
        }

        #endregion

        #region InheritsDefaultStrokeColor Event

        /// <summary>
        /// Flag flip notification.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsDefaultStrokeColorChanged;

        /// <summary>
        /// Sends the flag after assignment.
        /// </summary>
        protected virtual void OnInheritsDefaultStrokeColorChanged() {
            if (InheritsDefaultStrokeColorChanged != null) {
                InheritsDefaultStrokeColorChanged(this,
                                                  new
                                                  GenericEventArgs
                                                  <bool>(
                                                  InheritsDefaultStrokeColor
                                                  ));
            }
        }

        #endregion

        /// <summary>
        /// Parent's resolved fill color while inheriting, else the local color seeded from the fill
        /// color preference.
        /// </summary>
        public System.Drawing.Color DefaultFillColor {
            get {
                // Resolved per read, so a fill color change on the topmost map reaches all
                // inheriting descendants without copying.
                if (ParentElement != null && InheritsDefaultFillColor) {
                    return ((NMMapBase) ParentElement).
                        DefaultFillColor;
                }
                return _DefaultFillColor;
            }

            set {
                // Inherited and equal still proceeds, pinning the fill color locally.
                if (DefaultFillColor.Equals(value) && !InheritsDefaultFillColor) {
                    return;
                }

                // The label text is DefaultGraphicColor, the same as the inherit setter below, so
                // both steps share one description.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "DefaultGraphicColor"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // this property can not be inherited
                    InheritsDefaultFillColor = false;

                    // undo
                    var oldValue = _DefaultFillColor;
                    // Saves the old local fill color for undo.
                    UndoManager.Add(this,
                                    () => DefaultFillColor
                                          = oldValue);

                    // Parent blue, local white, inheriting, set red: the flag clear raises white,
                    // then this raises red.
                    _DefaultFillColor = value;

                    // raise event
                    OnDefaultFillColorChanged();
                }
            }
        }


        /// <summary>
        /// Gets the default fill color.
        /// </summary>
        /// <value>The default fill color.</value>
        public System.Drawing.Color
            InternalDefaultFillColor {
            // The stored fill color regardless of flag and parent.
            get { return _DefaultFillColor; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object inherits
        /// the default fill color from its parent map.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this object inherits
        /// the default fill color; otherwise, <c>false</c>.
        /// </value>
        public bool InheritsDefaultFillColor {
            get { return _inheritDefaultFillColor; }

            set {
                // Unchanged flag: nothing recorded, no events.
                if (_inheritDefaultFillColor.Equals(value)) {
                    return;
                }

                // Fill color readers saw before the flip.
                System.Drawing.Color oldCachedValue;

                // Shares the DefaultGraphicColor label with the value setter.
                using (UndoManager.BeginGroup(
                    this,
                    String.Format(MsgStr.ChangeX,
                                  "DefaultGraphicColor"))) {
                    // mark map as dirty
                    IsDirty = true;

                    // cache the current value and
                    // will only raise the event
                    // below if it has changed.
                    oldCachedValue = DefaultFillColor;

                    // undo
                    var oldValue = _inheritDefaultFillColor;
                    // Undo re-enters this setter with the old flag.
                    UndoManager.Add(this,
                                    () =>
                                    InheritsDefaultFillColor =
                                    oldValue);

                    // local change
                    _inheritDefaultFillColor = value;

                    // raise event
                    OnInheritsDefaultFillColorChanged();

                    // raise change event if the value has changed
                    if (!oldCachedValue.Equals(DefaultFillColor)) {
                        // With parent blue and local white, turning inheritance on changes white
                        // to blue and fires here.
                        OnDefaultFillColorChanged();
                    }
                }
            }
        }

        #region DefaultFillColor Event

        /// <summary>
        /// Carries the effective fill color; inheriting children echo it through
        /// pmap_DefaultGraphicColorChanged.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<System.Drawing.Color>>
            DefaultFillColorChanged;

        /// <summary>
        /// Reads DefaultFillColor at raise time; no property-changed call.
        /// </summary>
        protected virtual void OnDefaultFillColorChanged() {
            if (DefaultFillColorChanged != null) {
                DefaultFillColorChanged(this,
                                        new
                                        GenericEventArgs
                                        <System.Drawing.Color>(
                                        DefaultFillColor));
            }
        }

        #endregion

        #region InheritsDefaultFillColor Event

        /// <summary>
        /// Flag flip notification.
        /// </summary>
        public event
            EventHandler
            <GenericEventArgs<bool>>
            InheritsDefaultFillColorChanged;

        /// <summary>
        /// Sends the flag's value after assignment.
        /// </summary>
        protected virtual void OnInheritsDefaultFillColorChanged() {
            if (InheritsDefaultFillColorChanged != null) {
                InheritsDefaultFillColorChanged(this,
                                                new
                                                GenericEventArgs
                                                <bool>(
                                                InheritsDefaultFillColor
                                                ));
            }
        }

        #endregion

        #endregion
    }
}
