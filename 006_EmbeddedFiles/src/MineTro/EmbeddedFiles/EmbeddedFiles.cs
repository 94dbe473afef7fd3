using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Utils.Threading;
using MineTro.Wpf.Controls;

namespace MineTro.EmbeddedFiles
{
	/// <summary>
	/// Plugin to allow users to easily manage/import embedded files
	/// </summary>
	public class EmbeddedFiles : IPlugin, IPluginDescription, IDropHandler
	{
		private static readonly Guid pluginGuid = new Guid(@"fcff8c2c-f14b-4a33-9f18-a5967eb27bf2");


		#region Implementation of IPlugin
		/// <summary>
		/// Gets the plugin id, which is an identifier which is globally unique for this
		/// plugin and identifies this plugin.
		/// </summary>
		public Guid PluginId { get { return EmbeddedFiles.pluginGuid; } }
		
		/// <summary>
		/// Gets the version of the plugin.
		/// Multiple plugins with the same PluginId are allowed as long as they
		/// have a different version.
		/// The highest version of each plugin will be used automatically.
		/// </summary>
		public string Version { get { return "1.0"; } }
		#region Implementation of IPluginDescription

		/// <summary>
		/// Gets a reference to the IPluginDescription for more detailed descriptions and settings.
		/// This property should always return the current object.
		/// </summary>
		public IPluginDescription PluginDescription { get { return this; } }
		#endregion
		#region Implementation of IPluginDescription

		/// <summary>
		/// Is called when the plugin is initialized for a certain IApplicationContext.
		/// </summary>
		/// <param name="context">The IApplicationContext</param>
		public void Initialize(IApplicationContext context)
		{
			if (Context.Instance.ProFeaturesEnabled)
				EmbeddedFilesCommand.Register(context);

			context.InitializeTopicNodeVisual += OnInitializeVisual;
			context.IsContextActiveChanged += OnContextActiveChanged;
			context.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(OnDocumentClosing);
		}

		private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
		{
			var emFiles = ExternalFileOpener.FindOpenedFiles(args.Document).ToArray();
			emFiles.ForEach(emFile => ExternalFileOpener.ForgetOpenedFile(emFile));
		}

		private void OnContextActiveChanged(object sender, EventArgs args)
		{
			var context = sender as IApplicationContext;
			if (context == null) return;
			if (!context.IsContextActive) return;

			var doc = context.Document as Document;
			if (doc == null) return;

			var emFiles = ExternalFileOpener.FindOpenedFiles(doc);

			foreach (var emFile in emFiles.Where(emFile => emFile.HasChanged))
			{
				var resourcePath = doc.GetResourcePath(emFile.ResourceId);

				try
				{
					File.Copy(emFile.LocalPath, resourcePath, true);
					doc.SetManualChangesFlag(true);
					emFile.HasChanged = false;
				}
				catch (Exception ex)
				{
					Logger.Shared.Log(LogSeverity.Error, @"Couldnt copy embedded files", ex);
				}
			}
		}

		/// <summary>
		/// Called when a visual for a topic node should be initialized.
		/// </summary>
		/// <param name="sender">The Application Context</param>
		/// <param name="args">The Topic Visual Args</param>
		private void OnInitializeVisual(object sender, TopicNodeVisualEventArgs args)
		{
			var context = sender as IApplicationContext;

			UpdateVisual(args.Visual, context);

			var topic = args.Visual.TopicNode.Topic as Topic;
			if (topic != null)
			{
				EventHandler listChangedHandler = (s, e) =>
					UpdateVisual(args.Visual, context);
				topic.Attachments.ListChanged += listChangedHandler;
				args.Visual.Disposing += (s, e) =>
					topic.Attachments.ListChanged -= listChangedHandler;
			}
		}
		#endregion

		private void UpdateVisual(ITopicNodeVisual visual, IApplicationContext context)
		{
			var node = visual.TopicNode;

			if ((node.Topic is Topic) && (((Topic)node.Topic).Attachments.IsEmpty() == false))
			{
				IEnumerable<IActionItem> items = visual.GetActionItems(this);
				if (items.FirstOrDefault() == null)
					visual.AddActionItem(this, new ActionUIElement(this, context, node as TopicNode));
			}
			else
			{
				IActionItem[] items = visual.GetActionItems(this).ToArray();
				for (int i = 0; i < items.Length; i++)
					items[i].Remove();
			}
		}

		public static void AddEmFiles(IEnumerable<TopicNode> nodes, IEnumerable<string> srcFiles, System.Windows.Threading.Dispatcher dispatcher)
		{
			#region Setup progressWindow

			bool cancel = false;
			ProgressBarWindow progressWindow = null;

			if (nodes.IsEmpty()) return;

			progressWindow = new ProgressBarWindow();
			progressWindow.Owner = System.Windows.Application.Current.MainWindow;
			progressWindow.ProgressBar.IsIndeterminate = false;
			progressWindow.CancelButton.Click += (s, e) => cancel = true;

			#endregion

			Thread importingThread = new Thread(() => {
				TopicNode[] nodesArray = nodes.ToArray();
				List<Attachment> resAttachments = new List<Attachment>();

				foreach (string srcFile in srcFiles)
				{
					if (cancel) break;
					if (!File.Exists(srcFile)) continue;

					try
					{
						string resID = ResourceManager.CreateResourceFromFile(srcFile, true, (progress) =>
						{
							Action progressAction = () => {
								progressWindow.Title = "Importing {0} [{1}]"
									.FormatWith(progress, Path.GetFileName(srcFile));
								progressWindow.ProgressBar.Value = progress;
							};

							progressWindow.Send(progressAction);
						}, () => cancel).Id;

						if (string.IsNullOrEmpty(resID)) continue;
						var newEmFile = new Attachment { ResourceID = resID };
						resAttachments.Add(newEmFile);
					}
					catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
					{
						MessageBox.Show(ex.Message);
					}
				}

				if (!cancel)
				{
					dispatcher.BeginInvoke(
						new Action(() =>
							{
								using (UndoManager.BeginGroup(nodesArray.First(), @"Add Embedded Files"))
								{
									foreach (var node in nodesArray)
									{
										node.Topic.Attachments.AddRange(resAttachments.Select(e => e.Clone()));
									}
								}
							}),
						System.Windows.Threading.DispatcherPriority.Send
					);
				}

				progressWindow.Dispatcher.BeginInvoke(
					new Action(() => progressWindow.Close()),
					System.Windows.Threading.DispatcherPriority.Background
				);
			});
			importingThread.IsBackground = true;
			importingThread.Name = "Embedded Files Import";

			progressWindow.Show();
			importingThread.Start();
		}


		public static void RemoveEmFile(TopicNode node, Attachment emFile)
		{
			using (UndoManager.BeginGroup(node, @"Delete Embedded File"))
			{
				if (node.Topic.Attachments.Contains(emFile))
					node.Topic.Attachments.Remove(emFile);
			}
		}

		public static string LastSelectedFolder
		{
			get
			{
				string lastSelectedFolder = EmbeddedFiles.selectedFolder;
				return string.IsNullOrEmpty(lastSelectedFolder) ? null : lastSelectedFolder;
			}
			set
			{
				EmbeddedFiles.selectedFolder = value;
			}
		}
		private static string selectedFolder = null;

		#endregion

		#region Drag Drop Handler implementation
		/// <summary>
		/// Determines whether an object can accept drag and drop operations or not.
		/// </summary>
		/// <param name="data">Drag and drop data object.</param>
		/// <returns>True if the object accepts drag and drop operations.</returns>
		public bool CanAccept(IDataObject data)
		{
			if (data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] fileNames = data.GetData(DataFormats.FileDrop) as string[];
				if (fileNames != null)
					foreach (string fileName in fileNames)
						if (File.Exists(fileName))
							return true;
			}
			return false;
		}

		/// <summary>
		/// Handles drag and drop operations applied on object. 
		/// </summary>
		/// <param name="topicNode">The associated data object.</param>
		/// <param name="e">Drag event parameters.</param>
		public void OnDrop(ITopicNode topicNode, DragEventArgs e)
		{
			var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
			
			if (fileNames != null && fileNames.Length > 0)
				AddEmFiles(new TopicNode[] { topicNode as TopicNode }, e.Data.GetData(DataFormats.FileDrop) as string[],
					System.Windows.Application.Current.MainWindow.Dispatcher);
		}

		#endregion
		/// <summary>
		/// Gets the visual used in the plugin settings dialog next to the plugin's name.
		/// </summary>
		/// <returns>an image visual for the plugin.</returns>
		public UIElement GetVisualID()
		{
			var p = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
			var bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = new Uri(@"pack://application:,,,/EmbeddedFiles;component/Resources/16.png");
			bi.CacheOption = BitmapCacheOption.OnLoad;
			bi.EndInit();

			p.Children.Add(new Image { Source = bi, Width = 16, Height = 16 });
			p.Children.Add(new TextBlock { Text = @"Embedded Files", Margin = new Thickness(3, 0, 0, 0) });

			p.HorizontalAlignment = HorizontalAlignment.Left;

			return p;
		}

		/// <summary>
		/// Gets the Author of the plugin.
		/// </summary>
		public string Author
		{
			get { return @"Jordan Sample"; }
		}

		/// <summary>
		/// Gets the description of the plugin.
		/// </summary>
		public string Description
		{
			get { return LocalizeStringExtension.Localize(@"Manage your embedded Files and import new ones"); }
		}

		/// <summary>
		/// Gets the email of the plugin author.
		/// </summary>
		public string EMail
		{
			get { return @"plugin.author@mindmaps.example"; }
		}

		/// <summary>
		/// Gets the logo of this plugin as a byte array.
		/// </summary>
		public byte[] Logo
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the name of the plugin.
		/// </summary>
		public string Name
		{
			get { return LocalizeStringExtension.Localize(@"EmbeddedFiles PlugIn"); }
		}

		/// <summary>
		/// Gets the URL of the plugin author.
		/// </summary>
		public string Website
		{
			get { return @"www.mindmaps.example"; }
		}
	}
}
