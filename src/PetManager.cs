using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Singleton of pet rows from Csv/pet, keyed by id, plus a cache of loaded pet models.
/// </summary>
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
		string[] array = text.Split('\n');
		Dictionary<string, int> dictionary = SubUtil.SplitField(array[0]);
		for (int i = 1; i < array.Length; i++)
		{
			string[] array2 = array[i].Split(';');
			if (array2.Length != 0 && !(array2[0].CompareTo(string.Empty) == 0))
			{
				if (array2[array2.Length - 1].EndsWith('\r'))
				{
					array2[array2.Length - 1] = array2[array2.Length - 1].Substring(0, array2[array2.Length - 1].Length - 1);
				}
				int num = int.Parse(array2[dictionary["id"]]);
				string name = array2[dictionary["name"]];
				string resName = array2[dictionary["resName"]];
				int[] intArrayStr = SubUtil.GetIntArrayStr(array2[dictionary["skillCsvIds"]]);
				int needLevel = int.Parse(array2[dictionary["needLevel"]]);
				int gold = int.Parse(array2[dictionary["gold"]]);
				int gem = int.Parse(array2[dictionary["gem"]]);
				string explain = array2[dictionary["explain"]];
				// '@' in the explain text marks a line break.
				explain = explain.Replace('@', '\n');
				// Needs ExpTable loaded first for the pet's max level; a repeated id overwrites
				// the earlier pet.
				Pet value = new Pet(num, name, resName, ExpTable.GetInst().GetPetMaxLevel(num), needLevel, gold, gem, intArrayStr, explain);
				petDictionary[num] = value;
			}
		}
	}

	public Dictionary<int, Pet> GetPetMap()
	{
		return petDictionary;
	}

	public UnityEngine.Object GetPetObj(string petResName)
	{
		if (!cachedPetModel.ContainsKey(petResName))
		{
			// Loads Maps/pet/<name>/<name>; a missing model caches null.
			cachedPetModel[petResName] = Resources.Load("Maps/pet/" + petResName + "/" + petResName);
		}
		return cachedPetModel[petResName];
	}

	public Pet GetPetInfo(int petId)
	{
		// Throws for an id not in the sheet.
		return petDictionary[petId];
	}
}
