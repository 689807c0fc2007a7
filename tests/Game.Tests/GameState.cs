using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh game for each test: the engine emptied, the settings cleared and every singleton of the
// game (a static field of its own type) dropped, as at a new start.
static class GameState
{
	public static void Reset()
	{
		Engine.Reset();
		PlayerPrefs.DeleteAll();
		foreach (Type t in typeof(PlayerManager).Assembly.GetTypes())
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.FieldType == t && !f.IsInitOnly && !f.IsLiteral)
					f.SetValue(null, null);
	}
}
