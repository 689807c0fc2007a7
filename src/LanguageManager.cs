/*
 * A lazily created singleton that serves localized strings for Korean, English and Japanese and
 * caches font assets. The constructor picks the current language from a saved preference or the
 * system language, then loads every row of the semicolon-separated language table into three
 * dictionaries that share the same ids. Text and font lookups read the shared _baseLanguage field.
 * The per-user and per-nation helpers overwrite that field, call the ordinary getter, and restore
 * it before returning. Each font getter loads a resource path once and returns the cached
 * component on later calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class LanguageManager
{
	private static LanguageManager inst;

	private string _baseLanguage;

	private Dictionary<string, string> krData;

	private Dictionary<string, string> enData;

	private Dictionary<string, string> japanData;

	private Dictionary<string, tk2dFontData> fontDataTk2d;

	private Dictionary<string, UIFont> fontDataNgui;

	public LanguageManager()
	{
		// An empty saved value counts as unset, so the system language name is used instead.
		if (PlayerPrefs.GetString("localLanguage", string.Empty) == string.Empty)
		{
			_baseLanguage = Application.systemLanguage.ToString();
		}
		else
		{
			_baseLanguage = PlayerPrefs.GetString("localLanguage");
		}
		// This narrows the choice to the three supported names. For example, a system language of
		// French becomes English.
		if (_baseLanguage != "Korean" && _baseLanguage != "Japanese")
		{
			_baseLanguage = "English";
		}
		krData = new Dictionary<string, string>();
		enData = new Dictionary<string, string>();
		japanData = new Dictionary<string, string>();
		fontDataTk2d = new Dictionary<string, tk2dFontData>();
		fontDataNgui = new Dictionary<string, UIFont>();
		// This runs last because LoadLanguageCsv adds rows to the dictionaries created just above.
		LoadLanguageCsv();
	}

	public static LanguageManager GetInst()
	{
		if (inst == null)
		{
			inst = new LanguageManager();
		}
		return inst;
	}

	/// <summary>
	/// Only the country "JP" picks the Japanese font. Any other value picks Korean, which
	/// GetNguiFontData maps to the same font as English.
	/// </summary>
	public UIFont GetNguiFontDataByUser(User user)
	{
		string baseLanguage = _baseLanguage;
		UIFont result;
		if (user.country == "JP")
		{
			// _baseLanguage is swapped and then restored because GetNguiFontData decides only from
			// that field.
			_baseLanguage = "Japanese";
			result = GetNguiFontData();
			_baseLanguage = baseLanguage;
		}
		else
		{
			_baseLanguage = "Korean";
			result = GetNguiFontData();
			_baseLanguage = baseLanguage;
		}
		return result;
	}

	public tk2dFontData GetTk2dFontDataByUser(User user)
	{
		string baseLanguage = _baseLanguage;
		tk2dFontData result;
		if (user.country == "JP")
		{
			_baseLanguage = "Japanese";
			result = GetTk2dFontData();
			_baseLanguage = baseLanguage;
		}
		else
		{
			_baseLanguage = "Korean";
			result = GetTk2dFontData();
			_baseLanguage = baseLanguage;
		}
		return result;
	}

	/// <summary>
	/// Japanese maps to one font and every other language value maps to a second font. The path is
	/// also the cache key, so each asset is loaded at most once per manager.
	/// </summary>
	public tk2dFontData GetTk2dFontData()
	{
		string path = string.Empty;
		if (_baseLanguage == "Japanese")
		{
			path = "Fonts/jpround/jpround_tk2ddata";
		}
		else
		{
			path = "Fonts/ngeb/ngeb_tk2ddata";
		}
		if (fontDataTk2d.ContainsKey(path))
		{
			return fontDataTk2d[path];
		}
		tk2dFontData fontData = (Resources.Load(path) as GameObject).GetComponent<tk2dFontData>();
		fontDataTk2d.Add(path, fontData);
		return fontData;
	}

	public UIFont GetNguiFontData()
	{
		string path = string.Empty;
		if (_baseLanguage == "Japanese")
		{
			path = "Fonts/jpround/jpround";
		}
		else
		{
			path = "Fonts/ngeb/ngeb";
		}
		if (fontDataNgui.ContainsKey(path))
		{
			return fontDataNgui[path];
		}
		UIFont font = (Resources.Load(path, typeof(GameObject)) as GameObject).GetComponent<UIFont>();
		fontDataNgui.Add(path, font);
		return font;
	}

	/// <summary>
	/// The value is not checked and is saved to PlayerPrefs. The next constructor reads it back and
	/// normalizes it, but until then GetText returns an empty string for an unsupported name.
	/// </summary>
	public void SetBaseLanguage(string language)
	{
		_baseLanguage = language;
		PlayerPrefs.SetString("localLanguage", language);
	}

	private void LoadLanguageCsv()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/language");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		// The header row gives each column name its index, so columns can be in any order. A
		// duplicate id makes Dictionary.Add throw.
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(';');
			if (values.Length != 0 && !(values[0].CompareTo(string.Empty) == 0))
			{
				// A CRLF file leaves a '\r' on the last field, which is stripped; an empty last field
				// is kept as it is.
				if (values[values.Length - 1].EndsWith('\r'))
				{
					values[values.Length - 1] = values[values.Length - 1].Substring(0, values[values.Length - 1].Length - 1);
				}
				string key = values[fieldDic["id"]];
				string krText = values[fieldDic["Korean"]];
				string enText = values[fieldDic["English"]];
				string jpText = values[fieldDic["Japanese"]];
				krData.Add(key, krText);
				enData.Add(key, enText);
				japanData.Add(key, jpText);
			}
		}
	}

	public string GetBaseLanguage()
	{
		return _baseLanguage;
	}

	/// <summary>
	/// An unknown key throws KeyNotFoundException. Every '@' becomes a newline, and "#1" is
	/// replaced unless addText is empty. For example, "Wait #1s@" with "5" gives "Wait 5s\n".
	/// </summary>
	public string GetText(string key, string addText)
	{
		string text = string.Empty;
		if (_baseLanguage == "Korean")
		{
			text = krData[key];
		}
		else if (_baseLanguage == "English")
		{
			text = enData[key];
		}
		else if (_baseLanguage == "Japanese")
		{
			text = japanData[key];
		}
		text = text.Replace('@', '\n');
		if (addText != string.Empty)
		{
			text = text.Replace("#1", addText);
		}
		return text;
	}

	public string GetText(string key)
	{
		return GetText(key, string.Empty);
	}

	/// <summary>
	/// nation must be a language name such as "Japanese", not a country code. Any other value gives
	/// an empty string.
	/// </summary>
	public string GetTextNation(string key, string nation)
	{
		string baseLanguage = _baseLanguage;
		_baseLanguage = nation;
		string text = GetText(key);
		_baseLanguage = baseLanguage;
		return text;
	}

	public string GetMarketLink()
	{
		return "https://play.google.com/store/apps/details?id=com.example.chemi";
	}
}
