/*
 * Keeps the local player's own Friend record and a list of friends in one shared instance. Friends
 * are appended as given, with no duplicate check, and callers receive the live list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendManager  {
	private static FriendManager inst;
	private List<Friend> friendList;
	private Friend me;
	public FriendManager()
	{
		this.friendList = new List<Friend>();
	}
	
	public static FriendManager GetInst()
	{
		if( inst == null )
			inst = new FriendManager();
	
		return inst;
	}
	
	public void AddFriend(Friend friend)
	{
		this.friendList.Add(friend);
	}
	
	public void SetMe(Friend friend)
	{
		this.me = friend;
	}
	
	public Friend GetMe()
	{
		return this.me;
	}
	
	public List<Friend> GetFriendList()
	{
		return this.friendList;
	}
	
}
