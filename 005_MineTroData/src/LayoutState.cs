/*
 * Holds one map item's stored layout values, each registered once as a static attached property
 * and read or written through GetValue and SetValue on the store given to the constructor. Offset
 * adds no storage of its own and combines the two separate coordinate values.
 */
using MineTro.Extensibility;

using System.Windows;
using Color = System.Windows.Media.Color;
using System.Security.Cryptography;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Data
{
    public class LayoutState : AttachedBaseObject
    {
		private static AttachedProperty s_XOffset =
            AttachedProperty.RegisterProperty("ams", "amu", typeof(double));
        private static AttachedProperty s_YOffset =
            AttachedProperty.RegisterProperty("amv", "amx", typeof(double));
		private static AttachedProperty s_HasBeenMoved =
			AttachedProperty.RegisterProperty("ans", "anv", typeof(bool));
		private static AttachedProperty s_PushedByNode =
			AttachedProperty.RegisterProperty("anz", "aoc", typeof(string));
		private static AttachedProperty s_BaselineOffset =
			AttachedProperty.RegisterProperty("aoe", "aoj", typeof(double));

		public LayoutState(IUndoSource undosource, XmlBackedDictionary store) : base(undosource, store)
		{
		}

        public double XOffset
        {
			get { return GetValue<double>(s_XOffset); }
			set { SetValue<double>(s_XOffset, value); }
		}
		public double YOffset
        {
			get { return GetValue<double>(s_YOffset); }
			set { SetValue<double>(s_YOffset, value); }
		}

        /// <summary>
        /// Built from and written back to the two stored coordinates, so setting (10, -5) stores
        /// XOffset 10 and YOffset -5 as two separate writes.
        /// </summary>
        public System.Windows.Vector Offset
        {
            get { return new System.Windows.Vector(this.XOffset, this.YOffset); }
            set
            {
                this.XOffset = value.X;
                this.YOffset = value.Y;
            }
        }

		public bool HasBeenMoved
		{
			get { return GetValue<bool>(s_HasBeenMoved); }
			set { SetValue<bool>(s_HasBeenMoved, value); }
		}
        /// <summary>
        /// Stored as a string like the other values; listing the setter before the getter changes
        /// nothing.
        /// </summary>
        public string PushedByNode
        {
            set { SetValue<string>(s_PushedByNode, value); }
			get { return GetValue<string>(s_PushedByNode); }
		}
		public double BaselineOffset
		{
			get { return GetValue<double>(s_BaselineOffset); }
			set { SetValue<double>(s_BaselineOffset, value); }
		}

	}
}
