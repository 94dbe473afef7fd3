using System;
using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf
{
    /// <summary>
    /// Shows a cursor over an element for as long as a <see cref="TemporaryCursor"/> lives.
    /// </summary>
    public static class CursorHelper
    {
        /// <summary>
        /// Sets the cursor on the element; disposing puts its former cursor back.
        /// </summary>
        public sealed class TemporaryCursor : IDisposable
        {
            private readonly FrameworkElement element;
            private readonly Cursor previous;

            internal TemporaryCursor(FrameworkElement element, Cursor cursor)
            {
                this.element = element;
                previous = element.Cursor;
                element.Cursor = cursor;
            }

            public void Dispose()
            {
                element.Cursor = previous;
            }
        }

        public static TemporaryCursor UseTemporaryCursor(FrameworkElement element, Cursor cursor)
        {
            return new TemporaryCursor(element, cursor);
        }

        /// <summary>
        /// Disposes the cursor, if any, and clears the reference.
        /// </summary>
        public static void DisposeCursor(ref TemporaryCursor cursor)
        {
            if (cursor != null)
                cursor.Dispose();
            cursor = null;
        }
    }
}
