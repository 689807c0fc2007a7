// Stand-in for the part of the game's scene files that no scene maker field names (a field's object is
// a blank placeholder, see Engine): per scene, the few objects the game's scripts look for there, made
// when the scene loads, right after its scene maker. A line "PATH: TYPE, TYPE(field=value)" is the
// object at PATH (from a root; a part missing on the way is a blank placeholder) with those components
// in that order, the value set in that enum field. An object named after a field of the scene maker
// is that field's placeholder, put there with its holder; "PATH = FIELD" (or
// "FIELD[N]", an array's element) is that field's placeholder put at PATH under PATH's last name, its
// holder gone. "TABLE | LINE" is the line for each row of that data table, "{column}" standing for the
// row's value.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class SceneContent
	{
		static readonly Dictionary<string, string[]> scenes = new Dictionary<string, string[]>
		{
			// The option dialog holds the sound toggles, so they start when it first shows.
			// The nickname dialog's input is the scene maker's nickInput; the language panel holds a
			// button per language of Csv/language.
			{ "SLobby", new[] {
				"/SceneMaker/optDialog/optDialog/optMuteBgm",
				"/SceneMaker/optDialog/optDialog/optMuteSound",
				"/SceneMaker/nickDialog/nickDialog/inputBg/idInput = nickInput",
				"/SceneMaker/optDialog/optDialog/Dialog/Panel2/Korean: UIButton",
				"/SceneMaker/optDialog/optDialog/Dialog/Panel2/English: UIButton",
				"/SceneMaker/optDialog/optDialog/Dialog/Panel2/Japanese: UIButton" } },
			// The buttons that take the Lobby to League and Mode to a quick start's room.
			{ "Lobby", new[] { "/UI Root/Panel1/modeSelectBtn: lobby_modeSelectBtn" } },
			{ "Mode", new[] { "/UI Root/Panel1/quickStartBtn: mode_quickStartBtn" } },
			// The equipped slots, named as OnEquipedSlotClick reads them.
			{ "Equip", new[] {
				"/SceneMaker/COpen = m_equippedSlotObj[0]",
				"/SceneMaker/BOpen = m_equippedSlotObj[1]",
				"/SceneMaker/AOpen = m_equippedSlotObj[2]",
				"/SceneMaker/SOpen = m_equippedSlotObj[3]" } },
			// The item button (its image shown once an item is held) and the special skill button.
			{ "Game", new[] {
				"/UI Root/Panel1/itemUseBtn: game_itemUseBtn",
				"/UI Root/Panel1/itemUseBtn/itemImg: UISprite",
				"/UI Root/Panel1/specialSkillBtn: game_specialSkillBtn" } },
			// The chat log's lines; a button for each ready item, its toggle flipping before its script; the
			// status bar, showing the gold less the chosen items'.
			{ "Ready", new[] {
				"/SceneMaker/chatGrid/chatGrid/line0: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line1: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line2: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line3: UILabel",
				"Csv/item | /UI Root/items/item{id}: UIToggle, ready_itemBtn(type={id})",
				"Csv/item | /UI Root/items/item{id}/Background: UISprite",
				"/PlayerStatus: lobby_playerStatus" } },
		};

		internal static void Build(string scene, Component maker)
		{
			string[] lines;
			if (!scenes.TryGetValue(scene, out lines))
				return;
			foreach (string line in lines)
			{
				string[] table = line.Split(" | ");
				if (table.Length == 1)
				{
					Make(line, maker);
					continue;
				}
				string[] rows = ((TextAsset)Resources.Load(table[0])).text.Replace("\r", "").Split('\n');
				string[] columns = rows[0].Split(';');
				for (int r = 1; r < rows.Length; r++)
				{
					string[] cells = rows[r].Split(';');
					if (cells.Length != columns.Length)
						continue;	// a blank line
					string made = table[1];
					for (int c = 0; c < columns.Length; c++)
						made = made.Replace("{" + columns[c] + "}", cells[c]);
					Make(made, maker);
				}
			}
		}

		static void Make(string line, Component maker)
		{
			string[] pathAndTypes = line.Split(": ");
			string[] pathAndField = pathAndTypes[0].Split(" = ");
			string[] parts = pathAndField[0].Trim('/').Split('/');
			Transform parent = null;
			for (int i = 0; i < parts.Length - 1; i++)
				parent = Child(parent, parts[i]);
			if (pathAndField.Length == 2)
			{
				string[] fieldAndIndex = pathAndField[1].TrimEnd(']').Split('[');
				object value = maker.GetType().GetField(fieldAndIndex[0]).GetValue(maker);
				if (fieldAndIndex.Length == 2)
					value = ((System.Collections.IList)value)[int.Parse(fieldAndIndex[1])];
				GameObject placeholder = value as GameObject ?? ((Component)value).gameObject;
				GameObject holder = placeholder.transform.parent.gameObject;
				placeholder.name = parts[parts.Length - 1];
				placeholder.transform.SetParent(parent, false);
				Engine.DestroyNow(holder);
				return;
			}
			FieldInfo field = maker.GetType().GetField(parts[parts.Length - 1]);
			if (field != null)
			{
				((Component)field.GetValue(maker)).transform.parent.SetParent(parent, false);
				return;
			}
			GameObject g = Child(parent, parts[parts.Length - 1]).gameObject;
			foreach (string spec in pathAndTypes[1].Split(", "))
			{
				string[] typeAndField = spec.TrimEnd(')').Split('(', '=');
				Component c = g.AddComponent(Engine.FindType(typeAndField[0]));
				if (typeAndField.Length == 3)
				{
					FieldInfo f = c.GetType().GetField(typeAndField[1]);
					f.SetValue(c, Enum.Parse(f.FieldType, typeAndField[2]));
				}
			}
		}

		// The child of that name (a root when parent is null), inactive ones too, or a new placeholder.
		static Transform Child(Transform parent, string name)
		{
			foreach (GameObject o in Engine.objects)
				if (!o.destroyed && o.name == name && o.transform.parent == parent)
					return o.transform;
			GameObject g = new GameObject(name, false);
			g.isPlaceholder = true;
			g.transform.Attach(parent);
			return g.transform;
		}
	}
}
