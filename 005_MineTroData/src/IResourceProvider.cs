/*
 * A disposable, ID-tagged store of named binary resources: load them as an image or as bytes, save
 * from bytes or a stream, remove one, and run CleanUp with the names to keep.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MineTro.Data.Utils;

namespace MineTro.Data
{
	internal interface IResourceProvider:IDisposable
	{
		Guid ID { get; }

		Image LoadImage(string name);
		byte[] LoadData(string name);
		bool HasData(string name);
		void RemoveObject(string name);
		
		void SaveData(string name, byte[] data);
		void SaveData(string name, Stream reader);
		
		void CleanUp(IEnumerable<string> namesToKeep);

		string AddData(string name, byte[] data);
	}
}
