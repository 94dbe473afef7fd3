using System;
using System.Collections.Generic;
using MineTro.Extensibility;
using Xunit;

namespace MineTro.Tests
{
    public class ExtensibilityTests
    {
        class Store : IPersistedXmlStore
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public bool Contains(string key) { return values.ContainsKey(key); }

            public T GetValue<T>(string key, T defaultValue)
            {
                object value;
                return values.TryGetValue(key, out value) ? (T)value : defaultValue;
            }

            public void SetValue<T>(string key, T value)
            {
                values[key] = value;
                if (ValueChanged != null)
                    ValueChanged(this, new ValueForKeyChangedArgs(key));
            }

            public event EventHandler<ValueForKeyChangedArgs> ValueChanged;

            public void Commit() { }
        }

        class ViewSettings : AttachedObject
        {
            public static readonly List<AttachedPropertyChangedEventArgs> ZoomChanges = new List<AttachedPropertyChangedEventArgs>();

            public static readonly AttachedProperty ZoomProperty = AttachedProperty.RegisterProperty("Zoom", "zoom", typeof(double),
                new AttachedPropertyMetadata(1.0, (sender, e) => ZoomChanges.Add(e)));

            public static readonly AttachedProperty OtherZoomProperty = AttachedProperty.RegisterProperty(null, "Zoom", typeof(double));

            public ViewSettings() : base(new Store()) { }

            public double Zoom { get { return GetValue<double>(ZoomProperty); } set { SetValue(ZoomProperty, value); } }

            public double OtherZoom { get { return GetValue<double>(OtherZoomProperty); } }

            public IDisposable Suspend() { return SuspendPropertyChangedEvents(); }
        }

        [Fact]
        public void AttachedPropertyIsSetReadBackAndRaisesItsChangedCallback()
        {
            var host = new ViewSettings();
            var changed = new List<string>();
            host.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal(1.0, host.Zoom);

            host.Zoom = 2.5;

            Assert.Equal(2.5, host.Zoom);
            Assert.Same(ViewSettings.ZoomProperty, ViewSettings.ZoomChanges[ViewSettings.ZoomChanges.Count - 1].Property);
            Assert.Equal(new[] { "Zoom" }, changed);
        }

        [Fact]
        public void SuspendedHostSilencesPropertyChangedButNotTheCallback()
        {
            var host = new ViewSettings();
            var changed = new List<string>();
            host.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            int callbacks = ViewSettings.ZoomChanges.Count;

            using (host.Suspend())
                host.Zoom = 3;
            host.Zoom = 4;

            Assert.Equal(callbacks + 2, ViewSettings.ZoomChanges.Count);
            Assert.Equal(new[] { "Zoom" }, changed);
        }

        [Fact]
        public void TwoPropertiesCannotShareAnXmlElementOnOneHost()
        {
            var host = new ViewSettings();
            Assert.Equal(1.0, host.Zoom);
            Assert.Throws<NotSupportedException>(() => host.OtherZoom);
        }
    }
}
