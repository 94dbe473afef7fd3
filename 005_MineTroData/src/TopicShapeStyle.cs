namespace MineTro.Data {
    using System;
    using System.Linq;

    using MineTro.Data.Styles;
    using MineTro.Extensibility;
    using MineTro.Utils;
    using System.Xml.Linq;

    public class TopicShapeStyle : Style {
        internal TopicShapeStyle() : this(global::PayloadLoader.LookupString(2274)) { }

        internal TopicShapeStyle(string baseStyle) : base(baseStyle) { }

        internal TopicShapeStyle(XElement root) : base(root) {}

        public ShapeType ShapeType {
            get { return GetStyleProperty<ShapeType>(ShapeTypeProperty); }
            set {
                if(value == ShapeType.Default) {
                    RemoveValue(ShapeTypeProperty);
                    return;
                }
                SetStyleProperty(ShapeTypeProperty, value);
            }
        }

        private static AttachedProperty ShapeTypeProperty;


        public Styles.CornerStyle[] CornerStyles {
            get {
                Styles.CornerStyle[] styles = GetStyleProperty<Styles.CornerStyle[]>(CornerStylesProperty);
                if (null != styles && styles.Length == 4) {
                    return styles;
                }
                Styles.CornerStyle[] result = new Styles.CornerStyle[4];
                result[0] = new Styles.CornerStyle();
                result[1] = new Styles.CornerStyle();
                result[2] = new Styles.CornerStyle();
                result[3] = new Styles.CornerStyle();
                return result;
            }

            set {
                SetStyleProperty(CornerStylesProperty, value);
            }
        }

        private static AttachedProperty CornerStylesProperty;


        public double CornerAmount {
            get { return GetStyleProperty<double>(CornerAmountProperty); }
            set { SetStyleProperty(CornerAmountProperty, value); }
        }

        internal static AttachedProperty CornerAmountProperty;

        static TopicShapeStyle() {
            ShapeTypeProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13999), global::PayloadLoader.LookupString(7350), typeof(ShapeType), new AttachedPropertyMetadata(ShapeType.Rectangle));
            CornerStylesProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14001), global::PayloadLoader.LookupString(14020), typeof(Styles.CornerStyle[]));
            CornerAmountProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14026), global::PayloadLoader.LookupString(14911), typeof(double), new AttachedPropertyMetadata(5.0));
            CloudSeedIndexProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14929), global::PayloadLoader.LookupString(14950), typeof (int), new AttachedPropertyMetadata (0, delegate(object sender, AttachedPropertyChangedEventArgs args) { ((TopicShapeStyle) sender).CloudSeedChanged.RaiseEvent(sender, EventArgs.Empty); }));
            FlexibleLineProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14041), global::PayloadLoader.LookupString(15472), typeof(FlexibleLineStyle), new AttachedPropertyMetadata());
        }

        internal override void ClearCache() {
            base.ClearCache();
            if (TopicNodeView != null) {
                TopicNodeView.TopicNodeStyle.FillStyle.ClearCache();
            }
        }

        protected override void OnPropertyChanged(AttachedProperty property) {
            base.OnPropertyChanged(property);
            if (property == CornerAmountProperty) {
                CornerAmountChanged.RaiseEvent(this, EventArgs.Empty);
            } else if (property == CornerStylesProperty) {
                CornerStyleChanged.RaiseEvent(this, EventArgs.Empty);
            } else if (property == ShapeTypeProperty) {
           
                    if( this.TopicNodeView != null){
						this.TopicNodeView.TopicNodeStyle.FillStyle.ClearCache();
                    }
				
				
				ShapeTypeChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        public event EventHandler CornerStyleChanged;

        public event EventHandler CornerAmountChanged;

        public event EventHandler ShapeTypeChanged;

        public override Style CreateThemeStyle() {
            TopicShapeStyle cloned = (Clone() as TopicShapeStyle);
            cloned.ShapeType = ShapeType;
            cloned.CornerAmount = CornerAmount;
            cloned.CornerStyles = CloneCornerStyles();
            cloned.CloudSeedIndex = CloudSeedIndex;
            return cloned;
        }

        public event EventHandler CloudSeedChanged;

        public int CloudSeedIndex {
            get { return GetValue<int>(CloudSeedIndexProperty); }
            set { SetValue(CloudSeedIndexProperty, value); }
        }

        private static AttachedProperty CloudSeedIndexProperty;

        public FlexibleLineStyle FlexibleLine {
            get { return GetEnclosedStyle<FlexibleLineStyle>(FlexibleLineProperty, true); }
            set { SetEnclosedStyle(FlexibleLineProperty, value); }
        }

        private static AttachedProperty FlexibleLineProperty;

        private Styles.CornerStyle[] CloneCornerStyles() {
            Styles.CornerStyle[] styles = CornerStyles;
            return styles.Select(x => x.Clone()).ToArray();
        }

	    internal void CopyFrom( TopicShapeStyle tss )
	    {
            int tempCloudSeed = tss.CloudSeedIndex;
            CloudSeedIndex = tempCloudSeed;
            double tempCornerAmount = tss.CornerAmount;
		    CornerAmount = tempCornerAmount;
		    CornerStyles = tss.CloneCornerStyles();
		    FlexibleLine.CopyFrom(tss.FlexibleLine);
		    ShapeType = tss.ShapeType;
	    }
    }
}
