/*
 * Passes targets to the operating-system shell so their default handler opens them: web addresses,
 * commands with an optional wait or hidden window, and mailto URIs. The ExecuteShell overloads
 * funnel into the four-argument one, and the mailto helpers build and split the
 * "mailto:target?subject=…&body=…" layout.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using MineTro.Utils.Web;

namespace MineTro.Utils {
	public static class Shell {
		/// <summary>
		/// Failures are shown in a message box instead of being thrown to the caller, and one Win32
		/// error code is ignored without any message.
		/// </summary>
		public static void OpenWebBrowser(string url) {
			try {
				Shell.ExecuteShell(url);
			}
			catch (Win32Exception ex) {
				// Unable to open target
				if (ex.NativeErrorCode != -2147467259)
					MessageBox.Show(ex.Message);
			}
			catch (Exception ex) {
				MessageBox.Show(string.Format(MsgStr.Message03, url, ex.Message));
			}
		}

		public static void ExecuteShell(string command) {
			Shell.ExecuteShell(command, null, false);
		}

		public static void ExecuteShell(string command, string arguments, bool waitForCompletion) {
			Shell.ExecuteShell(command, arguments, waitForCompletion, false);
		}

		public static void ExecuteShell(string command, string arguments, bool waitForCompletion, bool hideWindow) {
			var si = new ProcessStartInfo(command, arguments);
			// Open the target using the shell, ie. this
			// uses the systems default method for opening the target
			si.UseShellExecute = true;

			if (hideWindow) {
				si.CreateNoWindow = hideWindow;
				si.WindowStyle = ProcessWindowStyle.Hidden;
			}

			// Disposing releases only the process handle, so the started program keeps running
			// unless waitForCompletion blocked until it exited.
			using (var p = Process.Start(si)) {
				if (waitForCompletion) {
					p.WaitForExit();
				}
			}
		}

		public static void CreateNewEMailMessage(string target, string subject, string body) {
			string mailto = CreateMailtoText(target, subject, body);

			// Open mailto-URI in mail client
			ProcessStartInfo si = new ProcessStartInfo();
			si.UseShellExecute = true;
			si.FileName = mailto;
			using (Process.Start(si)) {
			}
		}

		#region <mailto> Url Protocol Handling

		/// <summary>
		/// Subject and body are added only when non-empty, and the body is preceded by '?' or
		/// '&amp;' depending on whether a subject came first; e.g. target "ab", no subject and body
		/// "x y" give "mailto:ab?body=x%20y".
		/// </summary>
		public static string CreateMailtoText(string target, string subject, string body) {
			var mailto = new StringBuilder();
			mailto.Append("mailto:");
			if (!string.IsNullOrEmpty(target))
				mailto.Append(target);
			if (!string.IsNullOrEmpty(subject))
				mailto.AppendFormat("?subject={0}", EscapeForEmail(subject));
			if (!string.IsNullOrEmpty(body))
				mailto.AppendFormat("{0}body={1}", string.IsNullOrEmpty(subject) ? "?" : "&", EscapeForEmail(body));
			return mailto.ToString();
		}

		/// <summary>
		/// Decodes the whole string first, then splits it at the first "?subject=" and "&amp;body="
		/// without regard to case; e.g. "mailto:ab?subject=Hi&amp;body=Yo" yields "ab", "Hi" and
		/// "Yo". Without "?subject=", the target is everything after the prefix. Without the
		/// prefix, it returns false and leaves every output null.
		/// </summary>
		public static bool TryParseMailtoText(string mailto, out string target, out string subject, out string body) {
			string taskTo = null, taskSubject = null, taskBody = null;
			target = subject = body = null;

			mailto = HttpUtility.UrlDecode(mailto);

			if (mailto.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase)) {
				mailto = mailto.Substring("mailto:".Length);

				var targetEnd = mailto.IndexOf("?subject=", StringComparison.InvariantCultureIgnoreCase);
				if (targetEnd != -1) {
					taskTo = mailto.Substring(0, targetEnd);

					// Skip "?subject="
					mailto = mailto.Substring(targetEnd + "?subject=".Length);

					if (mailto.Length > 0) {
						var taskSubjectEnd = mailto.IndexOf("&body=", StringComparison.InvariantCultureIgnoreCase);
						if (taskSubjectEnd != -1) {
							taskSubject = mailto.Substring(0, taskSubjectEnd);

							// Skip "&body="
							taskBody = mailto.Substring(taskSubjectEnd + "&body=".Length);
						} else {
							taskSubject = mailto;
						}
					}
				} else {
					taskTo = mailto;
				}
				target = taskTo;
				subject = taskSubject;
				body = taskBody;
				return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Swaps each '%' for a marker before URL-encoding so that existing percent sequences pass
		/// through unchanged, then turns encoded spaces ('+') into "%20" and restores the '%'; e.g.
		/// "a b%20c" becomes "a%20b%20c".
		/// </summary>
		private static string EscapeForEmail(string c) {
			const string temp = @"aoaeoprseiienciuasiaoanc";

			c = c.Replace(@"%", temp);
			c = HttpUtility.UrlEncode(c);
			return c.Replace("+", "%20").Replace(temp, "%");
		}
	}
}
