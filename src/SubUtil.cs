using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The game's shared helpers: table parsing, grades, numbers and the server answer checks.
/// </summary>
public class SubUtil
{
	static readonly string[] grades = { "C", "B", "A", "A+", "S" };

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
}
