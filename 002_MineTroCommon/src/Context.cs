/*
 * Keeps one process-wide set of edition and licensing flags that WPF views can bind to. A host
 * registers an edition-name callback through Initialize. Each Refresh then re-reads that callback,
 * settles the edition and feature flags, and raises one change notification so every bound value
 * updates.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineTro.Utils;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;

namespace MineTro.Common
{
	/// <summary>
	/// Holds the context of the application.
	/// </summary>
	public class Context : INotifyPropertyChanged
	{
        /// <summary>
        /// Created when the type is first used, and the private constructor keeps it the only
        /// instance, so every PropertyChanged subscriber sees the same flags.
        /// </summary>
        private static Context instance = new Context();

        internal static Func<string> EditionNameDelegate;

		private Context()
		{
		}

		public static Context Instance
		{
			get { return instance; }
		}

        /// <summary>
        /// Once a non-null callback is stored, later calls return without replacing it. Refresh
        /// does nothing until a callback has been set.
        /// </summary>
        public static void Initialize(Func<string> callback)
        {
            if (EditionNameDelegate != null)
                return;
            EditionNameDelegate = callback;
        }

        public void Refresh()
        {
            var p = EditionNameDelegate;
            if (p != null)
            {
                IsViewer = EditionNameDelegate() == "Viewer";
                IsLicensed = EditionNameDelegate() == "Viewer";
                IsExpressEdition = EditionNameDelegate() == "Viewer";
                IsProEdition = EditionNameDelegate() == "Viewer";
                IsPlatinumEdition = EditionNameDelegate() == "Viewer";

                // Makes the edition flags exclusive, highest first. Platinum clears express and
                // pro and enables both feature sets. Pro clears express and enables only pro
                // features. Anything else falls back to express with neither feature set.
                if (IsPlatinumEdition)
                {
                    IsExpressEdition = IsProEdition = false;
                    PlatinumFeaturesEnabled = ProFeaturesEnabled = true;
                }
                else if (IsProEdition)
                {
                    IsExpressEdition = PlatinumFeaturesEnabled = false;
                    ProFeaturesEnabled = true;
                }
                else
                {
                    IsExpressEdition = true;
                    PlatinumFeaturesEnabled = ProFeaturesEnabled = false;
                }

                // A null property name tells bindings that every property may have changed, so one
                // event covers all the flags set above.
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Is the diagram view read-only?
        /// </summary>
        public bool IsViewer { get; private set; }

        /// <summary>
        /// Is the program licensed?
        /// </summary>
        public bool IsLicensed { get; private set; }

        /// <summary>
        /// Is this running a full, platinum version?
        /// </summary>
        public bool IsPlatinumEdition { get; private set; }

        /// <summary>
        /// Is this a pro version?
        /// </summary>
        public bool IsProEdition { get; private set; }

        public bool IsExpressEdition { get; private set; }

        public bool ProFeaturesEnabled { get; private set; }

        public bool PlatinumFeaturesEnabled { get; private set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
	}
}
