using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using MineTro.Controller;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Wpf;

namespace MineTro.Gui
{
	/// <summary>
	/// The shape command bindings.
	/// </summary>
	public partial class NMShapeCommandBindings
	{
		#region Shadow commands

		/// <summary>
		/// Sets the shadow color of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetShadowColor( object sender, ExecutedRoutedEventArgs e )
		{
			var newColor = ( NMColor )CommandTool.GetParameter( e );

			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.First() ) )
			{
				TopicNode topicNode;

				foreach ( var node in this.SelectedTopicNodes )
				{
					topicNode = node;
					topicNode.View.TopicNodeStyle.EffectStyle.Shadow.Color = newColor;
				}
			}
		}

		/// <summary>
		/// Reports whether the shadow color can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryShadowColor( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty() && this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow;
			if( e.CanExecute )
			{
				CommandTool.SetValue( e, this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.Color );
				CommandTool.SetUndoSource( e, this.SelectedTopicNodes.First().UndoManager );
			}
		}

		/// <summary>
		/// Sets the shadow offset of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetShadowOffset( object sender, ExecutedRoutedEventArgs e )
		{
			var newParameter = ( Point )CommandTool.GetParameter( e );

			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.First() ) )
			{
				TopicNode topicNode;

				foreach ( var node in this.SelectedTopicNodes )
				{
					topicNode = node;
					topicNode.View.TopicNodeStyle.EffectStyle.Shadow.XOffset = newParameter.X;
					topicNode.View.TopicNodeStyle.EffectStyle.Shadow.YOffset = newParameter.Y;
				}
			}
		}

		/// <summary>
		/// Reports whether the shadow offset can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryShadowOffset( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty() && this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow;
			if( e.CanExecute )
			{
				var topicNode = this.SelectedTopicNodes.First();
				var newParameter = new Point( topicNode.View.TopicNodeStyle.EffectStyle.Shadow.XOffset, topicNode.View.TopicNodeStyle.EffectStyle.Shadow.YOffset );
				CommandTool.SetValue( e, newParameter );
				CommandTool.SetUndoSource( e, this.SelectedTopicNodes.First().UndoManager );
			}
		}
		#endregion

		#region Reflection commands

		/// <summary>
		/// Turns the reflection of the selected topics on or off.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetReflectionVisibility( object sender, ExecutedRoutedEventArgs e )
		{
			var candidateTopics = this.SelectedTopicNodes.Where( IsNotBoundaryThird );
			var newCheckValue = CommandTool.GetParameter( e ) as bool? ?? !this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;

			using ( UndoManager.BeginGroup( candidateTopics.Where( IsNotBoundaryFourth ).First() ) )
			{
				foreach ( var node in candidateTopics )
				{
					node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection = newCheckValue;
				}
			}
		}

		/// <summary>
		/// Gets the selected topics to which the reflection settings apply.
		/// </summary>
		/// <returns>The matching selected topics.</returns>
		private IEnumerable<TopicNode> GetVisibleNodes()
		{
			return this.SelectedTopicNodes.Where( IsNotBoundaryNorRectangle );
		}

		/// <summary>
		/// Reports whether the reflection can be switched and whether it is on.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryReflectionChecked( object sender, CanExecuteRoutedEventArgs e )
		{
			var selectedEffectEditedTopics = GetVisibleNodes();

			e.CanExecute = !selectedEffectEditedTopics.IsEmpty();
			if( e.CanExecute )
			{
				CommandTool.SetValue( e, selectedEffectEditedTopics.First().View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection );
				CommandTool.SetIsChecked( e, selectedEffectEditedTopics.First().View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection );
			}
		}

		/// <summary>
		/// Turns the reflection off for the selected topics that have it.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void ToggleReflection( object sender, ExecutedRoutedEventArgs e )
		{
			var reflectedTopics = this.GetVisibleNodes().Where( ReflectionEnabledFirst );

			using ( UndoManager.BeginGroup( reflectedTopics.First() ) )
			{
				const bool drawReflection = false;
				foreach ( var node in reflectedTopics )
				{
					node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection = drawReflection;
				}
			}
		}

		/// <summary>
		/// Reports whether any selected topic has a reflection.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryReflectionEnabled( object sender, CanExecuteRoutedEventArgs e )
		{
			var selectedEffectEditedTopics = GetVisibleNodes().Where( ReflectionEnabledSecond );
			e.CanExecute = !selectedEffectEditedTopics.IsEmpty();
		}

		/// <summary>
		/// Sets the reflection height of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetReflectionHeight( object sender, ExecutedRoutedEventArgs e )
		{
			var reflectedTopics = this.GetVisibleNodes().Where( ReflectionEnabledThird );
			var height = ( double )CommandTool.GetParameter( e );

			using ( UndoManager.BeginGroup( reflectedTopics.First() ) )
			{
				foreach ( var node in reflectedTopics )
				{
					node.View.TopicNodeStyle.EffectStyle.Reflection.Height = height / 100;
				}
			}
		}

		/// <summary>
		/// Reports whether the reflection height can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryReflectionHeight( object sender, CanExecuteRoutedEventArgs e )
		{
			var selectedLinedTopicNode = this.GetVisibleNodes().Where( ReflectionEnabledFourth );
			e.CanExecute = !selectedLinedTopicNode.IsEmpty();
			if( e.CanExecute )
			{
				CommandTool.SetValue( e, selectedLinedTopicNode.First().View.TopicNodeStyle.EffectStyle.Reflection.Height * 100 );
				CommandTool.SetUndoSource( e, selectedLinedTopicNode.First().UndoManager );
			}
		}

		/// <summary>
		/// Sets the reflection offset of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetReflectionOffset( object sender, ExecutedRoutedEventArgs e )
		{
			var reflectedTopics = this.GetVisibleNodes().Where( ReflectionEnabledFifth );
			var offset = ( double )CommandTool.GetParameter( e );

			using ( UndoManager.BeginGroup( reflectedTopics.First() ) )
			{
				foreach ( var node in reflectedTopics )
				{
					node.View.TopicNodeStyle.EffectStyle.Reflection.Offset = offset;
				}
			}
		}

		/// <summary>
		/// Reports whether the reflection offset can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryReflectionOffset( object sender, CanExecuteRoutedEventArgs e )
		{
			var linedTopicNodes = this.GetVisibleNodes().Where( ReflectionEnabledSixth );
			e.CanExecute = !linedTopicNodes.IsEmpty();
			if( e.CanExecute )
			{
				CommandTool.SetValue( e, linedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Reflection.Offset );
				CommandTool.SetUndoSource( e, linedTopicNodes.First().UndoManager );
			}
		}

		/// <summary>
		/// Sets the reflection opacity of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetReflectionOpacity( object sender, ExecutedRoutedEventArgs e )
		{
			var reflectedTopics = this.GetVisibleNodes().Where( ReflectionEnabledSeventh );
			var opacity = ( double )CommandTool.GetParameter( e );

			using ( UndoManager.BeginGroup( reflectedTopics.First() ) )
			{
				foreach ( var node in reflectedTopics )
				{
					node.View.TopicNodeStyle.EffectStyle.Reflection.Opacity = opacity / 100;
				}
			}
		}

		/// <summary>
		/// Reports whether the reflection opacity can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryReflectionOpacity( object sender, CanExecuteRoutedEventArgs e )
		{
			var effectEditedTopicNodes = this.GetVisibleNodes().Where( ReflectionEnabledEighth );
			e.CanExecute = !effectEditedTopicNodes.IsEmpty();
			if( e.CanExecute )
			{
				CommandTool.SetValue( e, effectEditedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Reflection.Opacity * 100 );
				CommandTool.SetUndoSource( e, effectEditedTopicNodes.First().UndoManager );
			}
		}

		#endregion

		#region LineStyle commands

		/// <summary>
		/// Sets the line color of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetLineColor( object sender, ExecutedRoutedEventArgs e )
		{
			var maybeColor = CommandTool.GetParameter( e );

			if( maybeColor is NMColor )
			{
				var newColor = maybeColor as NMColor;

				using ( UndoManager.BeginGroup( this.SelectedTopicNodes.FirstOrDefault() ) )
				{
					TopicNode topicNode;

					foreach ( var node in this.SelectedTopicNodes )
					{
						topicNode = node;
						topicNode.View.TopicNodeStyle.LineStyle.StrokeColor = newColor;
						topicNode.View.TopicNodeStyle.LineStyle.DrawsStroke = true;
					}
				}
			}
		}

		/// <summary>
		/// Reports whether the line color can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryLineColor( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
			if( !e.CanExecute )
			{
				return;
			}
			var topicNode = this.SelectedTopicNodes.First();
			CommandTool.SetUndoSource( e, topicNode.UndoManager );
			CommandTool.SetValue( e, topicNode.View.TopicNodeStyle.LineStyle.StrokeColor );
		}

		/// <summary>
		/// Toggles the line stroke of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void ToggleLineStroke( object sender, ExecutedRoutedEventArgs e )
		{
			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.First() ) )
			{
				foreach ( var node in this.SelectedTopicNodes )
				{
					node.View.TopicNodeStyle.LineStyle.DrawsStroke = !node.View.TopicNodeStyle.LineStyle.DrawsStroke;
				}
			}
		}

		/// <summary>
		/// Reports whether the line stroke can be toggled and its current state.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryLineStroke( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
			if ( !e.CanExecute )
			{
				return;
			}

			CommandTool.SetUndoSource( e, this.SelectedTopicNodes.First().UndoManager );
			CommandTool.SetValue( e, !this.SelectedTopicNodes.First().View.TopicNodeStyle.LineStyle.DrawsStroke );
		}

		/// <summary>
		/// Sets the line width of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetLineWidth( object sender, ExecutedRoutedEventArgs e )
		{
			var parameter = CommandTool.GetParameter( e );

			double newSize;
			if ( !Converter.TryGetTValue( parameter, out newSize ) )
			{
				return;
			}

			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.FirstOrDefault() ) )
			{
				TopicNode topicNode;
				foreach ( var node in this.SelectedTopicNodes )
				{
					topicNode = node;
					topicNode.View.TopicNodeStyle.LineStyle.StrokeWidth = newSize;
					topicNode.View.TopicNodeStyle.LineStyle.DrawsStroke = true;
				}
			}
		}

		/// <summary>
		/// Reports whether the line width can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryLineWidth( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
			if( !e.CanExecute )
			{
				return;
			}

			var topicNode = this.SelectedTopicNodes.First();
			CommandTool.SetUndoSource( e, topicNode.UndoManager );
			CommandTool.SetValue( e, topicNode.View.TopicNodeStyle.LineStyle.StrokeWidth );
		}

		/// <summary>
		/// Sets the line dash style of the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void SetLineDashStyle( object sender, ExecutedRoutedEventArgs e )
		{
			var parameter = CommandTool.GetParameter( e );
			if( !( parameter is DashStyle ) )
			{
				return;
			}
			var newDashStyle = ( DashStyle )parameter;


			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.FirstOrDefault() ) )
			{
				TopicNode topicNode;
				foreach ( var node in this.SelectedTopicNodes )
				{
					topicNode = node;
					topicNode.View.TopicNodeStyle.LineStyle.StrokeDashStyle = newDashStyle;
					topicNode.View.TopicNodeStyle.LineStyle.DrawsStroke = true;
				}
			}
		}

		/// <summary>
		/// Reports whether the line dash style can be set and its current value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void QueryLineDashStyle( object sender, CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
			if( !e.CanExecute )
			{
				return;
			}

			var topicNode = this.SelectedTopicNodes.First();
			CommandTool.SetUndoSource( e, topicNode.UndoManager );
			CommandTool.SetValue( e, topicNode.View.TopicNodeStyle.LineStyle.StrokeDashStyle );
		}
		#endregion

		#region Topic attaching commands
		/// <summary>
		/// Attaches a shape of the requested type to the selected topics.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void ExecuteAddAttachedShape( object sender, ExecutedRoutedEventArgs e )
		{
			if( !CommonCmdActions.PerformNaxTopicNodeNumberCheck( this.SelectedTopicNodes.First() ) )
			{
				return;
			}

			var commandString = CommandTool.GetParameter( e );

			if( string.IsNullOrEmpty( ( string )commandString ) )
			{
				return;
			}

			if( this.SelectedTopicNodes.IsEmpty() )
			{
				return;
			}

			AttachedShapeType shapeType = Converter.ToValue<AttachedShapeType>( commandString );
			string imageResourceId = null;

			if( shapeType == AttachedShapeType.Image )
			{
				var file = ImageHelper.OpenImageFileDialog( System.Windows.Application.Current.MainWindow );
				if( string.IsNullOrEmpty( file ) )
				{
					return;
				}

				imageResourceId = ImageHelper.GetImageResourceId( file );
				if( string.IsNullOrEmpty( imageResourceId ) )
				{
					return;
				}
			}

			using ( UndoManager.BeginGroup( this.SelectedTopicNodes.First() ) )
			{
				foreach( var topicNode in this.SelectedTopicNodes.Where( CanAddShapeNode ).ToArray() )
				{
					using ( UndoManager.BeginGroup( topicNode, string.Format( ResourceStrings.GetDecodedString( 25572 ), commandString ) ) )
					{
						AddAttachedShape( topicNode, shapeType, imageResourceId );
					}
				}
			}
		}

		/// <summary>
		/// Adds the attached shape.
		/// </summary>
		/// <param name="targetNode">The target node.</param>
		/// <param name="shapeType">Type of the shape.</param>
		/// <param name="resourceId">The resource id.</param>
		public static void AddAttachedShape( TopicNode targetNode, AttachedShapeType shapeType, string resourceId = null )
		{
			using( UndoManager.BeginGroup( targetNode ) )
			{
				if( targetNode.IsShape )
				{
					var parentTopicNode = targetNode.ParentTopicNode;

					if( parentTopicNode == null )
					{
						return;
					}
					targetNode.IsSelected = false;

					targetNode = parentTopicNode;
				}

				if( !targetNode.CanAddShape )
				{
					return;
				}

				var shapeNode = CreateAttachedShapeNode( shapeType, resourceId );
				shapeNode.View.Location = new Point( 0, -70 );

				targetNode.IsSelected = false;
				targetNode.AddTopicNode( shapeNode );
				shapeNode.IsSelected = true;
			}
		}

		/// <summary>
		/// Creates the attached shape.
		/// </summary>
		/// <param name="shapeType">Type of the shape.</param>
		/// <param name="resourceId">The resource id.</param>
		/// <returns>TopicNode.</returns>
		private static TopicNode CreateAttachedShapeNode( AttachedShapeType shapeType, string resourceId = null )
		{
			var node = new TopicNode
			{
				TopicNodeType = TopicNodeType.Shape,
				Topic = shapeType == AttachedShapeType.WildText ? new Topic( LocalizeStringExtension.Localize( ResourceStrings.GetDecodedString( 25114 ) ) ) : new Topic()
			};

			var shapeStyle = node.View.TopicNodeStyle.ShapeStyle;
			switch( shapeType )
			{
				case AttachedShapeType.Bubble:
					shapeStyle.ShapeType = ShapeType.Bubble;
					break;
				case AttachedShapeType.Link:
					shapeStyle.ShapeType = ShapeType.Link;
					break;
				default:
					shapeStyle.ShapeType = ShapeType.Image;
					break;
			}

			if( shapeType == AttachedShapeType.WildText || shapeType == AttachedShapeType.Image )
			{
				var tn = node.View.TopicNodeStyle;
				tn.LineStyle.DrawsStroke = false;
				tn.FillStyle.DrawsFill = false;
				tn.FillStyle.DrawsGlassyEffect = false;
			}

			if( shapeType == AttachedShapeType.Image )
			{
				node.Topic.TopImage.ResourceID = resourceId;
			}

			return node;
		}
		#endregion
	}
}
