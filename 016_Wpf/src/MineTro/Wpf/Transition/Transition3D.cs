using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace MineTro.Wpf.Transition
{
    /// <summary>
    /// A transition drawn in 3D: the old content is hidden and a viewport over the presenter,
    /// whose plane z = 0 maps one unit to one pixel (y downwards), shows what the subclass builds.
    /// </summary>
    public abstract class Transition3D : Transition
    {
        private const double FieldOfView = 60;

        protected internal override void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            Size size = transitionElement.RenderSize;
            double distance = size.Width / 2 / System.Math.Tan(FieldOfView * System.Math.PI / 360);
            var viewport = new Viewport3D
            {
                IsHitTestVisible = false,
                Camera = new PerspectiveCamera(new Point3D(size.Width / 2, size.Height / 2, -distance), new Vector3D(0, 0, 1), new Vector3D(0, -1, 0), FieldOfView)
            };
            viewport.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
            transitionElement.AddTransitionVisual(viewport);
            BeginTransition3D(transitionElement, oldContent, newContent, viewport);
            oldContent.Visibility = Visibility.Hidden;
        }

        protected abstract void BeginTransition3D(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent, Viewport3D viewport);

        /// <summary>
        /// A grid of usteps x vsteps cells spanning u and v from the origin, its points stored
        /// column by column (vsteps + 1 to a column, top first), textured over textureBounds.
        /// </summary>
        protected static MeshGeometry3D CreateMesh(Point3D origin, Vector3D u, Vector3D v, int usteps, int vsteps, Rect textureBounds)
        {
            var mesh = new MeshGeometry3D();
            for (int i = 0; i <= usteps; i++)
            {
                for (int j = 0; j <= vsteps; j++)
                {
                    double fu = (double)i / usteps, fv = (double)j / vsteps;
                    mesh.Positions.Add(origin + fu * u + fv * v);
                    mesh.TextureCoordinates.Add(new Point(textureBounds.X + fu * textureBounds.Width, textureBounds.Y + fv * textureBounds.Height));
                }
            }
            for (int i = 0; i < usteps; i++)
            {
                for (int j = 0; j < vsteps; j++)
                {
                    int topLeft = i * (vsteps + 1) + j, topRight = topLeft + vsteps + 1;
                    mesh.TriangleIndices.Add(topLeft);
                    mesh.TriangleIndices.Add(topLeft + 1);
                    mesh.TriangleIndices.Add(topRight);
                    mesh.TriangleIndices.Add(topRight);
                    mesh.TriangleIndices.Add(topLeft + 1);
                    mesh.TriangleIndices.Add(topRight + 1);
                }
            }
            return mesh;
        }

        /// <summary>
        /// A picture of the content as it looks now, so it can still be drawn once hidden.
        /// </summary>
        protected static Brush CreateBrush(TransitionPresenter transitionElement, ContentPresenter content)
        {
            Size size = transitionElement.RenderSize;
            var bitmap = new RenderTargetBitmap(System.Math.Max(1, (int)System.Math.Ceiling(size.Width)), System.Math.Max(1, (int)System.Math.Ceiling(size.Height)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(content);
            return new ImageBrush(bitmap);
        }
    }
}
