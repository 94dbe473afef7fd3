/*
 * Lazily loads five custom cursors from .cur files embedded in this assembly. Each is cached in a
 * static field, so every later get returns the same Cursor instance. Nothing here disposes the
 * cached cursors.
 */
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

namespace MineTro.GUI
{
	public class AppCursors
	{
		static Cursor linkLine;
		static Cursor addChild;
		static Cursor addSibling;
		static Cursor reparent;
		static Cursor zoom;

		public static Cursor LinkLine
		{
			get
			{
				if( linkLine == null )
				{
					// The resource name is the default namespace, folder and file name.
					// GetManifestResourceStream returns null when no embedded resource matches, so
					// renaming the file breaks this getter.
					linkLine = new Cursor( typeof(AppCursors).Assembly.GetManifestResourceStream( "MineTro.GUI.Resources.LinkLine.cur" ) );
				}

				return linkLine;
			}
		}

		public static Cursor AddChild
		{
			get
			{
				if( addChild == null )
				{
					addChild = new Cursor( typeof(AppCursors).Assembly.GetManifestResourceStream( "MineTro.GUI.Resources.AddChildCursor.cur" ) );
				}

				return addChild;
			}
		}

		public static Cursor AddSibling
		{
			get
			{
				if( addSibling == null )
				{
					addSibling = new Cursor( typeof(AppCursors).Assembly.GetManifestResourceStream( "MineTro.GUI.Resources.AddSiblingCursor.cur" ) );
				}

				return addSibling;
			}
		}

		public static Cursor Graft
		{
			get
			{
				if( reparent == null )
				{
					// The Graft cursor is cached in the field named reparent.
					reparent = new Cursor( typeof(AppCursors).Assembly.GetManifestResourceStream( "MineTro.GUI.Resources.GraftCursor.cur" ) );
				}

				return reparent;
			}
		}

		public static Cursor Zoom
		{
			get
			{
				if( zoom == null )
				{
					zoom = new Cursor( typeof(AppCursors).Assembly.GetManifestResourceStream( "MineTro.GUI.Resources.ZoomCursor.cur" ) );
				}

				return zoom;
			}
		}
	}
}
