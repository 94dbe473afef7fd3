/*
 * A canvas that plays repeated strikes. A light ball walks a random curved path near the centre,
 * leaving one trailing particle per step and a burst of particles at the end. Positions are
 * fractions of the canvas size. Loaded starts a random Timeout, then GenerateNewStrike builds the
 * node list and Strike handles one node. Ease completions on the light ball call Strike again
 * until _Step passes the last node; Strike then schedules the next strike or, after Stop or
 * Terminate, a decay before Stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Artefact.Animation;
using MineTro.Wpf.Controls;
using MineTro.Wpf.FlexibleLine;

class ParticleFlowCanvas : XCanvas, ILayerAnimation
{

	public bool IsTerminating;
	public bool IsStopping;

	private bool _IsRunning;
	private bool _IsColorDodgeLayer;

	public bool IsRunning
	{
		get { return _IsRunning;}
		set {  _IsRunning = value;}
	}



	/// <summary>
	/// Strike divides this by 1000, so the light ball eases between nodes in 0.05 per step.
	/// </summary>
	private double _Period = 50;			// Time in milliseconds the light ball takes per step

	/// <summary>
	/// GenerateNewStrike makes path length × 550 nodes; a path of length 1.2 gives 660 steps.
	/// </summary>
	private double _BallLifeTime = 550;		// Steps per unit of path length
	private int _BallCount = 30;			// How many ball to spawn
	
	/// <summary>
	/// Used twice: as seconds before Stopped is raised (×1000 for Timeout), and as a particle's
	/// fade time per unit of travelled distance.
	/// </summary>
	private double _DecayTime = 25;			// Total decay time
	private double _MinDelay = 5;			// Minimum random delay between strikes
	private double _MaxDelay = 15;			// Maximum random delay between strikes


	private List<FlowNode> _Arcs = new List<FlowNode>();	// List of arcs to step through
	private List<Particle> _EnergyBalls = new List<Particle>();
	/// <summary>
	/// _IsLastArc compares this against _Arcs.Count.
	/// </summary>
	private int _Step;						// Current arc step
	private Particle _LightBall;

	public ParticleFlowCanvas()
	{
		ClipToBounds = true;
		base.Background = Brushes.Transparent;

		Loaded += this.EnergyBallLayer_Loaded;

		// At this point IsRunning is still false, so the light ball stays white at size 15. ZOrder
		// 999 sorts it last in OnRender, so it is drawn on top.
		_LightBall = this.RandomEnergyBall(15);
		_LightBall.Opacity = 0.9;
		_LightBall.Brush = Brushes.White;
		_LightBall.ZOrder = 999;
		_EnergyBalls.Add(_LightBall);

		CompositionTarget.Rendering += this.CompositionTarget_Rendering;
		Unloaded += (s, e) => CompositionTarget.Rendering -= this.CompositionTarget_Rendering;
	}

	void CompositionTarget_Rendering(object sender, EventArgs e)
	{
		// The light ball is always in the list, so the canvas only redraws each frame while other
		// particles are alive.
		if (_EnergyBalls.Count > 1)
			this.InvalidateVisual();
	}

	protected override void OnRender(System.Windows.Media.DrawingContext dc)
	{
		base.OnRender(dc);
		var ordered = this._EnergyBalls.OrderBy(ee => ee.ZOrder);
		var w = this.ActualWidth;
		var h = this.ActualHeight;
		foreach (var item in ordered)
		{
			// Maps fractions to pixels and centres the shape. For example, width 800, X 0.5 and
			// Size 10 give an offset of 395, so the centre lands at 400.
			dc.PushTransform(new TranslateTransform(
				w * item.X - item.Size/2,
				h * item.Y - item.Size/2));
			dc.DrawGeometry(item.Fill, null, item.Shape);
			dc.Pop();
		}
	}



	static Random r = new Random();
	Particle RandomEnergyBall(double scale = double.NaN)
	{
		
		// With no scale given, the size is random from 3 up to 10.
		if (double.IsNaN(scale))
			scale = 3 + r.NextDouble() * 7;

		EllipseGeometry geo = new EllipseGeometry(new Rect(0,0,scale,scale));
		geo.Freeze();

		var eb = new Particle(geo);
		eb.Size = scale;

		// While running, each new particle takes the next hue, 2 degrees on, and the light ball
		// takes the same color. The hue wraps after 360, for example 362 becomes 2.
		if (IsRunning)
		{
			var color = HSVColor.FromHsv(_ColorHue, 100, 100);
			eb.Brush = new SolidColorBrush(color.ToColor());

			_ColorHue += 2;

			_LightBall.Brush = new SolidColorBrush(color.ToColor());
			if (_ColorHue > 360)
			{
				_ColorHue -= 360;

			}
		}

		

		return eb;
	}



	private void EnergyBallLayer_Loaded(object sender, RoutedEventArgs e)
	{
		// Removing before adding stops a second subscription when the control is loaded again
		// after Unloaded.
		CompositionTarget.Rendering -= this.CompositionTarget_Rendering;
		CompositionTarget.Rendering += this.CompositionTarget_Rendering;
		// Only the first load starts the strike cycle.
		if (_Started)
			return;
		_Started = true;
		// Start the episode random delay
		Timeout lightningDelay = new Timeout(1000 * (r.NextDouble() * (_MaxDelay - _MinDelay) + _MinDelay), true);

		lightningDelay.Complete += this.Delay_Complete;
	}

	void Strike()
	{
		// The strike is finished once _Step has passed every node. This is also true before the
		// first strike, when both values are 0.
		if (_IsLastArc)
		{
			if (IsTerminating || IsStopping)
			{
				// Waits so the remaining particles can fade before Stopped fires.
				Timeout decayDelay = new Timeout(_DecayTime * 1000, true);
				decayDelay.Complete += this.Decay_Complete;
				return;
			}

			// Start the next random delay
			Timeout lightningDelay = new Timeout(1000 * (r.NextDouble() * (_MaxDelay - _MinDelay) + _MinDelay), true);
			lightningDelay.Complete += this.Step_Complete;
			return;
		}

		var strike = _Arcs[_Step];

		// Terminate turns the current node into a full burst and jumps _Step to the last node, so
		// the light ball fades out after this step.
		if (IsTerminating)
		{
			strike.Segments = GenerateNewArcs(strike.Origin);
			_Step = _Arcs.Count - 1;
		}

		//生成分支
		foreach (var item in strike.Segments)
		{
			double time = _DecayTime;
			double delay = 0.3;
			var ball = RandomEnergyBall();
			this._EnergyBalls.Add(ball);

			ball.X = item.Start.X;
			ball.Y = item.Start.Y;
			// Fade time = segment length × a random 1–1.5 × 25. For example, length 0.2 and factor
			// 1.2 give 6.
			time = (item.End - item.Start).Length * (1 + r.NextDouble() * 0.5) * time;
			ball.Opacity = 0.7 + 0.3 * r.NextDouble() ;
			// Fading starts after 0.3. When it completes, the particle is removed from the list,
			// so OnRender stops drawing it.
			ArtefactAnimator.AddEase(ball, Particle.OpacityProperty, 0, delay, null, time - delay).OnComplete((eo, overflow) => this._EnergyBalls.Remove(ball));
			ArtefactAnimator.AddEase(ball, Particle.XProperty, item.End.X, time, null);
			ArtefactAnimator.AddEase(ball, Particle.YProperty, item.End.Y, time, null);
		}

		double duration = _Period / 1000;

		// Completing the X ease calls Strike for the next node. On the final node the opacity fade
		// calls Strike instead, which then finds _IsLastArc true.
		if (_Step < _Arcs.Count - 1)
		{
			var destoption = _Arcs[_Step + 1];
			EaseObject eoBall = ArtefactAnimator.AddEase(_LightBall, Particle.XProperty, destoption.Origin.X, duration, null);
			eoBall.Complete += this.eoBall_Complete;
			ArtefactAnimator.AddEase(_LightBall, Particle.YProperty, destoption.Origin.Y, duration, null);
		}
		else
		{
			EaseObject eb = ArtefactAnimator.AddEase(_LightBall, Particle.OpacityProperty, 0, duration, null, 0);
			eb.Complete += this.eb_Complete;
		}

		// The completion handlers run Strike again with this incremented value.
		_Step++;
	}


	private FlowSegment[] GenerateNewArcs(Point start)
	{
		// Each of the _BallCount segments points in a random direction and has a length of 0.05 to
		// 0.25.
		FlowSegment[] arcs = new FlowSegment[_BallCount];

		for (int i = 0; i < _BallCount; i++)
		{
			// Make an arc
			double angle = Math.PI * 2.0 * r.NextDouble();
			double length = 0.05 + r.NextDouble() * 0.2;

			arcs[i] = new FlowSegment
			{
				Start = start,
				End = new Point(start.X + Math.Cos(angle) * length, start.Y + Math.Sin(angle) * length)
			};

		}
		return arcs;

	}

	void GenerateNewStrike()
	{
		this._Arcs.Clear();
		_Step = 0;

		Point startPoint;
		PathGeometry start = this.GeneratePathGeometry(out startPoint);
		PathFigure startPath = start.Figures[0];
		int length = (int)(FlexibleLineHelper.GetPathFigureLength(startPath) * _BallLifeTime);
		Point lp = startPoint;

		for (int i = 0; i < length; i++)
		{
			Point p0, p1;
			// p0 is the point on the path and p1 is the tangent there.
			start.GetPointAtFractionLength(i *1.0 / length, out p0, out p1);

			var v = p0 - lp;
			if (v.Length > 0.05)
			{
				System.Diagnostics.Debugger.Break();
			}

			// Atan only covers −π/2..π/2, so a tangent that points left is turned by π to get its
			// true direction.
			double angle = Math.Atan(p1.Y / p1.X);

			if (p1.X < 0)
				angle -= Math.PI;

			// Adding π points the branch backward along the path, then tilts it by up to π/3
			// either side.
			double branchingangle = angle + Math.PI + r.NextDouble() * (r.NextDouble() > 0.5 ?
				Math.PI / 3 : -Math.PI / 3);

			double branchlength = 0.05 + r.NextDouble() * 0.2;

			this._Arcs.Add(new FlowNode
			{
				Origin = p0,
				Segments = new[]{new FlowSegment{Start = p0,
					End = new Point(p0.X + Math.Cos(branchingangle) * branchlength, p0.Y + Math.Sin(branchingangle) * branchlength)}}
			});
			lp = p0;
		}
		// The final node spawns a radial burst instead of a single trailing branch.
		var lastArc = _Arcs[length -1];
		var branches = GenerateNewArcs(lastArc.Origin);
		lastArc.Segments = branches;

		// Moves the light ball back to the start and restores the opacity that the last strike
		// faded to 0.
		this._LightBall.X = _Arcs[0].Origin.X;
		this._LightBall.Y = _Arcs[0].Origin.Y;
		this._LightBall.Opacity = 0.9;
	}

	Point[] _PossibleTrunkPoints = new[] { new Point(0.5, 0.5) };


	PathGeometry GeneratePathGeometry(out Point startPoint1)
	{
		double speed = 0.45;
		// A path has 3 or 4 Bézier segments.
		int arcqty = 3 + r.Next(2);

		// Define start point
		Point current = _PossibleTrunkPoints[r.Next(_PossibleTrunkPoints.Count())];

		var pathfig = new PathFigure();

		// RandomBranchStart moves current by ref, so the points form a random walk from (0.5,
		// 0.5).
		pathfig.StartPoint = startPoint1 = this.RandomBranchStart(speed, ref current);

		Point start = startPoint1;


		List<BezierSegment> segments = new List<BezierSegment>();

		for (int i = 0; i < arcqty; i++)
		{
			var end = this.RandomBranchStart(speed, ref current);

			var ps = start;

			var pre = i <= 1 ? null : (Point?)segments[i - 2].Point3;
			// An end point within 0.3 of the previous point is discarded and retried. current has
			// already moved, so the walk continues from the rejected point.
			if (!IsFarEnough(end, ps, pre))
			{
				--i;
				continue;
			}
			segments.Add(new BezierSegment(end, end, end, true));
			start = end;
		}

		FlexibleLineHelper.RecalculateLine(segments, pathfig.StartPoint);

		pathfig.Segments = new PathSegmentCollection(segments);

		return new PathGeometry(new[] { pathfig });
	}

	bool IsFarEnough(Point point, Point lasts, Point? former)
	{
		double dumin =0.3;
		if ((point - lasts).Length < dumin)
			return false;

		return true;

	}

	static double NormalizeAngle(double degree)
	{
		

		// A single wrap: for example, 7 becomes about 0.717 and −1 becomes about 5.28.
		if (degree > 2 * Math.PI)
			degree -= 2 * Math.PI;

		if (degree < 0)
			degree += 2 * Math.PI;

		return degree;
	}

	private Point RandomBranchStart(double speed,ref Point lastPoint)
	{
		// Each axis shifts by a random amount in [−speed, speed].
		return new Point (RandomSign() * r.NextDouble() * speed + lastPoint.X, RandomSign() * r.NextDouble() * speed + lastPoint.Y);
	}

	private double RandomSign()
	{
		return r.NextDouble() > 0.5 ? 1 : -1;
	}

	/// <summary>
	/// Stop the Lightning
	/// </summary>
	public void Stop()
	{
		// If no strike is in progress, Stopped fires at once. Otherwise Strike sees the flag at
		// the end and schedules the decay.
		IsStopping = true;
		if (_IsLastArc)
			MineTro.ExtensionMethods.RaiseEvent(this.Stopped, this, EventArgs.Empty);
	}

	/// <summary>
	/// Terminate the Lightning
	/// </summary>
	public void Terminate()
	{
		// Unlike Stop, this also cuts the current strike short in Strike.
		IsTerminating = true;
		if (_IsLastArc)
			MineTro.ExtensionMethods.RaiseEvent(this.Stopped, this, EventArgs.Empty);
	}

	#region Events

	/// <summary>
	/// Occurs when animation has been stopped and is done playing.
	/// </summary>
	public event EventHandler Stopped;
	public bool IsColorDodgeLayer
	{
		get
		{
			return _IsColorDodgeLayer;
		}
		set
		{
			_IsColorDodgeLayer = value;
		}
	}

	public UIElement LayerElement
	{
		get { return this; }
	}

	public bool UseFadeInOut
	{
		get { return false;}
	}

	#endregion

	#region Event Handlers


	void Delay_Complete(Timeout e)
	{

		this.GenerateNewStrike();
		this.Strike();
	}
	bool _Started = false;

	bool _IsLastArc
	{
		get
		{
			return _Arcs.Count <= _Step;
		}
	}



	void Decay_Complete(Timeout e)
	{
		MineTro.ExtensionMethods.RaiseEvent(this.Stopped, this, EventArgs.Empty);
	}

	/// <summary>
	/// After Stop or Terminate no new strike starts; Strike's decay path raises Stopped instead.
	/// </summary>
	void Step_Complete(Timeout e)
	{
		if (IsTerminating || IsStopping)
			return;

		this.GenerateNewStrike();
		this.Strike();
	}

	#endregion



	private void eb_Complete(EaseObject eo, double overflow)
	{
		Strike();
	}

	void eoBall_Complete(EaseObject arg1, double arg2)
	{
		this.Strike();
	}

	/// <summary>
	/// A straight move in canvas fractions, used for particle travel.
	/// </summary>
	class FlowSegment
	{
		private Point _start;
		private Point _end;

		public Point Start
		{
			get { return _start; }
			set{ _start = value;}
		}

		public Point End
		{
			get { return _end; }
			set{ _end = value;}
		}

	}

	/// <summary>
	/// A node on the light ball's path and the segments whose particles spawn there.
	/// </summary>
	class FlowNode
	{
		private Point _origin;

		public Point Origin
		{
			get { return _origin; }
			set{ _origin = value;}
		}

		FlowSegment[] _segments;

		public FlowSegment[] Segments
		{
			get { return _segments; }
			set { _segments = value; }
		}

	}

	/// <summary>
	/// Hue in degrees, read by RandomEnergyBall.
	/// </summary>
	private int _ColorHue;
}
