/*
 * Adds a topic context-menu command with an icon that lets the user pick files, then hands the
 * chosen paths and the supported selected topic nodes to EmbeddedFiles.AddEmFiles.
 */
using MineTro;
using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

class EmbeddedFilesCommand
{
	#region Fields
	public static NMCommand AddFilesCommand = new NMCommand();
	private IApplicationContext applicationContext;
	#endregion

	#region Init
	public static void Register(IApplicationContext e)
	{
		// The new instance is not stored; it stays reachable only through the handlers its
		// constructor registers.
		new EmbeddedFilesCommand(e);
	}

	private EmbeddedFilesCommand(IApplicationContext e)
	{
		var bi = new BitmapImage();
		bi.BeginInit();
		bi.UriSource = new Uri(@"pack://application:,,,/EmbeddedFiles;component/Resources/16.png");
		bi.CacheOption = BitmapCacheOption.OnLoad;
		bi.EndInit();
		// Freezing makes the bitmap immutable so every Image built by the icon factory below can
		// share it.
		bi.Freeze();
		IGuiCommand cmd = ObjectFactory.CreateGuiCommand(() => LocalizeStringExtension.Localize(@"Add Embedded Files"), () =>
		{
			var i = new Image();
			i.Source = bi;
			return i;
		}, AddFilesCommand);

		e.RegisterGuiCommand(cmd, UIArea.TopicContextMenu);
		e.CommandBindings.Add(new NMCommandBinding(AddFilesCommand, (s1, e1) => 
			{
				if (!ApplicationContext.Selection.SelectedTopicNodes.Any(IsSupportedNode)) return;

				var dialog = new OpenFileDialog();
				dialog.CheckFileExists = true;
				dialog.ValidateNames = true;
				dialog.Multiselect = true;

				// ShowDialog returns a nullable bool, and a null result counts as cancelled.
				if (dialog.ShowDialog(System.Windows.Application.Current.MainWindow) ?? false)
				{
					MineTro.EmbeddedFiles.EmbeddedFiles.AddEmFiles(
						ApplicationContext.Selection.SelectedTopicNodes.Where(IsSupportedNode).Cast<TopicNode>(),
						dialog.FileNames,
						System.Windows.Application.Current.MainWindow.Dispatcher
					);
				}
			}, 
			(s2, e2) => 
			{
				// The command is enabled only when exactly one selected node is supported, so
				// selecting two supported nodes disables it.
				e2.CanExecute = (ApplicationContext.Selection.SelectedTopicNodes.Count(IsSupportedNode) == 1);
			}));
		// This is set after the bindings are added, but the handlers read the property only when
		// they run, so it is assigned by then.
		ApplicationContext = e;
	}
	#endregion

	#region props
	private IApplicationContext ApplicationContext
	{
		get { return applicationContext; }
		set { applicationContext = value; }
	}
	#endregion

	#region Private
	private bool IsSupportedNode(ITopicNode e)
	{
		var node = e as TopicNode;

		// The topics that can hold an image, a picture or an icon, as the model tells them.
		if (node != null)
			return node.Topic != null && node.CanHaveContentImage;

		return false;
	}
	#endregion
}
