/*
 * The shared base of the file converters that hand their work to a Ruby conversion script. The
 * four-argument Convert starts the Ruby interpreter (the RubyInterpreter setting, "ruby" when unset)
 * on the conversion script in the Ruby folder beside the program, passing the input and output
 * paths and the converter's two arguments. A script that ends with a non-zero exit code raises an
 * ApplicationException that holds both its console output and its error output. The scripts are not
 * part of the sources.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using MineTro.Extensibility;

namespace MineTro.MainApplication.ImportExport
{
    public abstract class RubyConverter : IFileConverter
    {
        private Process _process;

        public abstract string Title { get; }
        public abstract string Description { get; }
        public abstract UIElement CreateIcon();
        public abstract string FriendlyFileFormatName { get; }
        public abstract IEnumerable<string> FileExtensions { get; }
        public abstract void Convert(string input, string output);

        public event ProgressChangedEventHandler ProgressChanged;

        public virtual bool IsAvailable
        {
            get { return File.Exists(ScriptPath); }
        }

        private static string ScriptPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(RubyConverter).Assembly.Location), "Ruby", "convert.rb"); }
        }

        /// <summary>
        /// The icon is the application resource of that name, when there is one.
        /// </summary>
        protected UIElement CreateIcon(string resourceName)
        {
            return Application.Current == null ? null : Application.Current.TryFindResource(resourceName) as UIElement;
        }

        protected void Convert(string input, string output, string script, string format)
        {
            ProcessStartInfo info = new ProcessStartInfo(ConfigurationManager.AppSettings["RubyInterpreter"] ?? "ruby")
            {
                Arguments = string.Join(" ", new[] { ScriptPath, input, output, script, format }.Select(a => "\"" + a + "\"")),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(0, null));
            using (_process = Process.Start(info))
            {
                string console = _process.StandardOutput.ReadToEnd();
                string error = _process.StandardError.ReadToEnd();
                _process.WaitForExit();
                if (_process.ExitCode != 0)
                    throw new ApplicationException(console + Environment.NewLine + error);
            }
            _process = null;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        public void Cancel()
        {
            Process process = _process;
            if (process != null && !process.HasExited)
                process.Kill();
        }
    }
}
