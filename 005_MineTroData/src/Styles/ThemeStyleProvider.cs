/*
 * Keeps the in-memory lists of known styles and themes, and finds, saves, deletes and protects
 * their files. The static constructor seeds the lists with the default theme and its styles.
 * Initialize starts a background load of the inbuilt and user directories, and after it only the
 * user directory is searched on disk. LoadStyle and LoadTheme check the loaded lists first, then
 * look for files named after the ID, and add any hit to the lists. A style or theme counts as
 * read-only when its file is under the inbuilt directory, when it is the default theme, or when
 * the style belongs to a read-only theme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Data.Styles;

public static class ThemeStyleProvider
{
	private static bool initialized = false;

	private static string StyleFileExtension = ".NMStyle";

	private static string ThemeFileExtension = ".NMTheme";

	public static string InbuiltStylesDirectory { get; private set; }

	public static string SaveDirectory { get; private set; }

	public static NMList<Theme> LoadedThemes { get; private set; }

	public static NMList<Style> LoadedStyles { get; private set; }

	private static List<string> SearchDirectories { get; set; }

	static ThemeStyleProvider()
	{
		// Inbuilt files sit next to the entry assembly, and user files go under the Personal
		// folder.
		InbuiltStylesDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "InbuiltStyles");
		SaveDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MineTro" + Path.DirectorySeparatorChar + "Styles and Themes");
		LoadedStyles = new NMList<Style>();
		LoadedThemes = new NMList<Theme>();
		LoadedThemes.Add(Theme.DefaultTheme);
		LoadedStyles.AddRange(Theme.DefaultTheme.ContainedStyles);
		// AllowDuplicates is switched off only after the default entries have been added.
		LoadedStyles.AllowDuplicates = false;
		LoadedThemes.AllowDuplicates = false;
		SearchDirectories = new List<string>();
	}

	public static void Initialize()
	{
		if (!initialized)
		{
			initialized = true;
			// The load runs in the background, so LoadedStyles and LoadedThemes can still be
			// growing after this method returns.
			LoadDirectoriesAsync(new string[2] { InbuiltStylesDirectory, SaveDirectory });
			SearchDirectories.Add(SaveDirectory);
		}
	}

	public static Style LoadStyle(Guid id)
	{
		foreach (Style loadedStyle in LoadedStyles)
		{
			if (object.Equals(id, loadedStyle.ID))
			{
				return loadedStyle;
			}
		}
		// The disk search runs only after Initialize, and it covers only SaveDirectory; before
		// that, this method can only find styles that are already loaded.
		foreach (string searchDirectory in SearchDirectories)
		{
			if (Directory.Exists(searchDirectory))
			{
				string[] files = Directory.GetFiles(searchDirectory, "*" + StyleFileExtension, SearchOption.AllDirectories);
				foreach (string path in files)
				{
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
					try
					{
						// File names that are not a Guid are logged as a warning and skipped. A
						// file whose load returns null lets the search continue.
						Guid guid = new Guid(fileNameWithoutExtension);
						if (guid != id)
						{
							continue;
						}
						Style style = Style.LoadFromFile(path);
						if (style != null)
						{
							LoadedStyles.Add(style);
							return style;
						}
					}
					catch (FormatException ex)
					{
						Logger.Shared.Log(LogSeverity.Warning, ex, "style filename is not a valid Guid");
					}
				}
			}
		}
		return null;
	}

	public static Theme LoadTheme(Guid id)
	{
		foreach (Theme loadedTheme in LoadedThemes)
		{
			// A case-insensitive text comparison, so NMThemeID must use Guid's default hyphenated
			// format to match.
			if (loadedTheme.NMThemeID.ToUpper() == id.ToString().ToUpper())
			{
				return loadedTheme;
			}
		}
		foreach (string searchDirectory in SearchDirectories)
		{
			if (!Directory.Exists(searchDirectory))
			{
				continue;
			}
			string[] files = Directory.GetFiles(searchDirectory, "*" + ThemeFileExtension, SearchOption.AllDirectories);
			foreach (string path in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
				try
				{
					Guid guid = new Guid(fileNameWithoutExtension);
					if (guid == id)
					{
						Theme theme = Theme.LoadFromFile(path);
						if (theme != null)
						{
							LoadedThemes.Add(theme);
							// A theme brings its contained styles into LoadedStyles with it.
							LoadedStyles.AddRange(theme.ContainedStyles);
							return theme;
						}
					}
				}
				catch (FormatException ex)
				{
					Logger.Shared.Log(LogSeverity.Warning, ex, "theme filename is not a valid Guid");
				}
			}
		}
		return null;
	}

	public static void DeleteStyle(Style s)
	{
		// Read-only styles are left alone entirely.
		if (!IsStyleReadonly(s.ID))
		{
			if (File.Exists(GetStyleFile(s)))
			{
				File.Delete(GetStyleFile(s));
			}
			LoadedStyles.Remove(s);
		}
	}

	private static string GetStyleFile(Style s)
	{
		return Path.Combine(SaveDirectory, s.ID.ToString() + StyleFileExtension);
	}

	public static void SaveStyle(Style s)
	{
		// The instance with the same ID is replaced by s, so the list keeps one entry per ID from
		// this path.
		Style ls = null;
		foreach (Style loadedStyle in LoadedStyles)
		{
			if (object.Equals(loadedStyle.ID, s.ID))
			{
				ls = loadedStyle;
				break;
			}
		}
		if (ls != null)
		{
			LoadedStyles.Remove(ls);
		}
		if (!Directory.Exists(SaveDirectory))
		{
			Directory.CreateDirectory(SaveDirectory);
		}
		using XmlWriter writer = XmlWriter.Create(GetStyleFile(s));
		s.WriteXml(writer);
		LoadedStyles.Add(s);
	}

	private static void LoadDirectoriesAsync(string[] dirs)
	{
		// The dispatcher of the calling thread is captured so that results are applied on that
		// thread, and the lists are never changed from the loader thread.
		System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		Thread t = new Thread((ThreadStart)delegate
		{
			List<Style> list = new List<Style>();
			List<Theme> tls = new List<Theme>();
			foreach (string text in dirs)
			{
				list.AddRange(Style.LoadFromDirectory(text));
				tls.AddRange(Theme.LoadFromDirectory(text));
			}
			dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (VoidTarget)delegate
			{
				LoadedStyles.AddRange(list);
				LoadedThemes.AddRange(tls);
				// Adds the contained styles of every theme in LoadedThemes, including themes
				// loaded earlier, not only the new ones.
				foreach (Theme tl in LoadedThemes)
				{
					LoadedStyles.AddRange(tl.ContainedStyles);
				}
			});
		})
		{
			Name = "ThemeStylesLoader",
			IsBackground = true,
			Priority = ThreadPriority.BelowNormal
		};
		t.Start();
	}

	public static bool StyleExists(Guid id)
	{
		// Goes through LoadStyle, so a style found on disk is also added to LoadedStyles.
		return LoadStyle(id) != null;
	}

	public static bool IsStyleReadonly(Guid id)
	{
		if (!Directory.Exists(InbuiltStylesDirectory))
		{
			return false;
		}
		string[] files = Directory.GetFiles(InbuiltStylesDirectory, "*" + StyleFileExtension, SearchOption.AllDirectories);
		foreach (string path in files)
		{
			if (Path.GetFileNameWithoutExtension(path).Equals(id.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
		}
		// LoadStyle may read the disk and cache the style. A style with a ThemeID is read-only
		// when its theme is read-only.
		Style style = LoadStyle(id);
		if (style != null && !string.IsNullOrEmpty(style.ThemeID) && IsThemeReadonly(new Guid(style.ThemeID)))
		{
			return true;
		}
		return false;
	}

	public static bool IsThemeReadonly(Guid id)
	{
		// The default theme is read-only even when the inbuilt directory is missing.
		if (id == new Guid(Theme.DefaultTheme.NMThemeID))
		{
			return true;
		}
		if (!Directory.Exists(InbuiltStylesDirectory))
		{
			return false;
		}
		string[] files = Directory.GetFiles(InbuiltStylesDirectory, "*" + ThemeFileExtension, SearchOption.AllDirectories);
		foreach (string path in files)
		{
			if (Path.GetFileNameWithoutExtension(path).Equals(id.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
}
