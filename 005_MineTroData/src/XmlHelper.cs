using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
	/// <summary>
	/// This static class provides commonly used parsing techniques for interacting with xml information.
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// Gets the value of an XML element by type.
		/// </summary>
		/// <typeparam name="T">Type we are getting the value of, throw an exception if not supported type.</typeparam>
		/// <param name="node">XML Element to read the value from.</param>
		/// <returns>The value of the element</returns>
		public static T Read<T>( XElement node )
		{
			return ( T ) Read( typeof( T ), node );
		}

		/// <summary>
		/// Gets the value of an XML element by type.
		/// </summary>
		/// <param name="t">Type we are getting the value of, throw an exception if not supported type.</param>
		/// <param name="node">XML Element to read the value from.</param>
		/// <returns>The value of the element</returns>
		private static object Read( Type t, XElement node )
		{
			if( t.IsArray )
			{
				Type typeParam = t.GetElementType();
				Type list = typeof( List<> ).MakeGenericType( new[] { typeParam } );
				object obj = Activator.CreateInstance( list );
				foreach( XElement elem in node.Elements() )
				{
					try
					{
						object value = Read( typeParam, elem );
						if( value != null )
							list.InvokeMember( "Add", System.Reflection.BindingFlags.InvokeMethod, null, obj, new[] { value } );
					}
					catch( Exception e )
					{
						Logger.Shared.Log( LogSeverity.Error, "Unable to read array element:", e );
					}
				}
				return list.InvokeMember( "ToArray", System.Reflection.BindingFlags.InvokeMethod, null, obj, null );
			}

			if( t == typeof( XElement ) )
				return XElement.Parse( node.ToString( ) );
			else if( t == typeof( NMImage ) )
				return new NMImage( node );
			else if( t == typeof( NMLink ) )
				return new NMLink( node );
			else if( t == typeof( Attachment ) )
				return new Attachment( node );
			else if ( t.IsSubclassOf ( typeof ( AttachedObject ) ) )
				return Activator.CreateInstance( t, new object[] { null, new XmlBackedDictionary( null, node ) } );

			// Check to see if we're going to try and load from custom serializer, if so, create it and read the xml.
			else if ( t.ImplementsInterface( typeof( IXmlSerializable ) ) )
			{
				IXmlSerializable obj = Activator.CreateInstance( t ) as IXmlSerializable;
				obj.ReadXml( node.CreateReader( ) );
				return obj;
			}
			// Check to see if we're dealing with a BaseObject subclass, if so, create it directly from the xml element
			else if( t.IsSubclassOf( typeof( BaseObject ) ) )
			{
				if( node.IsEmpty && !node.HasAttributes )
				{
					return null;
				}
				var ctor = t.GetConstructor( System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[]{ typeof( XElement ) }, null );
				if( ctor == null )
					throw new ApplicationException( string.Format( "Class {0} doesn't have a constructor that takes an XML element.", t.Name ) );
				return ctor.Invoke( new[] { node } );
			}
			// Check to see if the type converts itself from an XML element.
			else if( t.ImplementsInterface( typeof( IXElementConvertible ) ) )
			{
				var obj = Activator.CreateInstance( t );
				( obj as IXElementConvertible ).FromXElement( node );
				return obj;
			}

			// If the type isn't any of the other things we know, look it up in the tables.
			else
				return ReadSimpleValue( t, node.Value );
		}

		/// <summary>
		/// Gets the xml value for a simple value
		/// </summary>
		/// <param name="t">Type we are reading as a string</param>
		/// <param name="value">String value to convert into a .NET value</param>
		/// <returns>Value that was read out of the XML element</returns>
		public static object ReadSimpleValue( Type t, string value )
		{
			if( t == typeof( string ) )
				return value;
			else  if( t == typeof( float ) )
				return XmlConvert.ToSingle( value );
			else if( t == typeof( double ) )
				return XmlConvert.ToDouble( value );
			else if( t == typeof( double? ) )
				return !string.IsNullOrEmpty( value ) ? new Nullable<double>( XmlConvert.ToDouble( value ) ) : default( Nullable<double> );
			else if( t == typeof( bool ) )
				return XmlConvert.ToBoolean( value.ToLower() );
			else if( t == typeof( DateTime ) )
				return XmlConvert.ToDateTime( value, XmlDateTimeSerializationMode.RoundtripKind );
			else if( t == typeof( int ) )
				return XmlConvert.ToInt32( value );
			else if( t == typeof( decimal ) )
				return XmlConvert.ToDecimal( value );
			else if( t == typeof( Point ) )
				return s_pointConverter.ConvertFromInvariantString( value ); 
			else if( t == typeof( Vector ) )
				return ( ( Point ) s_pointConverter.ConvertFromInvariantString( value ) ).ToVector();
			else if( t == typeof( Guid ) )
				return !string.IsNullOrEmpty( value ) ? new Guid( value ) : Guid.Empty;
			else if( t == typeof( NMColor ) )
				return new NMColor( value );
			else if( t.IsEnum )
				return EnumReader.Read( t, value );
			else
			{
				throw new ApplicationException( string.Format( "String value {0} can't be converted to internal type.", value, t.Name ) );
			}
		}

		/// <summary>
		/// Gets the string value of an XElement, for writing to XML.
		/// </summary>
		/// <param name="value">The value to write to XML.</param>
		/// <returns>The string value of the XElement</returns>
		public static string GetStringValue( object value )
		{
			if ( value == null )
				return null;

			// These values can be made strings very easily.
			if ( value is string )
				return value as string;
			else if( value is NMColor )
				return ( value as NMColor ).StringValue;
			else if( value is float )
				return XmlConvert.ToString( ( float ) value );
			else if( value is double )
				return XmlConvert.ToString( ( double ) value );
			else if( value is Boolean )
				return value != null && ( bool ) value ? "true" : "false";
			else if( value is DateTime )
				return XmlConvert.ToString( ( DateTime ) value );
			else if ( value is Point || value is Vector )
			{
				if ( value is Vector )
					value = ( ( Vector ) value ).ToPoint();

				return s_pointConverter.ConvertToInvariantString( ( Point ) value );
			}

			return value.ToString();
		}

		/// <summary>
		/// Takes a generic item and writes it to XML
		/// </summary>
		/// <param name="parent">XML Element to write to</param>
		/// <param name="name">Name of the element to write</param>
		/// <param name="value">Value of the element to write</param>
		public static void WriteGeneric( XElement parent, string name, object value )
		{
			if ( value is IDictionary<string, object> )
			{
				XElement dictParent = new XElement ( name );
				parent.Add ( dictParent );

				IDictionary<string, object> dict = value as IDictionary<string, object>;
				foreach ( KeyValuePair<string, object> pair in dict )
					WriteGeneric( dictParent, pair.Key, pair.Value );

				return;
			}

			// Value is nullable, so we make sure that the rest is taken over ahead of time.
			if( value is string || value is bool || value is DateTime || value == null || value is int )
			{
				if ( value is bool )
					value = GetStringValue( ( bool ) value );

				XElement node = new XElement( name, value );
				parent.Add( node );
			}
			else if ( value is double || value is float  )
			{
				double number = Convert.ToDouble( value );
				if ( double.IsNaN ( number ) )
					return;

				XElement node = new XElement( name, XmlConvert.ToString( number ) );
				parent.Add( node );
			}
			else if ( value is decimal )
			{
				XElement node = new XElement ( name, XmlConvert.ToString ( ( decimal ) value ) );
				parent.Add ( node );

			}
			else if( value is Point || value is Vector )
			{
				if ( value is Vector )
					value = ( ( Vector ) value ).ToPoint();

				XElement node = new XElement( name, s_pointConverter.ConvertToInvariantString( value ) );
				parent.Add( node );
			}
			else if( value is Guid )
			{
				XElement node = new XElement( name, ( ( Guid ) value ).ToString() );
				parent.Add( node );
			}
			else if( value is IXElementConvertible )
			{
				var node = ( value as IXElementConvertible ).ToXElement( name );
				parent.Add( node );
			}
			else if( value != null && value.GetType().IsEnum )
			{
				XElement node = new XElement( name, value.ToString() );
				parent.Add( node );
			}
			else if( value.GetType().ImplementsInterface( typeof( IXmlSerializable ) ) )
			{
				var node = WriteXmlSerializable( value as IXmlSerializable );
				node.Name = name;
				parent.Add( node );
			}
			else if( value as IEnumerable<BaseObject> is IEnumerable<BaseObject> && !( value as IEnumerable<BaseObject> ).IsEmpty<BaseObject>() )
			{
				var seq = value as IEnumerable<BaseObject>;
				XElement node = new XElement( name );
				Array.ForEach( seq.ToArray(), x => { x.CommitPluginData(); node.Add( x.Node ); } );
				parent.Add( node );
			}
			else if( value != null && value.GetType().ImplementsInterface( typeof( System.Collections.IEnumerable ) ) )
			{
				// This represents some other type of collection we aren't explicitly supporting above.
				// First we figure out the node name by making it singular.
				string nodeName = CreateNameFromCollectionName( name );
				XElement node = new XElement( name );
				foreach( object o in ( value as System.Collections.IEnumerable ) )
				{
                    string name_uri = o is NMColor ? "NMColor" : o is NMLink ? "NMLink" : o is Attachment ? "attachment" : nodeName;
                    WriteGeneric( node, name_uri, o );
				}
				parent.Add( node );
			}
			else if( value is BaseObject )
			{
				( value as BaseObject ).CommitPluginData();
				( value as BaseObject ).Node.Name = name;
				parent.Add( ( value as BaseObject ).Node );
			}
			else if ( value is NMImage )
			{
				NMImage image = value as NMImage;
				if ( image.HasImage )
				{
					XElement node = new XElement ( name );
					image.WriteResourceId ( node );

					parent.Add ( node );
				}
			}
			else if( value is NMLink )
				parent.Add( ( value as NMLink ).WriteXmlAttributes( new XElement( name ) ) );
			else if( value is Attachment )
				parent.Add( ( value as Attachment ).WriteAttributes( new XElement( name ) ) );
			else if ( value is AttachedObject )
			{
				AttachedObject attachedObj = value as AttachedObject;
				attachedObj.Commit ( );

				// Attached object is already backed by an element, embed it directly.
				XmlBackedDictionary dict = attachedObj.DataStore as XmlBackedDictionary;
				if ( dict.Element.HasElements || dict.Element.HasAttributes )
					parent.Add ( dict.Element );
			}
			else if( value is NMColor )
			{
				XElement node = new XElement( name, ( ( NMColor ) value ).StringValue );
				parent.Add( node );
			}
			else if( value is NMFont )
			{
				parent.Add( ( ( BaseObject ) ( ( NMFont ) value ).Clone() ).Node );
			}
			else
			{
				var type = value != null ? value.GetType() : null;
				Logger.Shared.Log( LogSeverity.Error, "Value {0} of type {1} and element {2} couldn't be written.".FormatWith( value, type, name ) );
			}
		}

		/// <summary>
		/// This function takes a collection name such as "heights" and makes is singular, "height", and returns it.
		/// </summary>
		/// <param name="collectionName">The name of a collection node.</param>
		/// <returns>A new singular name.</returns>
		private static string CreateNameFromCollectionName( string collectionName )
		{
			// This variable holds a value that indicates this isn't mean to be singular, instead choosing to use the node name.
			if ( collectionName == "save" )
				return "save";
			// Perform a singular transformation.
            else if (collectionName == "objects")
                return "object";
            else if (collectionName.IsEqualToAny("colors", "fonts"))
                return collectionName.Remove(collectionName.Length - 2);
			else return collectionName.Remove( collectionName.Length - 1 );
		}

		/// <summary>
		/// This function serializes an xml serializable object to XML
		/// </summary>
		/// <param name="value">Object to serialize</param>
		/// <returns>Return serialized value as a <see cref="XElement"/>.</returns>
		static XElement WriteXmlSerializable( IXmlSerializable value )
		{
			StringBuilder builder = new StringBuilder();
			using( var writer = XmlWriter.Create( builder ) )
				value.WriteXml( writer );
			return XElement.Parse( builder.ToString() );
		}

		/// <summary>
		/// This function updates a particular value in a node.
		/// </summary>
		/// <param name="node">Generic XML element holding the value we are going to update.</param>
		/// <param name="value">The value we want to set into the node.</param>
		public static void UpdateGeneric( XElement node, object value )
		{
			// FontSet and ColorSet get assigned to each other all the time.
			if( value is BaseObject )
			{
				BaseObject baseObject = value as BaseObject;
				if( node != baseObject.Node && node != baseObject.Node.Parent )
				{
					// This is a child of something else, fontsets in objects are children of the filetype node.
					if( baseObject.Node.Parent != null )
					{
						// Can't assign parented version, we need to make a copy, then clear the parent.
						if( value is FontSet )
							value = ( ( FontSet ) value ).Clone();
						else if( value is ColorSet )
							value = ( ( ColorSet ) value ).Clone();
						else
							throw new ApplicationException( "A Node value is being assigned to another node when it already has a parent.  This can't be done in XElement." );
					}

					XElement parent = node.Parent;
					if( parent != null )
						node.Remove();
					( value as BaseObject ).Node.Name = node.Name;
					node = parent;
				}

				UpdateElement( node, value as BaseObject );
			}
			else if( value is MineTro.Extensibility.AttachedObject )
				UpdateElement( node, value as MineTro.Extensibility.AttachedObject );
			else if( value is IEnumerable<BaseObject> && ( value as IEnumerable<BaseObject> ).IsEmpty<BaseObject>() )
				node.Remove();//If the value is an empty list it should be removed and not added!
			else if( value is IEnumerable<BaseObject> )
			{
				var collectionElements = new List<XNode>( );
				Array.ForEach( ( value as IEnumerable<BaseObject> ).ToArray(), x =>
				{
					UpdateElement( node, x );
					collectionElements.Add( x.Node );
				} );
				XElement[] elements = node.Elements().ToArray();
				foreach( var val in elements )
					val.Remove();
				foreach( XNode nd in collectionElements )
					node.Add( nd );
			}
			else
			{
				// This variable holds the parent of the node which we're going to replace, so we can re-add the new value later.
				XElement parent = node.Parent;
				// Remove the node that we were passed in.
				node.Remove();
				WriteGeneric( parent, node.Name.LocalName, value );
			}
		}

		/// <summary>
		/// This function updates a specific element into an XML tree.
		/// </summary>
		/// <param name="parent">The XML element we are going to insert the child into.</param>
		/// <param name="baseObject">The object we would like to embed into XML.</param>
		static void UpdateElement( XElement parent, BaseObject baseObject )
		{
			baseObject.CommitPluginData();

			// An element that is already parented is only removed when it has become empty.
			if( baseObject.Node.Parent != null )
			{
				if( baseObject.Node.IsEmpty && !baseObject.Node.HasAttributes )
					baseObject.Node.Remove();
			}
			else if( !baseObject.Node.IsEmpty || baseObject.Node.HasAttributes )
				parent.Add( baseObject.Node );
		}

		/// <summary>
		/// This function updates an attached object into an XML tree
		/// </summary>
		/// <param name="parent">XML parent of the attached object's node</param>
		/// <param name="obj">The attached object about to be embeddedd in an XML tree.</param>
		private static void UpdateElement( XElement parent, MineTro.Extensibility.AttachedObject obj )
		{
			obj.Commit();
			XmlBackedDictionary dict = obj.DataStore as XmlBackedDictionary;
			if( dict.Element != parent && dict.Element.Parent != parent )
			{
				if( dict.Element.HasAttributes || dict.Element.HasElements )
					parent.Add( dict.Element );
			}
		}

		private static PointConverter s_pointConverter = new PointConverter();

        public static class EnumReader
        {
            public static object Read ( Type type, object value )
            {
                if ( type.IsEnum == false )
                    throw new ArgumentException ( string.Format ( "The type {0} is not enumerable.", type.ToString ( ) ) );

                switch ( value )
                {
                    case null:
                        break;

                    case string _:
                        string sValue = value as string;
                        if ( Enum.IsDefined ( type, value ) )
                            return Enum.Parse ( type, value  as string );

                        else if ( sValue.Equals ( "Custom", StringComparison.InvariantCultureIgnoreCase ) )
                            return Activator.CreateInstance ( type );

                        else {
                            Logger.Shared.Log ( LogSeverity.Error, "Enumeration string value:{0} doesn't exist in type:{1}", value, type );
                            break;
                        }

                    default:
                        value = Convert.ChangeType ( value, Enum.GetUnderlyingType ( type ) );
                        if ( Enum.IsDefined ( type, value ) )
                            return value;

                        Logger.Shared.Log ( LogSeverity.Warning, "Enumeration value:{0} doesn't exist in type:{1}".FormatWith ( value, type ), "// No values could be found in the enumeration. using default({0}) value.".FormatWith ( Activator.CreateInstance ( type ) ) );
                        break;
                }

                return Activator.CreateInstance ( type );
            }

            public static T Read<T> ( object value )
            {
                return ( T ) Read ( typeof ( T ), value );
            }
        }
    }
}
