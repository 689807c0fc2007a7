/*
 * Pairs a Friend with the index of the reusable cell showing it.
 */
using UnityEngine;

public class FriendSlotData : IReuseCellData 
{
	public int _cellIdx;
	public int cellIdx
	{
		get
		{
			return _cellIdx;
		}
		set
		{
			_cellIdx = value;
		}
	}

	public Friend data;
}
