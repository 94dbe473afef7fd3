	/*
	 * Reads an XML property list file into Foundation objects. ReadDict loads the file, takes the
	 * last top-level node as the root and passes the root's first child to ReadNode. ReadNode
	 * calls itself for dict and array elements and builds strings and data objects directly.
	 */
	using System;
	using System.IO;
	using GNUstep.Foundation;
	using System.Xml;

	namespace MineTro.GUI
	{
		// Import old style pList data
		public class OldStyleData
		{
			public static NSDictionary ReadDict(string filename)
			{
				if (filename == null) throw new ArgumentNullException();
				bool exists = File.Exists(filename);
				// A null filename throws, but a file that does not exist returns null.
				if (!exists) return null;

				XmlDocument doc = new XmlDocument();
				doc.Load(filename);

				// The root is taken as the last node, so any declaration or doctype placed before
				// it is skipped.
				XmlNode root = doc.ChildNodes[doc.ChildNodes.Count - 1];
				return (NSDictionary) ReadNode(root.ChildNodes[0]);
			}

			// read value stored in XMLNode object
			static id ReadNode(XmlNode xNode)
			{
				switch (xNode.LocalName)
				{
					case "dict":
						NSMutableDictionary mDict = new NSMutableDictionary();
						mDict.InitWithCapacity((uint) (xNode.ChildNodes.Count / 2));
						// A dict's children alternate between a key and its value, so 6 children
						// give 3 entries.
						for (int i = 0; i < xNode.ChildNodes.Count; i += 2)
						{
							NSString key = new NSString(xNode.ChildNodes[i].InnerText);
							id value = ReadNode( xNode.ChildNodes[ i + 1 ] );
							mDict.SetObjectForKey(value, key);
						}
						return mDict;

					case "array":
						NSMutableArray mArray = new NSMutableArray();
						mArray.InitWithCapacity( (uint)xNode.ChildNodes.Count );
						for ( int i = 0; i < xNode.ChildNodes.Count; ++i )
						{
							mArray.AddObject( ReadNode( xNode.ChildNodes[ i ] ) );
						}
						return mArray;

					case "string":
						return new NSString(xNode.InnerText);

					case "data":
						return new NSData(Convert.FromBase64String(xNode.InnerText));
				}
				// Any other element name prints a message and yields null, and that null is stored
				// as the dict value or array element.
				Console.WriteLine("Unknown Node " + xNode.Name);
				return null;
			}
		}
	}
