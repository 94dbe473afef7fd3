/*
 * Event-argument classes that carry a value of any type T, set once in the constructor and exposed
 * only through a getter. Each plain EventArgs version has a routed counterpart built on
 * NMEventArg, and the old-new subclasses pass the new value to the base as Value while keeping the
 * previous one in OldValue.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace MineTro.Utils
{
    public class GenericEventArgs<T> : EventArgs
    {
        private T _value;

        public GenericEventArgs(T value)
        {
            this._value = value;
        }

        public T Value
        {
            // DebuggerStepThrough makes the debugger step over this getter rather than into it.
            [DebuggerStepThrough]
            get { return this._value; }
        }
    }

    public class GenericOldNewValueEventArgs<T> : GenericEventArgs<T>
    {
        private T _oldValue;
        public GenericOldNewValueEventArgs(T oldValue, T newValue)
            :base(newValue)
        {
            this._oldValue = oldValue;
        }

        public T OldValue
        {
            [DebuggerStepThrough]
            get { return this._oldValue; }
        }
    }


    public class GenericRoutedEventArgs<T> : NMEventArg
    {
        private T _value;

        public GenericRoutedEventArgs(T value) : base()
        {
            this._value = value;
        }

        public T Value
        {
            [DebuggerStepThrough]
            get { return this._value; }
        }
    }

    public class GenericRoutedOldNewValueEventArgs<T> : GenericRoutedEventArgs<T>
    {
        private T _oldValue;
        public GenericRoutedOldNewValueEventArgs(T oldValue, T newValue):
            base(newValue)
        {
            this._oldValue = oldValue;
        }

        public T OldValue
        {
            [DebuggerStepThrough]
            get { return this._oldValue; }
        }
    }
}
