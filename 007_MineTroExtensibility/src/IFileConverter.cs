/*
 * Describes a converter that is registered through the IApplicationContext import or export
 * methods. Convert takes input and output strings, progress uses the standard ProgressChanged
 * event, and Cancel and IsAvailable are also exposed.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

#endregion

namespace MineTro.Extensibility {
    public interface IFileConverter {
        string Title { get; }
        string Description { get; }
        UIElement CreateIcon();
        string FriendlyFileFormatName { get; }
        IEnumerable<string> FileExtensions { get; }
        void Convert(string input, string output);
        event ProgressChangedEventHandler ProgressChanged;
        void Cancel();
        bool IsAvailable { get; }
    }
}
