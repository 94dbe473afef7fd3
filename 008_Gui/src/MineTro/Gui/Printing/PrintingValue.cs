using System;
using MineTro.Utils;

namespace MineTro.GUI.Printing
{
    /// <summary>
    /// Is a value which is specified in a <see cref="PrintingUnit"/>.
    /// </summary>
    /// <remarks>
    /// This struct is used to handle support for multiple printing units. It
    /// handles conversions between the units as well as correct default value
    /// lookup and setup.
    /// </remarks>
    public struct PrintingValue
    {
        private decimal _underlyingValue;

        /// <summary>
        /// Gets or sets the underlyingValue.
        /// </summary>
        /// <value>
        /// The underlying value is the value without any conversion performed
        /// on it. This value is measured in hundredths of an inch.
        /// </value>
        public decimal UnderlyingValue
        {
            get { return _underlyingValue; }
            set
            {
                if (Equals(_underlyingValue, value)) return;
                _underlyingValue = value;

                RecalcValue();
                OnUnderlyingValueChanged(new GenericEventArgs<decimal>(value));
            }
        }

        private void OnUnderlyingValueChanged(GenericEventArgs<decimal> e)
        {
            var handler = UnderlyingValueChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Occurs when the <see cref="UnderlyingValue"/> changes.
        /// </summary>
        public event EventHandler<GenericEventArgs<decimal>> UnderlyingValueChanged;

        private decimal _value;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value which is in the <see cref="Unit"/> is just the value that 
        /// responds to <see cref="UnderlyingValue"/> but measured in a 
        /// different unit.
        /// </value>
        /// <remarks>
        /// Changing the value causes the underlying value to be changed.
        /// </remarks>
        public decimal Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    SynchronizeUnderlyingValue();
                }
            }
        }

        private PrintingUnit _unit;

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit of the <see cref="Value"/> property.</value>
        public PrintingUnit Unit
        {
            get { return _unit; }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    RecalcValue();
                }
            }
        }

        #region Calculations

        private void RecalcValue()
        {
            decimal underlyingValue = _underlyingValue;
            switch (Unit)
            {
                case PrintingUnit.Inch:
                    Value = underlyingValue / 100;
                    break;
                case PrintingUnit.Centimetre:
                    Value = 2.54m * underlyingValue / 100;
                    break;
                case PrintingUnit.TypoGraphicPoints:
                    Value = underlyingValue * 72 / 100;
                    break;
                case PrintingUnit.PrinterPoints:
                    Value = underlyingValue;
                    break;
            }
        }

        private void SynchronizeUnderlyingValue()
        {
            decimal value = Value;
            switch (Unit)
            {
                case PrintingUnit.Inch:
                    value = value * 100;
                    break;
                case PrintingUnit.Centimetre:
                    value = value * 100 / 2.54m;
                    break;
                case PrintingUnit.TypoGraphicPoints:
                    value = value * 100 / 72;
                    break;
                case PrintingUnit.PrinterPoints:
                    break;
            }
            if (value != UnderlyingValue)
            {
                UnderlyingValue = value;
            }
        }

        #endregion Calculations
    }
}
