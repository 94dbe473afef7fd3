/*
 * Gives a line end typed Type and Scale properties, each read and written through a static
 * attached property registered with its name, namespace, value type and default.
 */
using System;
using MineTro.Extensibility;

namespace MineTro.Data
{
	/// <summary>
	/// Node and store go to the base class unchanged, and this class keeps no fields of its own.
	/// </summary>
	public class LineTerminator : AttachedBaseObject
	{
		/// <summary>
		/// LineTerminatorモデルクラスの新しいインスタンスを生成します。
		/// </summary>
		public LineTerminator(BaseObject node, XmlBackedDictionary store)
			: base(node, store)
		{
		}


		/// <summary>
		/// ターミネータの種類を取得／設定します。
		/// </summary>
		public string Type
		{
			get { return GetValue<string>(TypeProperty); }
			set { SetValue<string>(TypeProperty, value ); }
		}

		/// <summary>
		/// ターミネータの倍率を取得／設定します。
		/// </summary>
		public double Scale
		{
			// The generic argument double matches the typeof(double) given when ScaleProperty is
			// registered.
			get { return GetValue<double>(ScaleProperty); }
			set { SetValue<double>(ScaleProperty, value ); }
		}


		/// <summary>
		/// TypeAttached Propertyを表します。
		/// </summary>
		public static AttachedProperty TypeProperty = AttachedProperty.RegisterProperty("Type", "http://minetro.com/1.0", typeof(string), new AttachedPropertyMetadata("ArrowClosed"));

		/// <summary>
		/// ScaleAttached Propertyを表します。
		/// </summary>
		public static AttachedProperty ScaleProperty = AttachedProperty.RegisterProperty("Scale", "http://minetro.com/1.0", typeof(double), new AttachedPropertyMetadata(1.0));
	}
}
