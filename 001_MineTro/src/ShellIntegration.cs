/*
 * Windows shell helpers: one sets the process's taskbar application ID when the platform supports
 * the taskbar API, the other adds a file path to the shell's recent documents list. Every failure,
 * including failure to detect platform support, is logged as a warning and swallowed, so callers
 * never see an exception.
 */
using System;
using System.Runtime.InteropServices;
using MineTro.Utils.Logging;

internal static class ShellIntegration
{
	[DllImport("Shell32.dll")]
	public static extern void SHAddToRecentDocs(uint flags, [MarshalAs(UnmanagedType.LPWStr)] string path);

	public static void SetApplicationId()
	{
		if (!ShellIntegration.IsTaskbarSupported)
		{
			return;
		}
		// The shell groups taskbar buttons by this ID, so every process that sets the same value
		// shares one taskbar group.
		string instanceId = "ArticySoftware.Draft4.3.";
		try
		{
			Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.ApplicationId = instanceId;
		}
		catch (Exception e)
		{
			Logger.Shared.Log(LogSeverity.Warning, new object[]
			{
				"Unable to set application taskbar ID.",
				e
			});
		}
	}

	public static void AddRecentDocument(string path)
	{
		try
		{
			ShellIntegration.SHAddToRecentDocs(3u, path);
		}
		catch (Exception e)
		{
			Logger.Shared.Log(LogSeverity.Warning, new object[]
			{
				"Unable to update recent documents.",
				e
			});
		}
	}

	private static bool IsTaskbarSupported
	{
		get
		{
			bool result;
			// A detection error counts as unsupported, which makes SetApplicationId return without
			// doing anything.
			try
			{
				result = Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.IsPlatformSupported;
			}
			catch (Exception e)
			{
				Logger.Shared.Log(LogSeverity.Warning, new object[]
				{
					"Unable to determine OS version. Defaulting to not supported.",
					e
				});
				result = false;
			}
			return result;
		}
	}

	private enum RecentItemKind
	{
		First = 1,
		Second = 2,
		Third = 3
	}
}
