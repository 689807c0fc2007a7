using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Json;

/// <summary>
/// The game's shared helpers: table parsing, grades, numbers and the server answer checks.
/// </summary>
public class SubUtil
{
	static readonly string[] grades = { "C", "B", "A", "A+", "S" };
	// Countries with a flag sprite ("game_flag_" + code), and how often a computer player comes from each.
	static readonly string[] countries = { "KR", "JP", "US", "CN", "TW" };
	static readonly int[] countryRates = { 40, 25, 15, 10, 10 };
	static readonly string[] nickWords = { "Swift", "Brave", "Lucky", "Sly", "Tiny", "Mighty" };
	static readonly string[] nickNames = { "Fox", "Bear", "Cat", "Owl", "Wolf", "Mole" };
	static int countryRateTotal;
	static System.Random random = new System.Random();

	// Server time (seconds) less the seconds since start, set at login.
	public static int shiftTime;

	// Header line of a table: column name to its index.
	public static Dictionary<string, int> SplitField(string line)
	{
		Dictionary<string, int> fieldDic = new Dictionary<string, int>();
		string[] names = line.Trim().Split(';');
		for (int i = 0; i < names.Length; ++i)
			fieldDic[names[i].Trim()] = i;
		return fieldDic;
	}

	// A ','-separated cell; an empty cell is an empty array.
	public static int[] GetIntArrayStr(string str)
	{
		return Array.ConvertAll(SplitArray(str), s => int.Parse(s));
	}

	public static float[] GetFloatArrayStr(string str)
	{
		return Array.ConvertAll(SplitArray(str), s => float.Parse(s, CultureInfo.InvariantCulture));
	}

	static string[] SplitArray(string str)
	{
		return str.Trim().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	}

	// Grade letters C, B, A, A+, S are 1 to 5.
	public static int Grade2Num(string grade)
	{
		return Array.IndexOf(grades, grade.Trim()) + 1;
	}

	public static string Num2Grade(int num)
	{
		return grades[num - 1];
	}

	// A server answer holding "fail": {"code", "message"} is a failure; it is logged.
	public static bool FailCheckLog(JsonObjectCollection json)
	{
		int errorCode;
		string message;
		return FailCheckLog(json, out errorCode, out message);
	}

	// errorCode is 0 and message empty when the answer is no failure.
	public static bool FailCheckLog(JsonObjectCollection json, out int errorCode, out string message)
	{
		errorCode = 0;
		message = string.Empty;
		JsonObjectCollection fail = (JsonObjectCollection)json["fail"];
		if (fail == null)
			return false;
		errorCode = int.Parse(fail["code"].GetValue().ToString());
		message = fail["message"].GetValue().ToString();
		Debug.Log("fail " + errorCode + " : " + message);
		return true;
	}

	public static int GetServerTime()
	{
		return shiftTime + (int)Time.realtimeSinceStartup;
	}

	// 1234567 gives "1,234,567".
	public static string GetCommaNum(int num)
	{
		return num.ToString("#,0", CultureInfo.InvariantCulture);
	}

	// The message to show for a nickname the game does not take, or empty: letters and digits only,
	// up to twelve.
	public static string CheckNickname(UILabel textBox)
	{
		string nick = textBox.text;
		if (nick.Length > 12 || !Array.TrueForAll(nick.ToCharArray(), char.IsLetterOrDigit))
			return LanguageManager.GetInst().GetText("NOT_SPECIAL_CHAR");
		return string.Empty;
	}

	// The draws below repeat on every client seeded alike.
	public static void SetRandomSeed(int seed)
	{
		random = new System.Random(seed);
	}

	public static string GenerateRandomNick()
	{
		return nickWords[random.Next(nickWords.Length)] + nickNames[random.Next(nickNames.Length)] + random.Next(10, 100);
	}

	public static void SetupCountryProb()
	{
		countryRateTotal = 0;
		foreach (int rate in countryRates)
			countryRateTotal += rate;
	}

	public static string GetRandomCountry()
	{
		int draw = random.Next(countryRateTotal);
		for (int i = 0; i < countries.Length; ++i)
		{
			draw -= countryRates[i];
			if (draw < 0)
				return countries[i];
		}
		return countries[0];
	}

	public static bool IsExistFlag(string country)
	{
		return Array.IndexOf(countries, country) >= 0;
	}
}
