/*
 * Gives game objects a display name that is looked up through the global localization manager and
 * cached until the current language changes. Each subclass stores its own lookup key and reads and
 * writes it as a small JSON object. On Copy, each builds a fresh instance with the same key and an
 * empty cache. StringWithDescriptionNameData splits one entry into a name and a description,
 * filling both caches in one pass, while ComplexNameData supplies only JSON handling for a list of
 * indexes.
 */
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;
using ScottGarland;

public abstract class AbstractNameData : IDuplicatable<AbstractNameData>
{
	/// <summary>
	/// Null means nothing is cached yet; together with _language it decides whether GetName must
	/// look up again.
	/// </summary>
	protected string _cachedName;
	protected LocalizationManager.Languages _language;

	protected AbstractNameData()
	{
		_cachedName = null;
		_language = LocalizationManager.Languages.Undefined;
	}

	public abstract string GetName();
	public abstract AbstractNameData Copy();

	/// <summary>
	/// Subclasses override this and GetJSON; the base versions only log an error, and GetJSON also
	/// returns an empty object.
	/// </summary>
	protected virtual void LoadJSON(JSONObject json)
	{
		UnityEngine.Debug.LogError("NOT IMPLEMENTED");
	}
	
	public virtual JSONObject GetJSON()
	{
		UnityEngine.Debug.LogError("NOT IMPLEMENTED");
		return new JSONObject();
	}
}

public class EntryNameData : AbstractNameData
{	
	protected LocalizationManager.Entries _entry;

	public EntryNameData(LocalizationManager.Entries newEntry)
	{
		this._entry = newEntry;
	}

	/// <summary>
	/// The base constructor runs first, so the cache starts empty before LoadJSON fills the key.
	/// </summary>
	public EntryNameData(JSONObject json)
	{
		LoadJSON(json);
	}
	
	protected override void LoadJSON(JSONObject json)
	{
		// The entry is stored by its integer value under "e", so reordering the enum would change
		// what saved data refers to.
		_entry = (LocalizationManager.Entries)(int)json.GetNumber("e");
	}

	public override string GetName()
	{
		LocalizationManager.Languages currentLanguage = MainManager.Instance.GlobalLocalization.CurrentLanguage;
		// A name cached in one language is looked up again on the first call after CurrentLanguage
		// changes, then reused.
		if(_cachedName == null || _language != currentLanguage)
		{
			_cachedName = MainManager.Instance.GlobalLocalization.GetEntry(_entry);
			_language = currentLanguage;
		}
		return _cachedName;
	}
	
	public override JSONObject GetJSON()
	{
		JSONObject toReturn = new JSONObject
		{
			{"e", (int)_entry}
		};
		return toReturn;
	}
	
	public override AbstractNameData Copy()
	{
		// The new instance starts with an empty cache and looks the name up on first use.
		return new EntryNameData(_entry);
	}
}

public class IndexedEntryNameData : AbstractNameData
{	
	protected LocalizationManager.IndexedEntries _entry;
	protected int _index;
	
	public IndexedEntryNameData(LocalizationManager.IndexedEntries newEntry, int newIndex)
	{
		this._entry = newEntry;
		this._index = newIndex;
	}
	
	public IndexedEntryNameData(JSONObject json)
	{
		LoadJSON(json);
	}
	
	protected override void LoadJSON(JSONObject json)
	{
		_entry = (LocalizationManager.IndexedEntries)(int)json.GetNumber("e");
		// "i" holds the index, beside the entry under "e".
		_index = (int)json.GetNumber("i");
	}
	
	public override string GetName()
	{
		LocalizationManager.Languages currentLanguage = MainManager.Instance.GlobalLocalization.CurrentLanguage;
		if(_cachedName == null || _language != currentLanguage)
		{
			_cachedName = MainManager.Instance.GlobalLocalization.GetIndexedEntry(_entry, _index);
			_language = currentLanguage;
		}
		return _cachedName;
	}
	
	public override JSONObject GetJSON()
	{
		JSONObject toReturn = new JSONObject
		{
			{"e", (int)_entry},
			{"i", _index}
		};
		return toReturn;
	}
	
	public override AbstractNameData Copy()
	{
		return new IndexedEntryNameData(_entry, _index);
	}
}

public class StringNameData : AbstractNameData
{	
	protected string _id;
	
	public StringNameData(string newID)
	{
		this._id = newID;
	}
	
	public StringNameData(JSONObject json)
	{
		LoadJSON(json);
	}
	
	protected override void LoadJSON(JSONObject json)
	{
		// In this class "i" holds the string id, not an index.
		_id = json.GetString("i");
	}
	
	public override string GetName()
	{
		LocalizationManager.Languages currentLanguage = MainManager.Instance.GlobalLocalization.CurrentLanguage;
		if(_cachedName == null || _language != currentLanguage)
		{
			_cachedName = MainManager.Instance.GlobalLocalization.GetStringEntry(_id);
			_language = currentLanguage;
		}
		return _cachedName;
	}
	
	public override JSONObject GetJSON()
	{
		JSONObject toReturn = new JSONObject
		{
			{"i", _id}
		};
		return toReturn;
	}
	
	public override AbstractNameData Copy()
	{
		return new StringNameData(_id);
	}
}

// Same name/description or string data, except with a pipe | in the middle that separates 2 strings entries
// once split by character |. Example "Ice Weapon|The freezing powers of the frozen lands of the north..."; where
// "Ice Weapon" would be the first string from the entry and "The freezing powers" would be the second one
public class StringWithDescriptionNameData : StringNameData
{	
	protected string _cachedDescription;
	
	public StringWithDescriptionNameData(string newID) : base(newID)
	{
		_cachedDescription = null;
	}

	public override string GetName()
	{
		LocalizationManager.Languages currentLanguage = MainManager.Instance.GlobalLocalization.CurrentLanguage;
		if(_cachedName == null || _language != currentLanguage)
		{
			string tempString = MainManager.Instance.GlobalLocalization.GetStringEntry(_id);
			// The entry must contain '|'; otherwise IndexOf returns -1 and Substring throws
			// ArgumentOutOfRangeException.
			_cachedName = tempString.Substring(0, tempString.IndexOf('|'));
			// For "A|BC" the pipe is at 1, so the name is "A" and the description is Substring(2,
			// 2), "BC". Only the first pipe splits.
			_cachedDescription = tempString.Substring(tempString.IndexOf('|') + 1, tempString.Length - (tempString.IndexOf('|') + 1));
			_language = currentLanguage;
		}
		return _cachedName;
	}

	public string GetDescription()
	{
		LocalizationManager.Languages currentLanguage = MainManager.Instance.GlobalLocalization.CurrentLanguage;
		// Checks the description cache rather than the name cache, but refills both exactly as
		// GetName does.
		if(_cachedDescription == null || _language != currentLanguage)
		{
			string tempString = MainManager.Instance.GlobalLocalization.GetStringEntry(_id);
			_cachedName = tempString.Substring(0, tempString.IndexOf('|'));
			_cachedDescription = tempString.Substring(tempString.IndexOf('|') + 1, tempString.Length - (tempString.IndexOf('|') + 1));
			_language = currentLanguage;
		}
		return _cachedDescription;
	}

	public override AbstractNameData Copy()
	{
		// Keeps only the id; both caches of the copy start empty.
		return new StringWithDescriptionNameData(_id);
	}
}

public abstract class ComplexNameData : AbstractNameData
{
	protected List<int> _indexesList;

	protected ComplexNameData(List<int> newIndexesList)
	{
		_indexesList = newIndexesList;
	}

	protected override void LoadJSON(JSONObject json)
	{
		// Replaces any existing list with a fresh one built from the "i" array, each number cast
		// to int.
		_indexesList = new List<int>();
		JSONArray tempIndexesList = json.GetArray("i");
		foreach(JSONValue value in tempIndexesList)
		{
			_indexesList.Add((int)value.Number);
		}
	}
	
	public override JSONObject GetJSON()
	{
		JSONObject toReturn = new JSONObject();
		JSONArray tempIndexesList = new JSONArray();
		foreach(int value in _indexesList)
		{
			// Writes the indexes in list order, so LoadJSON rebuilds the same sequence.
			tempIndexesList.Add(value);
		}
		toReturn.Add("i", tempIndexesList);

		return toReturn;
	}
}
