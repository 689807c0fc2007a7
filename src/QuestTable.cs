/*
 * Maps milestone counts and scores to achievement ID strings and reports a matched achievement as
 * fully complete through Unity's Social API when the player is signed in. The constructor fills
 * the maps once; callers pass a current count or score to a QuestCheck method, which looks up an
 * ID and hands it to CompleteQuest.
 */
using UnityEngine;
using System.Collections.Generic;

class QuestTable {

	static QuestTable instance = null;

	Dictionary <int, string> questWinRepeatCnt;
	Dictionary <int, string> questCharCnt;
	Dictionary <int, string> questPickCnt;
	Dictionary <int, string> questBestScore;
	Dictionary <int, string> questTotalScore;


	public QuestTable()
	{
		questWinRepeatCnt = new Dictionary <int, string>();
		questCharCnt = new Dictionary <int, string>();
		questPickCnt = new Dictionary <int, string>();
		questBestScore = new Dictionary <int, string>();
		questTotalScore = new Dictionary <int, string>();
		
		LoadQuestData();
	}

    public static QuestTable GetInst()
    {
        if (instance == null)
        {
            instance = new QuestTable();
        }
        
        return instance;
    }

	void LoadQuestData() 
	{
		// 연승
		questWinRepeatCnt.Add(1, "ACHIEVEMENT_ID_WIN_1");
		questWinRepeatCnt.Add(3, "ACHIEVEMENT_ID_WIN_3");
		questWinRepeatCnt.Add(  10, "ACHIEVEMENT_ID_WIN_10");
		questWinRepeatCnt.Add(  20, "ACHIEVEMENT_ID_WIN_20");
		questWinRepeatCnt.Add(  40, "ACHIEVEMENT_ID_WIN_40");
		questWinRepeatCnt.Add(  60, "ACHIEVEMENT_ID_WIN_60");
		questWinRepeatCnt.Add(  80, "ACHIEVEMENT_ID_WIN_80");
		questWinRepeatCnt.Add( 100, "ACHIEVEMENT_ID_WIN_100");

		// 케릭터 수집.
		questCharCnt.Add( 10, "ACHIEVEMENT_ID_CHAR_10");

		// 획득 아령 갯수
		questPickCnt.Add( 30, "ACHIEVEMENT_ID_PICK_30");


		questTotalScore.Add( 100000, "ACHIEVEMENT_ID_TOTAL_SCORE_100000");
	}

	/// <summary>
	/// Fires only on an exact key match: 3 reports ACHIEVEMENT_ID_WIN_3, while 4 reports nothing.
	/// </summary>
	public void QuestCheckWinRepeatCnt(int cnt)
	{
		if(questWinRepeatCnt.ContainsKey(cnt))
		{
			string quest_Id = questWinRepeatCnt[cnt];
			
			CompleteQuest(quest_Id);
		}
	}

	public void QuestCheckCharCnt(int cnt)
	{
		if(questCharCnt.ContainsKey(cnt))
		{
			string quest_Id = questCharCnt[cnt];

			CompleteQuest(quest_Id);
		}
	}

	public void QuestCheckPickCnt(int cnt)
	{
		if(questPickCnt.ContainsKey(cnt))
		{
			string quest_Id = questPickCnt[cnt];

			CompleteQuest(quest_Id);
		}
	}

	public void QuestCheckBestScore(int cnt)
	{
		foreach(KeyValuePair<int, string> data in questBestScore)
		{
			// Strict comparison: the first enumerated entry whose key is below the score is
			// reported and the loop stops, so at most one achievement is reported per call.
			if(cnt > data.Key)
			{
				string quest_Id = data.Value;

				CompleteQuest(quest_Id);

				break;
			}
		}
	}

	public void QuestCheckTotalScore(int cnt)
	{
		foreach(KeyValuePair<int, string> data in questTotalScore)
		{
			// A score of 100001 reports ACHIEVEMENT_ID_TOTAL_SCORE_100000, while exactly 100000
			// does not.
			if(cnt > data.Key)
			{
				string quest_Id = data.Value;

				CompleteQuest(quest_Id);

				break;
			}
		}				
	}

	void CompleteQuest(string strPropName)
	{
		// Without authentication the method returns without reporting anything.
		if(PlayerManager.GetInst().IS_GPGS_AUTHENTICATED)
		{
			// 100.0 is full progress; the callback only logs the ID and whether the report
			// succeeded.
			Social.ReportProgress(
				strPropName, 
				100.0, 
				(success) => {
					MonoBehaviour.print("Quest(" + strPropName + ") : " + success);
				}
			);
		}
	}
}
