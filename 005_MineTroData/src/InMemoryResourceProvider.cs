/*
 * Keeps named resources as byte arrays in a dictionary that lasts only as long as this object,
 * identified by a Guid created per instance. LoadImage decodes the stored bytes through ImageUtil
 * on every call. SaveData overwrites an existing name, while AddData picks a free name instead.
 * CleanUp drops every entry not named in a keep list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MineTro.Utils.IO;
using MineTro.Data.Utils;
using System.Drawing;

namespace MineTro.Data
{
	[Serializable]
	internal class InMemoryResourceProvider : IResourceProvider
	{
		#region IResourceProvider Members
		Guid _id = Guid.NewGuid();
		Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();
		
		public Guid ID { get { return this._id; } }
		public Image LoadImage(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Image image = null;
			if (_data.ContainsKey(name))
			{
				byte[] imgdata = _data[name];
				image = ImageUtil.GetImage(imgdata);
				
			}

			return image;
		}

        public bool HasData(string name)
        {
            return _data.ContainsKey(name);
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by the caller alter the stored data; a
        /// missing name gives null.
        /// </summary>
        public byte[] LoadData(string name)
		{
			if (_data.ContainsKey(name))
				return _data[name];
			return null;
		}


		public void RemoveObject(string name)
		{
			if (_data.ContainsKey(name))
				_data.Remove(name);

		}


		public void SaveData(string name, byte[] data)
		{
			_data[name] = data;
		}


		/// <summary>
		/// The stream is read to its end into memory, and the resulting bytes are stored under the
		/// name.
		/// </summary>
		public void SaveData(string name, Stream reader)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				StreamHelper.Copy(reader, stream);
				stream.Seek(0, SeekOrigin.Begin);
				byte[] buffer = stream.ToArray();
				SaveData(name, buffer);
			}
		}

		/// <summary>
		/// If the name is taken, random digits are appended until the name is free, e.g. "img"
		/// becomes "img" followed by digits; the name actually used is returned.
		/// </summary>
		public string AddData(string name, byte[] data)
		{
			string newName = name;
			Random rnd = new Random();
			while (_data.ContainsKey(newName))
				newName = string.Format("{0}{1}", name, rnd.Next().ToString());
			_data[newName] = data;
			return newName;

		}


		public void CleanUp(IEnumerable<string> namesToKeep)
		{
			List<string> keysToRemove = new List<string>();
			// Keys are copied first because removing from the dictionary while enumerating its
			// Keys would throw.
			foreach (string key in this._data.Keys)
			{
				keysToRemove.Add(key);
			}
			foreach (string key in keysToRemove)
			{
				bool remove = true;
				foreach (string keyToKeep in namesToKeep)
				{
					if (keyToKeep == key)
					{
						remove = false;
						break;
					}
				}
				if (remove)
					_data.Remove(key);

			}
		}

		/// <summary>
		/// Exposes the live dictionary rather than a copy.
		/// </summary>
		public IEnumerable<KeyValuePair<string, byte[]>> Data { get { return _data; } }

		#region IDisposable Members

		public void Dispose()
		{
        }

		#endregion

		#endregion
	}
}
