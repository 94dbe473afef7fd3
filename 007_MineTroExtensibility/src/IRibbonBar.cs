/*
 * Defines a ribbon bar that collects buttons and has a dialog launcher, with a settable visibility
 * and a click event.
 */
#region

using System;

#endregion

namespace MineTro.Extensibility {
    public interface IRibbonBar {
        void AddRibbonButton(IRibbonButton button);
        event EventHandler DialogLauncherClicked;
        bool IsDialogLauncherVisible { get; set; }
    }
}
