/*
 * Shows program information and a credits list read from Credits.txt beside the entry executable.
 * Each credits line has its web addresses turned into Hyperlink markup, is wrapped in a TextBlock,
 * and the result is parsed as XAML into creditsHost. Clicks on those links bubble up to one
 * handler, which opens the address in the web browser.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using MineTro.Utils;
using MineTro.Common;
using System.Xml;
using System.IO;
using MineTro.Gui;
using System.Text.RegularExpressions;
using System.Security;

namespace MineTro.MainApplication
{
	/// <summary>
	/// AboutPanel.xaml 的互動邏輯
	/// </summary>
	public partial class AboutPanel
	{
		public static readonly DependencyProperty AboutTextProperty = DependencyProperty.Register(
			"AboutText",
			typeof(string),
			typeof(AboutPanel),
			new UIPropertyMetadata(null));

		public AboutPanel()
		{
			// Set before InitializeComponent so that bindings to AboutText resolve against this
			// panel.
			DataContext = this;

			var pi = ProgramInformation.CreateInstance();
			AboutText = pi.ApplicationInformation.ToString() + "\r\n" + pi.PlatformInformation.ToString();

			InitializeComponent();

			Loaded += AboutPanel_Loaded;
		}

		private void AboutPanel_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= AboutPanel_Loaded;

			string[] creditContent = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Credits.txt"));
			var b = new StringBuilder();
			foreach (string item in creditContent)
			{
				string content = item;
				if (b.Length > 0)
				{
					// Adds a separator before every entry except the first.
					b.Append("\x20\x20\x20\x20");
				}
				content = ConvertToHyperlink(content);
				// Lines that end up empty produce no TextBlock.
				if (!content.IsEmpty())
				{
					b.AppendFormat("<TextBlock>{0}</TextBlock>", content);
				}
			}
			// The lines are concatenated inside a Section in the WPF presentation namespace so
			// XamlReader can parse them as one element tree.
			string xamlString = String.Format(@"<Section xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">{0}</Section>", b.ToString());
			using (StringReader stringReader = new StringReader(xamlString))
			{
				creditsHost.Content = XamlReader.Load(XmlReader.Create(stringReader));
			}
		}

		private static string ConvertToHyperlink(string hyperlink)
		{
			var b = new StringBuilder();
			int last = 0;
			foreach (Match item in Regex.Matches(hyperlink, "(http|https)://([a-zA-Z0-9./:?=&%#_~+-])*"))
			{
				b.Append(SecurityElement.Escape(hyperlink.Substring(last, item.Index - last)));
				b.Append("<Hyperlink NavigateUri=\"{0}\">{0}</Hyperlink>".FormatWith(SecurityElement.Escape(item.Value)));
				last = item.Index + item.Length;
			}
			b.Append(SecurityElement.Escape(hyperlink.Substring(last)));

			return b.ToString();
		}

		private void OnHyperlikClick(object sender, RoutedEventArgs e)
		{
			// OriginalSource is the Hyperlink that was clicked, since its Click routes up to the
			// ContentPresenter.
			var link = e.OriginalSource as Hyperlink;
			if (link != null && link.NavigateUri != null)
			{
				Shell.OpenWebBrowser(link.NavigateUri.ToString());
			}
		}
		public string AboutText
		{
			get { return (string)GetValue(AboutTextProperty); }
			set { SetValue(AboutTextProperty, value); }
		}
	}
}
