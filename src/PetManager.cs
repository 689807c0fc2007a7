/*
 * A lazily created singleton that loads the semicolon-separated pet table into a dictionary of Pet
 * objects keyed by id. It also caches pet model assets by resource name. Building each Pet asks
 * the ExpTable singleton for that pet's maximum level, so the ExpTable lookup must succeed when
 * this manager is first used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PetManager
{
	private static PetManager inst;

	private Dictionary<string, UnityEngine.Object> cachedPetModel;

	private Dictionary<int, Pet> petDictionary;

	public PetManager()
	{
		cachedPetModel = new Dictionary<string, UnityEngine.Object>();
		petDictionary = new Dictionary<int, Pet>();
		LoadPetCsv();
	}

	public static PetManager GetInst()
	{
		if (inst == null)
		{
			inst = new PetManager();
		}
		return inst;
	}

	private void LoadPetCsv()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/pet");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(';');
			if (values.Length != 0 && !(values[0].CompareTo(string.Empty) == 0))
			{
				if (values[values.Length - 1].EndsWith('\r'))
				{
					values[values.Length - 1] = values[values.Length - 1].Substring(0, values[values.Length - 1].Length - 1);
				}
				int id = int.Parse(values[fieldDic["id"]]);
				string name = values[fieldDic["name"]];
				string resName = values[fieldDic["resName"]];
				// The skill column holds a list of skill ids, which is parsed into an int array.
				int[] skills = SubUtil.GetIntArrayStr(values[fieldDic["skillCsvIds"]]);
				int needLevel = int.Parse(values[fieldDic["needLevel"]]);
				int gold = int.Parse(values[fieldDic["gold"]]);
				int gem = int.Parse(values[fieldDic["gem"]]);
				string explain = values[fieldDic["explain"]];
				// '@' marks a line break in the table text, as in LanguageManager.GetText.
				explain = explain.Replace('@', '\n');
				Pet pet = new Pet(id, name, resName, ExpTable.GetInst().GetPetMaxLevel(id), needLevel, gold, gem, skills, explain);
				// A later row with the same id replaces an earlier one.
				petDictionary[id] = pet;
			}
		}
	}

	/// <summary>
	/// This returns the live dictionary, not a copy, so changes made by a caller affect this
	/// manager.
	/// </summary>
	public Dictionary<int, Pet> GetPetMap()
	{
		return petDictionary;
	}

	public UnityEngine.Object GetPetObj(string petResName)
	{
		if (!cachedPetModel.ContainsKey(petResName))
		{
			// Models are loaded from a folder named after the resource and are cached, including a
			// null result.
			cachedPetModel[petResName] = Resources.Load("Maps/pet/" + petResName + "/" + petResName);
		}
		return cachedPetModel[petResName];
	}

	public Pet GetPetInfo(int petId)
	{
		// An unknown id throws KeyNotFoundException.
		return petDictionary[petId];
	}
}
