/*
 * Holds the players of the current room in join order, together with a map from srl to user, and
 * keeps the two in step through AddUser and RemoveUser. MatchServer passes in the raw JSON of
 * match messages, which is parsed here into User objects. myUser is the local player and is
 * replaced by the fresh object when the whole list is reloaded. Units of players who leave during
 * a game are queued for GetOutedUnit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Json;

public class UserManager 
{
	// 로비에 있는 사람.	
	public User		myUser;

	/// <summary>
	/// Order matters: IsRoomMaster compares index 0 with myUser, and GetUser(i) follows this order.
	/// </summary>
	private List<User> m_users = new List<User>();
	private List<Unit> m_outedUnits = new List<Unit>();
	private Dictionary<string, User> m_userMap = new Dictionary<string, User>();

	public UserManager()
	{
		myUser = null;
	}	

	public static UserManager m_inst = null;
	public static UserManager GetInst()
	{
		if (m_inst == null)
		{
			m_inst = new UserManager();
		}
		return m_inst;
	}

	public int GetUserCount() { return m_users.Count; }

	public int GetUserIndex(string srl)
	{
		for (int i=0; i<m_users.Count; i++) 
		{
			if (m_users[i].m_srl == srl) 
			{
				return i;
			}
		}
		return -1;
	}

	public void UserReadyUpdate(string msg)
	{
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection root = (JsonObjectCollection)(parser.Parse(msg) as JsonObjectCollection)["ref"];
		string srl =  root["userId"].GetValue().ToString();
	}

	public User OtherUserJoin(string msg) 
	{
		MonoBehaviour.print(msg);
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection root = (JsonObjectCollection)(parser.Parse(msg) as JsonObjectCollection)["ref"];
		JsonObjectCollection brief = (JsonObjectCollection)root["brief"];

		User newUser = new User();
		newUser.m_srl = root["srl"].GetValue().ToString();
		newUser.m_isOnline = false;
		newUser.SetBriefInfo(brief);
		AddUser(newUser);

		return newUser;		
	}

	public void UserOut(string msg)
	{
		JsonTextParser parser = new JsonTextParser();
		JsonObjectCollection root = (JsonObjectCollection)(parser.Parse(msg) as JsonObjectCollection)["ref"];
		
		string outUserSrl =  root["outUserSrl"].GetValue().ToString();
		// The Dictionary indexer throws KeyNotFoundException for an srl that is not in the room.
		RemoveUser(m_userMap[outUserSrl]);
	}

	public void ResetData()
	{
		foreach (User u in m_users) 
		{
			// Bots keep their online flag.
			if (u.isAI == false) 
			{
				u.m_isOnline = false;
			}
		} 
	}

	public void RefreshUserList(string msg)
	{
		Clear();

		MonoBehaviour.print(msg);

		JsonTextParser parser = new JsonTextParser();
		
		JsonObjectCollection root = (JsonObjectCollection)(parser.Parse(msg) as JsonObjectCollection)["ref"];
		JsonObjectCollection data = (JsonObjectCollection)root["data"];
		JsonArrayCollection users = (JsonArrayCollection)data["users"];
		foreach (JsonObject obj in users)
		{
			JsonObjectCollection user = (JsonObjectCollection)obj;
			JsonObjectCollection brief = (JsonObjectCollection)user["brief"];
			
			User newUser = new User();
			newUser.m_srl = user["srl"].GetValue().ToString();
			newUser.m_isOnline = true;
			newUser.SetBriefInfo(brief);

			// myUser must already be set. The matching entry replaces it, so myUser becomes the
			// very object in the list that IsRoomMaster compares against.
			if (newUser.m_srl == myUser.m_srl) 
			{
				myUser = newUser;
			}

			AddUser(newUser);	
		}	
	}

	public User GetUser(int i) 
	{
		if (m_users.Count > i) 
		{
			return m_users[i];
		}
		return null;
	}

	public User GetUser(string srl)
	{
		return m_userMap[srl];
	}

	public void RemoveUser(User user)
	{
		// Only in game and only for a living unit; GetOutedUnit hands the queued units back one
		// per call, oldest first.
		if (MatchServer.GetInst().GetStep() == (int)ServerStep.IN_GAME && !user.unit.isDead) 
		{
			m_outedUnits.Add(user.unit);
		}
		m_users.Remove(user);
		m_userMap.Remove(user.m_srl);
	}

	public Unit GetOutedUnit()
	{
		Unit unit = null;
		if (m_outedUnits.Count > 0) 
		{
			unit = m_outedUnits[0];
			m_outedUnits.RemoveAt(0);
		}
		return unit;	
	}

	public void AddUser(User user)
	{
		m_users.Add(user);
		// Dictionary.Add throws on a duplicate srl.
		m_userMap.Add(user.m_srl, user);
	}

	public void Clear()
	{
		m_outedUnits.Clear();
		m_users.Clear();
		m_userMap.Clear();
	}

	public bool IsRoomMaster()
	{
		// Compares by reference, so it holds only when myUser is the object stored by
		// RefreshUserList; with an empty list, m_users[0] throws.
		return m_users[0] == myUser;
	}

}
