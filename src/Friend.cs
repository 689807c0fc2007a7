/*
 * Ranking entry for a friend; sorting by CompareTo puts the entry marked by SetMe first and orders
 * the rest by ascending rank.
 */
using System;
using UnityEngine;

public class Friend : IComparable<Friend>
{
	private string _name;
	private string _showName;

	private bool _isAllowMsg;

	private int _rankPoint;
	private int _rank;
	private int _age;

	private bool _isMe;

	public Friend(string id, string showName, int rankPoint, int age)
	{
		// The id is kept in _name, separate from the display name.
		_name = id;
		_showName = showName;
		_rankPoint = rankPoint;
		_age = age;

		_isMe = false;
		_isAllowMsg = true;
	}

	public void SetMe()
	{
		_isMe = true;
	}

	public int GetRank()
	{
		return _rank;
	}

	public string GetShowName()
	{
		return _showName;
	}

	public int GetScore()
	{
		return _rankPoint;
	}

	public bool IsMe()
	{
		return _isMe;
	}

	public void SetRank(int rank)
	{
		_rank = rank;
	}

	public void SetRankPoint(int score)
	{
		_rankPoint = score;
	}

	public void SetShowName(string showName)
	{
		_showName = showName;
	}

	public bool IsAllowMsg()
	{
		return _isAllowMsg;
	}

	public int CompareTo(Friend other)
	{
		if(this == other)
			return 0;
		
		// The local player sorts ahead of everyone regardless of rank value.
		if(_isMe || other._isMe)
		{
			if(_isMe)
				return -1;
			
			return 1;
		}

		// Example: rank 3 sorts before rank 5; equal ranks compare as 0.
		if(GetRank() < other.GetRank())
			return -1;
		
		if(GetRank() > other.GetRank())
			return 1;

		return 0;
	}
}
