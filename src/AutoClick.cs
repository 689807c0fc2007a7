/*
 * Singleton holder of feature toggles and tuning values that other components read through
 * Instance, which each Awake overwrites with the latest instance.
 */
using UnityEngine;

public class AutoClick : MonoBehaviour
{
	/// <summary>
	/// Null until an AutoClick has awoken, so readers such as DebugMap depend on Awake order.
	/// </summary>
	public static AutoClick Instance
	{
		get
		{
			return AutoClick.instance;
		}
		private set
		{
			AutoClick.instance = value;
		}
	}

	private void Awake()
	{
		this.RegisterInstance();
	}

	private void RegisterInstance()
	{
		AutoClick.Instance = this;
	}

	public bool clickEnabled;

	public bool skillEnabled;

	public bool moveEnabled;

	public bool autoBattle;

	public bool notification;

	public bool debugMap;

	public bool instantSocialClick;

	public bool instantGame;

	public bool is_sequential_mode;

	public bool isWorking;

	private static AutoClick instance;

	public float clickChance = 0.9f;

	public string targetName = "player";

	public int maxClicks = 500;

	public int clickDelayMs = 250;

	public float minWait = 1f;

	public float maxWait = 4f;
}
