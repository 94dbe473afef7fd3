using System.Xml.Linq;
using System.Windows.Media;

using MineTro.Extensibility;

namespace MineTro.Data
{
    public class LineStyle : Style
    {
        private const string DEFAULT_ID = "LineStyle";

        internal LineStyle() : this(DEFAULT_ID)
        {
        }

        internal LineStyle(string id) : base(id)
        {
        }

        internal LineStyle(XElement xe) : base(xe)
        {
        }

        public static AttachedProperty StrokeColorProperty;
        public NMColor StrokeColor
        {
            get { return GetStyleProperty<NMColor>(StrokeColorProperty); }
            set { SetStyleProperty<NMColor>(StrokeColorProperty, value); }
        }

        public static AttachedProperty DrawsStrokeProperty;
        public bool DrawsStroke
        {
            get { return GetStyleProperty<bool>(DrawsStrokeProperty); }
            set { SetStyleProperty<bool>(DrawsStrokeProperty, value); }
        }

        static AttachedProperty StrokeWidthProperty;
        public double StrokeWidth
        {
            get { return GetStyleProperty<double>(StrokeWidthProperty); }
            set { SetStyleProperty<double>(StrokeWidthProperty, value); }
        }

        static AttachedProperty StrokeDashStyleProperty;
        public DashStyle StrokeDashStyle
        {
            get { return GetStyleProperty<DashStyle>(StrokeDashStyleProperty); }
            set { SetStyleProperty<DashStyle>(StrokeDashStyleProperty, value); }
        }

        public override Style CreateThemeStyle()
        {
            var result = Clone() as LineStyle;
            result.StrokeColor = StrokeColor;
            result.StrokeDashStyle = StrokeDashStyle;
            result.StrokeWidth = StrokeWidth;
            result.DrawsStroke = DrawsStroke;
            return result;
        }

        internal void CopyStyleFrom(LineStyle source)
        {
            StrokeColor = source.StrokeColor;
            StrokeDashStyle = source.StrokeDashStyle;
            StrokeWidth = source.StrokeWidth;
            DrawsStroke = source.DrawsStroke;
        }

        static LineStyle()
        {
            StrokeColorProperty = AttachedProperty.RegisterProperty("StrokeColor", "Line Styles", typeof(NMColor), new AttachedPropertyMetadata(new NMColor(Colors.Black)));
            DrawsStrokeProperty = AttachedProperty.RegisterProperty("DrawsStroke", "Line Styles", typeof(bool), new AttachedPropertyMetadata(true));
            StrokeWidthProperty = AttachedProperty.RegisterProperty("StrokeWidth", "Line Styles", typeof(double), new AttachedPropertyMetadata(1.0));
            StrokeDashStyleProperty = AttachedProperty.RegisterProperty("StrokeDashStyle", "Line Styles", typeof(DashStyle), new AttachedPropertyMetadata(DashStyle.Pattern0));
        }
    }
}
