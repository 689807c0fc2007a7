/*
 * Reads named integer constants from the "Csv/const" text asset when the shared instance is first
 * created, and serves them by key.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstManager  {

	private static ConstManager inst;
	private Dictionary<string, int> constMap;
	
	public ConstManager()
	{
		constMap = new Dictionary<string, int>();
		LoadConstData();
	}

	public static ConstManager GetInst()
	{
		if( inst == null )
			inst = new ConstManager();
	
		return inst;
	}
	
	private void LoadConstData()
	{
		//csv load
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/const");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for(int i = 1; i < lines.Length; ++i)
		{
			string[] values = lines[i].Split(';');
			if( values.Length == 0 || values[0].CompareTo(string.Empty) == 0 )
			{
				continue;
			}
			
			if( values[values.Length-1].EndsWith('\r') )
			{
				values[values.Length-1] = values[values.Length-1].Substring(0, values[values.Length-1].Length-1);
			}
			
			string key = values[fieldDic["key"]];
			int value = int.Parse(values[fieldDic["value"]]);
				
			// Add throws ArgumentException on a repeated key, so each key may appear only once in
			// the file. A non-integer value makes int.Parse throw.
			constMap.Add(key, value);
		}		
		
	}
	
	public int GetConstValue(string key)
	{
		// An unknown key throws KeyNotFoundException rather than returning a default.
		return constMap[key];
	}
	
}
