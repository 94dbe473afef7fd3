/*
 * Drops the old page away like a falling cloth. The page is drawn as a texture on a grid mesh, and
 * a timer moves the grid's nodes with Verlet integration at 60 steps per second. Each step adds
 * gravity and a push along Z from the mouse pointer, keeps neighbouring nodes at grid spacing, and
 * pins the top row while sliding it left. `nodes` holds the current positions and `nodes2` the
 * previous ones, and the two swap roles through `mesh.Positions` at the end of every step. Once
 * the top row has moved far enough left, the brush fades out over 1.5 s, and then the timer stops
 * and the transition ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace MineTro.Wpf.Transition {
    public class ClothTransition : Transition3D
    {
        protected override void BeginTransition3D(TransitionPresenter transitionElement,
            ContentPresenter oldContent,
            ContentPresenter newContent,
            Viewport3D viewport)
        {
            // Number of nodes along the longer side of the element.
            const int ticks = 15;

            var width = ticks;
            var height = ticks;
            var transitionSize = transitionElement.RenderSize;
            // The shorter side gets proportionally fewer nodes, truncated. For 800x600 that is
            // width 15 and height (int)(15*600/800) = 11. For 600x800 it is width 11 and height
            // 15.
            if(transitionSize.Width > transitionSize.Height)
            {
                height = (int) (width*transitionSize.Height/transitionSize.Width);
            }
            else
            {
                width = (int) (height * transitionSize.Width / transitionSize.Height);
            }

            // Passes segment counts, one less than the node counts, with texture coordinates
            // spanning the whole brush.
            var mesh = CreateMesh(new Point3D(0,0,0),
                                          new Vector3D(transitionSize.Width, 0,0),
                                          new Vector3D(0,transitionSize.Height, 0),
                                          width-1,height-1, new Rect( 0, 0, 1, 1 ) );
            var brush = CreateBrush( transitionElement, oldContent );
            Material material1 = new DiffuseMaterial(brush);
            // Distance between neighbouring nodes at rest, which the constraint pass restores. For
            // 800 wide with 15 columns this is 800/14, about 57.1.
            var sectionWidth = transitionSize.Width/(width - 1);
            var sectionHeight = transitionSize.Height/(height - 1);
            var nodes = mesh.Positions;
            var random = new Random();
            for(int i=0; i<nodes.Count; i++)
            {
                // Offsets each node along Z by up to plus or minus 10% of the section width, so
                // the sheet does not stay perfectly flat when it starts to move.
                nodes[i] += 0.1*sectionWidth * (random.NextDouble()*2 - 1) * new Vector3D( 0, 0, 1 );
            }
            // The previous positions start equal to the current ones, so every node begins with
            // zero velocity.
            var nodes2 = nodes.Clone();

            var gravity = new Vector3D(0, 700, 0);

            double t = 1/60.0;
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(t);
            var animationStart = false;
            var dx = 0.0;
            var animWidth = transitionSize.Width/2;
            // Scales the mouse push by the element's area, so the push stays comparable across
            // element sizes.
            var forceMultiplier = 30*transitionSize.Width*transitionSize.Height;

            timer.Tick += (sender, e) =>
                {
                    // Elapsed animation time in seconds, used to move the top row.
                    dx = dx + t;
                    var mousePos = Mouse.GetPosition(viewport);
                    var position = new Point3D(mousePos.X, mousePos.Y, -10);

                    for (int i = 0; i < nodes2.Count; i++)
                    {
                        var p1 = nodes[i];
                        // The push points along +Z, and its strength falls off with the squared
                        // distance to a point 10 units in front of the pointer.
                        var mouseForce = new Vector3D(0, 0, forceMultiplier / (position - p1).LengthSquared);
                        // Verlet step: the new position is the current position, plus the last
                        // displacement, plus t² times the acceleration.
                        var p3 = p1 + (p1 - nodes2[i]) + t * t * (gravity + mouseForce);
                        // The bottom edge of the element acts as a floor.
                        if(p3.Y > transitionSize.Height)
                        {
                            p3.Y = transitionSize.Height;
                        }
                        nodes2[i] = p3;
                    }

                    // Constraint pass. The code addresses nodes column by column, with height
                    // nodes per column, so i - height is the same row one column left and i - 1 is
                    // the node above.
                    for (int i = nodes2.Count - 1; i > 0; i--)
                    {
                        if(i > height )
                            AdjustPoints(nodes2, i, i - height, sectionWidth);

                        // Index 0 of each column is its top node, which has no node above it to
                        // constrain against.
                        if (i%height != 0)
                            AdjustPoints(nodes2, i, i - 1, sectionHeight);
                    }

                    // Apply some ad-hoc force to control movement on the X-axis to the top row of the cloth
                    for (int i = 0; i < width; i++)
                    {
                        // Pins the top row at Y = 0 and moves it left over time, clamped at 0. The
                        // rightmost node travels animWidth, half the width, per second. After 1 s
                        // it sits at the middle, and nodes further left reach 0 sooner.
                        nodes2[i * height] = new Point3D(Math.Max(0, i*sectionWidth - (animWidth*dx*i)/(width-1)), 0, 0);
                    }

                    // Tests the top of the last column. This fires once, when that node passes the
                    // middle of the element, and starts the fade.
                    if (!animationStart && nodes[nodes.Count - height].X < transitionSize.Width/2)
                    {
                        animationStart = true;
                        var a = new DoubleAnimation(0.0, new Duration(TimeSpan.FromSeconds(1.5)));
                        a.Completed += (s, a_e) =>
                        {
                            timer.Stop();
                            // Let the Transition3D class clean up after the transition
                            EndTransition(transitionElement, oldContent, newContent);
                        };
                        // The brush is shared by front and back materials, so both sides fade
                        // together.
                        brush.BeginAnimation(Brush.OpacityProperty, a);
                    }

                    // Publishes the new positions. The old current positions then become the
                    // previous ones for the next tick.
                    mesh.Positions = nodes2;
                    nodes2 = nodes;
                    nodes = mesh.Positions;
                };

            timer.Start();

            // Add the new mesh to the viewport
            var model2 = new GeometryModel3D(mesh, material1);
            // Lets the page stay visible where the cloth folds over and shows its back.
            model2.BackMaterial = material1;
            var visual2 = new ModelVisual3D();
            visual2.Content = model2;
            viewport.Children.Add(visual2);
            
        }

        // Applies a progressing force t keep 2 nodes pairs apart in an n x m mesh of points
        private static void AdjustPoints( Point3DCollection nodes, int idx, int idx2, double sectionDistance )
        {
            var p1 = nodes[idx];
            var p2 = nodes[idx2];
            var delta = p2 - p1;
            var len = delta.Length;
            var fraction = (len - sectionDistance)/len;
            p1 += delta*0.5*fraction;
            p2 -= delta*0.5*fraction;
            nodes[idx] = p1;
            nodes[idx2] = p2;
        }
    }
}
