/*
 * Lays out a topic's rich text along a curved connection line: the topic text is parsed into
 * paragraphs, and each paragraph is split into as many lines as needed, each line following an
 * offset copy of the curve. Bind parses the text and subscribes to topic changes, and
 * SetCurveFigure supplies the curve; both must run before any layout is read, since parsing reads
 * the node's style and shape model and layout starts from the curve. Text and curve changes only
 * mark the model invalid and raise ModelChanged. Reading TextInfomation, LableAreaGeometryPolygons
 * or LabelAreaGeometry while invalid runs Calculate, which builds a new plan, lets PlanText
 * handlers cancel it, and then derives the hit polygons and the closed area between the curve and
 * the outermost text line.
 */
namespace MineTro.Gui.Controls.FlexibleLine
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.TextFormatting;
	using System.Xml.Linq;
	using MineTro.Data;
	using MineTro.Gui.Controls.RichTextRender;
	using MineTro.Gui.ViewModel.Shapes;
	using MineTro.Utils;
	using MineTro.Wpf;
	using MineTro.Wpf.FlexibleLine;

	using Polygon = MineTro.Utils.Polygon;

	public class FlexibleLabelModel : IDisposable, IAutomaticColorResolver
	{
		/// <summary>
		/// Paragraphs produced by RichTextParser from the topic text; OnTopicTextChanged clears and
		/// refills it, and CalculateTextPlan walks it from last to first.
		/// </summary>
		private readonly List<NMRichTextParagraph> m_runList = new List<NMRichTextParagraph>();

		/// <summary>
		/// Line layouts the parser fills alongside the paragraphs; it is cleared together with
		/// m_runList.
		/// </summary>
		private readonly List<LineLayout> m_runs = new List<LineLayout>();

		/// <summary>
		/// Layout result per paragraph; in each array index 0 lies on the innermost curve and the
		/// last index on the outermost, and the paragraph's text begins in the last entry.
		/// </summary>
		private Dictionary<NMRichTextParagraph, TextLayoutPlan[]> m_textInfomation =
			new Dictionary<NMRichTextParagraph, TextLayoutPlan[]>();

		/// <summary>
		/// Gap added between stacked lines and paragraphs; doubled it gives the fallback area width
		/// of 10, and tripled it the flattening tolerance of 15 in GetPolygons.
		/// </summary>
		private static readonly double m_paddingHeight = 5.0;

		/// <summary>
		/// Fraction of the smallest font size or image height by which each text curve is shifted
		/// off its base curve.
		/// </summary>
		public static readonly double TextRotateCenterInPercent = 0.3;

		/// <summary>
		/// Only its left and right sides are used, by GetTextAreaWidth.
		/// </summary>
		public static readonly Thickness ContentMargin = new Thickness(5);

		private readonly FlowDirection m_flowDirection;

		private ITopicShapeModel m_shapeModel;

		private TopicNode m_topicNode;

		private PathFigure m_curveFigure;

		private Polygon[] m_lableAreaGeometryPolygons;

		private PathGeometry m_labelAreaGeometry;

		private EventHandler m_modelChanged;

		private EventHandler m_textChanged;

		private EventHandler<PlanTextEventArg> m_planText;

		/// <summary>
		/// Set false by every text or curve change; the lazy getters and Calculate check it.
		/// </summary>
		private bool m_isValid;

		private FontFamily m_fontFamily;

		private double m_fontSize;

		private FontWeight m_fontWeight;

		private FontStyle m_fontStyle;

		private double m_textWidthWithoutWrap;

		/// <summary>
		/// Version passed with the last curve, stored unchanged for callers to compare.
		/// </summary>
		private long m_currentLineVersion;

		public FlexibleLabelModel(FlowDirection flowDirection)
		{
			m_flowDirection = flowDirection;
		}

		public FontFamily FontFamily
		{
			get { return m_fontFamily; }
			set { m_fontFamily = value; }
		}

		public double FontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public FontWeight FontWeight
		{
			get { return m_fontWeight; }
			set { m_fontWeight = value; }
		}

		public FontStyle FontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		public ITopicShapeModel ShapeModel
		{
			get { return m_shapeModel; }
		}

		public List<NMRichTextParagraph> Paragraph
		{
			get { return m_runList; }
		}

		internal List<LineLayout> Runs
		{
			get { return m_runs; }
		}

		public TopicNode TopicNode
		{
			get { return m_topicNode; }
		}


		/// <summary>
		/// The setter replaces the plan without touching m_isValid, so while invalid the next read
		/// recalculates and overwrites it.
		/// </summary>
		public Dictionary<NMRichTextParagraph, TextLayoutPlan[]> TextInfomation
		{
			get
			{
				if (!m_isValid)
				{
					Calculate();
				}
				return m_textInfomation;
			}
			set { m_textInfomation = value; }
		}

		public PathFigure CurveFigure
		{
			get { return m_curveFigure; }
		}

		public Polygon[] LableAreaGeometryPolygons
		{
			get
			{
				if (!m_isValid)
				{
					Calculate();
				}
				return m_lableAreaGeometryPolygons;
			}
		}

		public PathGeometry LabelAreaGeometry
		{
			get
			{
				if (!m_isValid)
				{
					Calculate();
				}
				return m_labelAreaGeometry;
			}
		}

		public double TextWidthWithoutWrap
		{
			get { return m_textWidthWithoutWrap; }
			private set { m_textWidthWithoutWrap = value; }
		}

		public event EventHandler ModelChanged
		{
			add { m_modelChanged += value; }
			remove { m_modelChanged -= value; }
		}

		public event EventHandler TextChanged
		{
			add { m_textChanged += value; }
			remove { m_textChanged -= value; }
		}

		public event EventHandler<PlanTextEventArg> PlanText
		{
			add { m_planText += value; }
			remove { m_planText -= value; }
		}

		public bool IsValid
		{
			get { return m_isValid; }
		}

		public long CurrentLineVersion
		{
			get { return m_currentLineVersion; }
			private set { m_currentLineVersion = value; }
		}


		/// <summary>
		/// The shape model and node must be set before OnTopicTextChanged, because
		/// GetDefaultProperties reads the node's text style and the shape model's brush. The
		/// subscription is undone only in Dispose.
		/// </summary>
		internal void Bind(ITopicShapeModel nShapeModel, TopicNode nTopicNode)
		{
			m_shapeModel = nShapeModel;
			m_topicNode = nTopicNode;
			OnTopicTextChanged();

			nTopicNode.Topic.PropertyChanged += OnTopicPropertyChanged;
		}

		public void SetCurveFigure(PathFigure figure, long version)
		{
			CurrentLineVersion = version;
			m_curveFigure = figure;
			InvalidateLabelModel();
		}

		/// <summary>
		/// Only marks the layout stale and raises ModelChanged; the work is deferred to the next
		/// Calculate.
		/// </summary>
		private void InvalidateLabelModel()
		{
			m_isValid = false;

			m_modelChanged.RaiseEvent(this, EventArgs.Empty);
		}

		private void OnTopicTextChanged()
		{
			m_runList.Clear();
			m_runs.Clear();

			var textProperty = GetDefaultProperties();

			// A null NMText is passed to the parser as an empty node sequence.
			RichTextParser.Parse(
				m_topicNode.Topic.NMText == null ? new XNode[0] : m_topicNode.Topic.NMText.Nodes(), textProperty, null, m_runList,
				m_runs, m_topicNode.Map, this, m_flowDirection, false, false);

			var textFormatter = TextFormatter.Create();

			// Measures each paragraph with a 300000 width limit so it is not wrapped, keeping the
			// widest result.
			TextWidthWithoutWrap = 0;
			foreach (NMRichTextParagraph paragraph in m_runList)
			{
				ParagraphTextSource r = new ParagraphTextSource(paragraph);
				using (var tline = textFormatter.FormatLine(r, 0, 300000, paragraph.ParagraphProperties, null))
				{
					TextWidthWithoutWrap =
						Math.Max(TextWidthWithoutWrap, tline.WidthIncludingTrailingWhitespace);
				}
			}
		}

		/// <summary>
		/// Returns true at once when already valid, and otherwise runs the body once. It returns
		/// false only when a PlanText handler cancels; then the previous plan is restored, the
		/// model stays invalid and the geometry fields keep their old values.
		/// </summary>
		public bool Calculate()
		{
			while (!m_isValid)
			{
				Dictionary<NMRichTextParagraph, TextLayoutPlan[]> oldTextInfomation = m_textInfomation;
				m_textInfomation = CalculateTextPlan();
				var planTextEventArg = new PlanTextEventArg()
				{
					NewPlan = m_textInfomation,
					OldPlan = oldTextInfomation
				};

				m_planText.RaiseEvent(this, planTextEventArg);
				if (planTextEventArg.IsCanceled)
				{
					m_textInfomation = oldTextInfomation;
					m_isValid = false;
					break;
				}

				m_lableAreaGeometryPolygons = GetPolygons();
				// The first paragraph is laid out last and its last plan sits farthest from the
				// curve, so offsetting that plan's base curve by its height gives the outer edge
				// of the whole label.
				if (!m_textInfomation.IsEmpty())
				{
					TextLayoutPlan lastLine =
						m_textInfomation[Paragraph.First()].Last();
					PathFigure areaCurve = FlexibleLineHelper.CreateOffsetCurve(lastLine.BaseCurve, lastLine.Height, 0);
					m_labelAreaGeometry = CreateLabelAreaGeometry(m_curveFigure, areaCurve);
				}
				else
				{
					// With no planned paragraphs the area falls back to a band offset 10 units
					// from the curve.
					m_labelAreaGeometry = CreateLabelAreaGeometry(
						m_curveFigure,
						FlexibleLineHelper.CreateOffsetCurve(m_curveFigure, m_paddingHeight*2, 0));
				}


				m_isValid = true;
			}

			return m_isValid;
		}

		/// <summary>
		/// Builds one closed outline: forward along the curve, back along the offset curve from its
		/// end to its start, then back to the curve's start. The curve's own segments are added as
		/// they are, while the offset curve's segments are cast to LineSegment, so the offset curve
		/// must consist only of line segments.
		/// </summary>
		private PathGeometry CreateLabelAreaGeometry(PathFigure curve, PathFigure offsetCurve)
		{
			PathFigure figure = new PathFigure();
			figure.IsClosed = true;
			PathFigure areaFigure = figure;
			areaFigure.StartPoint = curve.StartPoint;
			foreach (PathSegment pathSegment in curve.Segments)
			{
				areaFigure.Segments.Add(pathSegment);
			}

			for (int i = offsetCurve.Segments.Count - 1; i >= 0; i--)
			{
				areaFigure.Segments.Add(new LineSegment(((LineSegment) offsetCurve.Segments[i]).Point, true));
			}

			areaFigure.Segments.Add(new LineSegment(offsetCurve.StartPoint, true));
			areaFigure.Segments.Add(new LineSegment(areaFigure.StartPoint, true));
			return new PathGeometry
			{
				Figures = new PathFigureCollection(new[]
				{
					areaFigure
				})
			};
		}

		/// <summary>
		/// Paragraphs are processed from last to first, each starting on the curve left by the one
		/// before, so the last paragraph lies on the connection line and the first lies farthest
		/// out.
		/// </summary>
		private Dictionary<NMRichTextParagraph, TextLayoutPlan[]> CalculateTextPlan()
		{
			Dictionary<NMRichTextParagraph, TextLayoutPlan[]> result =
				new Dictionary<NMRichTextParagraph, TextLayoutPlan[]>();

			TextFormatter textFormatter = TextFormatter.Create();

			PathFigure curve = m_curveFigure;

			for (int i = m_runList.Count - 1; i >= 0; i--)
			{
				NMRichTextParagraph textParagraph = m_runList[i];

				ParagraphTextSource flexTextSource = new ParagraphTextSource(textParagraph);

				double height;
				double width;
				using (TextLine textLine = textFormatter.FormatLine(flexTextSource, 0, 300000,
					textParagraph.ParagraphProperties, null))
				{
					width = textLine.WidthIncludingTrailingWhitespace;

					height = textLine.TextHeight;
				}
			

				TextLayoutPlan[] textLayoutPlans;
				// An empty paragraph still gets one plan with a fixed height of 20 and an empty
				// text curve, so it reserves a line of space.
				if (width == 0)
				{
					TextLayoutPlan oneLinePlan = new TextLayoutPlan()
					{
						StartTextPosition = 0,
						TextParagraph = textParagraph,
						TextCurve = new PathFigure(),
						TextAreaLength = 0,
						Height = 20,
						BaseCurve = curve,
						LineLength = FlexibleLineHelper.GetPathFigureLength(curve)
					};
					textLayoutPlans = new[] { oneLinePlan };
				}
				else
				{
					// The line count is the unwrapped width over the usable width, rounded up:
					// width 250 on a curve of length 110 gives 250/100, so 3 lines.
					double width1 = GetTextAreaWidth(FlexibleLineHelper.GetPathFigureLength(curve));
					var lineCount = (int) Math.Ceiling(width/width1);
					CreateTextLayoutPlans(flexTextSource, lineCount, curve, height, out textLayoutPlans);

				
				}

				result.Add(textParagraph, textLayoutPlans);


				// The next paragraph starts on the outermost line of this one, offset by that
				// line's height plus the 5-unit gap.
				curve = FlexibleLineHelper.CreateOffsetCurve(textLayoutPlans[textLayoutPlans.Length - 1].BaseCurve,
					textLayoutPlans[textLayoutPlans.Length - 1].Height + m_paddingHeight, 0);
			}
			textFormatter.Dispose();
			return result;
		}


		/// <summary>
		/// Retries the layout, changing the line count by the estimator's result: +1 when text is
		/// left over, -1 when lines are left empty. Starting at 3, a result of 1 gives 4 lines and
		/// a following 0 ends with 4. At most number+1 tries are made; when they run out or the
		/// count would reach zero, the last array built is kept.
		/// </summary>
		private void CreateTextLayoutPlans(ParagraphTextSource flexTextSource, int number, PathFigure curve, double height,
			out TextLayoutPlan[] textLayoutPlans)
		{
			int attempt = 0;
			int myNumber = number;

			int j;
			do
			{
				textLayoutPlans = new TextLayoutPlan[myNumber];
				// Only the first line gets a base curve here; the estimator stacks the others on
				// it.
				textLayoutPlans[0] = new TextLayoutPlan()
				{
					TextParagraph = flexTextSource.TextParagraph,
					BaseCurve = curve,
					StartTextPosition = 0,
					Height = height
				};


				for (int i = 1; i < myNumber; i++)
				{
					textLayoutPlans[i] = new TextLayoutPlan()
					{
						TextParagraph = flexTextSource.TextParagraph,
						StartTextPosition = 0,
						Height = height
					};
				}
				j = EstimateModifiedTextLayoutPlans(0, flexTextSource, textLayoutPlans, 0);
				if (j == 0)
				{
					return;
				}
				myNumber += j;
				if (myNumber <= 0)
				{
					return;
				}
				attempt++;
			} while (attempt <= number);
		}


		/// <summary>
		/// Returns 0 when the text fits the plans, 1 when text remains after the innermost line,
		/// and -1 when the text ends before the innermost line even in the retry pass.
		/// </summary>
		private int EstimateModifiedTextLayoutPlans(int currentPos, ParagraphTextSource flexTextSource,
			TextLayoutPlan[] estimateModifedTextLayoutPlans, int count)
		{
			// Stacks each plan after currentPos on the previous plan's base curve, offset by that
			// plan's height plus the gap, so a changed height moves every line beyond it.
			for (int i = currentPos + 1; i < estimateModifedTextLayoutPlans.Length; i++)
			{
				TextLayoutPlan currentTextLayoutPlan = estimateModifedTextLayoutPlans[i];
				PathFigure noOffsetCurve =
					FlexibleLineHelper.CreateOffsetCurve(
						estimateModifedTextLayoutPlans[i - 1].BaseCurve,
						estimateModifedTextLayoutPlans[i - 1].Height + m_paddingHeight, 0);
				currentTextLayoutPlan.BaseCurve = noOffsetCurve;
			}

			// Every text curve is shifted by the same amount; a smallest font size of 12 gives 12
			// × 0.3 = 3.6.
			double estimateOffset = EstimateTextOffset(flexTextSource.TextParagraph.TextRunList);

			foreach (TextLayoutPlan plan in estimateModifedTextLayoutPlans)
			{
				plan.TextCurve = FlexibleLineHelper.CreateOffsetCurve(plan.BaseCurve, estimateOffset, 0);
			}

			int length = 0;
			TextFormatter textFormatter = TextFormatter.Create();
			bool recalc = false;
			TextLineBreak lineBreak = null;
			// Fills lines from the outermost plan inward: each line starts where the next-higher
			// index ended, and the previous TextLineBreak is carried over.
			for (int i = estimateModifedTextLayoutPlans.Length - 1; i >= currentPos; i--)
			{
				// In the retry pass every line is measured against the innermost base curve's
				// length instead of its own text curve.
				if (recalc)
				{
					estimateModifedTextLayoutPlans[i].LineLength =
						FlexibleLineHelper.GetPathFigureLength(estimateModifedTextLayoutPlans[0].BaseCurve);
				}
				else
				{
					estimateModifedTextLayoutPlans[i].LineLength =
						FlexibleLineHelper.GetPathFigureLength(estimateModifedTextLayoutPlans[i].TextCurve);
				}
				double estimateTextAreaLength = Math.Max(1, GetTextAreaWidth(estimateModifedTextLayoutPlans[i].LineLength));
				using (TextLine textLine = textFormatter.FormatLine(flexTextSource,
					estimateModifedTextLayoutPlans[i].StartTextPosition,
					estimateTextAreaLength, flexTextSource.TextParagraph.ParagraphProperties, lineBreak))
				{
					// When the formatted height differs from the plan, the height is stored and a
					// nested call re-stacks and reformats the lines from here outward; the
					// outermost line is exempt and nesting stops at depth 2.
					if ((textLine.TextHeight != estimateModifedTextLayoutPlans[i].Height) &&
					    i < estimateModifedTextLayoutPlans.Length - 1 && count < 2)
					{
						estimateModifedTextLayoutPlans[i].Height = textLine.TextHeight;
						EstimateModifiedTextLayoutPlans(i, flexTextSource, estimateModifedTextLayoutPlans, count + 1);
					}
					else
					{
						estimateModifedTextLayoutPlans[i].TextAreaLength = textLine.WidthIncludingTrailingWhitespace;
						if (i > 0)
						{
							estimateModifedTextLayoutPlans[i - 1].StartTextPosition =
								estimateModifedTextLayoutPlans[i].StartTextPosition + textLine.Length;
						}
					}

					length = estimateModifedTextLayoutPlans[i].StartTextPosition + textLine.Length;

					// Reaching one position past the paragraph's text length before the innermost
					// line means the remaining lines would be empty. The first time, the pass
					// restarts from the outermost line with no carried break; the second time the
					// method returns -1.
					if ((i > 0) && (length >= flexTextSource.TextParagraph.TextLength + 1))
					{
						if (recalc)
						{
							textLine.Dispose();
							textFormatter.Dispose();
							return -1;
						}
						recalc = true;
						length -= estimateModifedTextLayoutPlans[i].StartTextPosition + textLine.Length;
						// Setting i to Length makes the loop's decrement resume at the last index.
						i = estimateModifedTextLayoutPlans.Length;
						lineBreak = null;
						continue;
					}

					lineBreak = textLine.GetTextLineBreak();
				}
			}

			textFormatter.Dispose();
			// length now holds the end position of the line at currentPos.
			if (length >= flexTextSource.TextParagraph.TextLength)
			{
				return 0;
			}

			return 1;
		}

		/// <summary>
		/// maxSize ends up as the smallest em size of any text run or height of any embedded image;
		/// runs of 12 and 16 give 3.6, and with neither present the offset is 0.
		/// </summary>
		public double EstimateTextOffset(IEnumerable<object> runList)
		{
			double maxSize = double.MaxValue;
			foreach (object o in runList)
			{
				var textRun = o as global::TextRun;
				if (textRun != null)
				{
					double size = textRun.TextRunProperties.FontRenderingEmSize;
					if (size < maxSize)
					{
						maxSize = size;
					}
				}
				if (o is EmbeddedImage)
				{
					double height = ((EmbeddedImage) o).ComputeBoundingBox(false, true).Height;
					if (height < maxSize)
					{
						maxSize = height;
					}
				}
			}

			if (maxSize == double.MaxValue)
			{
				return 0;
			}
			return maxSize*TextRotateCenterInPercent;
		}

		private void OnTopicPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the property whose name matches this resource string triggers a rebuild;
			// TextChanged is raised before ModelChanged.
			if (e.PropertyName == ResourceStrings.GetDecodedString(30874))
			{
				m_isValid = false;
				OnTopicTextChanged();
				m_textChanged.RaiseEvent(this, EventArgs.Empty);
				InvalidateLabelModel();
			}
		}

		/// <summary>
		/// Flattens the curve with an absolute tolerance of 15 and asks for boxes as tall as the
		/// summed heights of all planned lines; the gaps between lines are not counted.
		/// </summary>
		private Polygon[] GetPolygons()
		{
			PathFigure nocurve =
				m_curveFigure.GetFlattenedPathFigure(m_paddingHeight*3, ToleranceType.Absolute);
			double length = m_textInfomation == null ? m_paddingHeight*2 : m_textInfomation.Sum(e => e.Value.Sum(p => p.Height));

			return FlexibleLineHelper.GetPolygonBoxesForFigure(nocurve, length);
		}

		/// <summary>
		/// Reads the stored plan without recalculating, so it can reflect a stale layout; true only
		/// for exactly one paragraph with exactly one line.
		/// </summary>
		public bool IsSingleLine()
		{
			if (m_textInfomation == null)
			{
				return false;
			}
			if (m_textInfomation.Count == 1)
			{
				var p = m_textInfomation.First();
				return p.Value.Length == 1;
			}
			return false;
		}


		/// <summary>
		/// Subtracts the left and right content margins, 10 in total, and clamps to 1: 110 gives
		/// 100 and 8 gives 1.
		/// </summary>
		public static double GetTextAreaWidth(double pathLenth)
		{
			Thickness padding = ContentMargin;
			double margin = padding.Left + ContentMargin.Right;
			double width = pathLenth - margin;
			return Math.Max(1, width);
		}

		/// <summary>
		/// Besides building the run properties, this overwrites the public font properties from the
		/// node's text style; a font size of 0 becomes 12.
		/// </summary>
		private GenericTextRunProperties GetDefaultProperties()
		{
			FontFamily = m_topicNode.View.TopicNodeStyle.TextStyle.CurrentFontFamily;
			FontSize = m_topicNode.View.TopicNodeStyle.TextStyle.FontSize == 0
				? 12
				: m_topicNode.View.TopicNodeStyle.TextStyle.FontSize;
			FontWeight = m_topicNode.View.TopicNodeStyle.TextStyle.FontWeight;
			FontStyle = m_topicNode.View.TopicNodeStyle.TextStyle.FontStyle;

			var fontfamily = new Typeface(FontFamily, FontStyle, FontWeight,FontStretches.Normal);


			return new GenericTextRunProperties(fontfamily, FontSize, 0, null, ShapeModel.AutomaticTextBrush, null, BaselineAlignment.Baseline, System.Threading.Thread.CurrentThread.CurrentCulture);
		}

		/// <summary>
		/// Assumes Bind has run, since m_topicNode is dereferenced.
		/// </summary>
		public void Dispose()
		{
			m_topicNode.Topic.PropertyChanged -= OnTopicPropertyChanged;
		}

		/// <summary>
		/// The model passes itself to RichTextParser.Parse, and this answers with the same brush
		/// used for default runs.
		/// </summary>
		public Brush GetAutomaticColor()
		{
			return ShapeModel.AutomaticTextBrush;
		}

		/// <summary>
		/// Unlike a topic text change, this raises no TextChanged, only ModelChanged.
		/// </summary>
		internal void Refresh()
		{
			OnTopicTextChanged();

			InvalidateLabelModel();
		}
	}
}
