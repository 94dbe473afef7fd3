/*
 * Declares a generic dictionary type that adds no members or behavior to Dictionary.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using MineTro.Utils;

namespace MineTro.Data.Collections;

public class DictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
{
	public DictionaryBase()
	{
	}
}
