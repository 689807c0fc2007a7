using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A skill definition with parallel per-index base and add values, and min/max show values stored
/// in pairs.
/// </summary>
public class Skill
{

    /// <summary>
    /// 스킬 타입 - 숫자 규칙은 :: 100의 배수로 하고, 새로운 스킬 추가시 다른 것 삽입하면 파일 수정 필요해짐.
    /// 따라서 추가시 끝에다가만 추가해 주세요
    /// </summary>
	public enum SkillType
	{
		// ----- 캐릭터 스킬 (1자리가 타입을 결정.) -------------
		//술래가 먹었을 때
		StunTimeReduce = 100,		//술래시 스턴 감소

		//턴투힐 했을 때
		BuffPowerUp = 200,			//상태이상 버프 증가
		DebuffMyPowerReduce = 300,	//상태이상 저주 감소
		
		GetGoldIncrease = 400,		//획득골드증가
		HpUp = 500,					//체력증가
		OpenBoxTimeReduce = 600,    //상자 여는 시간 감소
		DebuffPowerIncrease = 700,  //저주계열 버프 강화
		GetExpIncrease = 800,       //경험치 획득시 보상 증가


		GetRankPointIncrease = 900, //랭킹 포인트 획득시 증가
		// ---------  보유 스킬 (10자리까지 고유하게.) ---------------
		//item 넷
		NetAttackStun = 1000,		//넷어택 - 마비
		NetAttackMySpeedUp = 1001,	//넷어택 - 내 스피드 상승
		NetAttackSpeedReduce = 1002,//넷어택 - 스피드 감소
		NetAttackSpeedReduceTime = 1003,
		//item 유령화(투명화)
		TransparentMySpeedUp = 1100,//투명화 - 내 스피드 상승
		//item increased speed
		SpeedItemUp = 1200,			//가속
		//item trap
		TrapStunTimeUp = 1300,		//트랩
		//item pin
		TagHpReduce = 1400,
		//회복속도
		SpUp = 1500,                //회복속도 증가
		// ---------  캐릭터 패시브 스킬 (1자리 타입 + 10자리까지 고유) ---------------
		HPReduceDefence = 1600,		//잡히면 감염수치 감소
		SPReduceDefence = 1700,		//무적이면 줄이지 않음
		
		//보(아이템박스, 저주상자 열린 후 열때까지 조정)
		OpenItemBoxTimeZero = 1800, //아이템상자
		OpenCurseBoxTimeZero = 1900,//저주상자


		// ---------  추가 스킬 (2자리 타입 + 10자리까지 고유)  -----------
		NetAttackTargetStun = 2001,	//넷어택 캐치 대상 일정시간 움직이지 못함
		NetAttackStrikerSpeedUp = 2002,//넷어택 시전자 이동속도 증가

		TransparentStrikerSpeedUp = 2200, //투명화에 대한 대응 스킬



		TrapStunTimeIncrease = 2300,//트랩 스턴시간 조정


		// ---------------  추가 스킬 타입 (3자리 타입 + 10자리 고유) ------------
		TrapInvalidity = 2400,
		NetAttackInvalidity = 2500,
		SpeedDownInvalidity = 2600,
		ViewInverseInvalidity = 2700,
		SightReducerInvalidity = 2800,
		ControlInverseInvalidity = 2900,

		ChangeTaggerInvalidity = 3000,
		TaggerStunInvalidity = 3100,
		ChangeTaggerStunInvalidity = 3200,		

		NetAttackSpUp = 3300,				//넷 공격에 대하여 회복속도 상승
		SlowCurseSpUp = 3400,				//이속 감소에 대하여 회복속도 상승
		ViewInverseSpUp = 3500,				//시야 반전에 회복속도 상승
		SightReducerSpUp = 3600,			//시야 축소에 회복속도 상승
		ControlInverseSpUp = 3700,			//조작 반전에 회복속도 상승

		FirstTaggerChangeOther = 3800,		//처음에 술래지정되면 술래 변경
		FirstCurseBoxEatChange = 3900,		//처음에 저주상자 질때 술래변경


		/// <summary>
		/// Sentinel marking the end of the enum; it is not a real skill.
		/// </summary>
		SkillEnd = 3901,
	};
	
	private Skill.SkillType _eSkillType;

	private List<float> _baseValueList;
	private List<float> _addValueList;
	private List<int> _showValueList;
	private string _resName;

	public Skill(SkillType eSkillType, string resName, float[] baseValue, float[] addValue, int[] showValue)
	{
		_baseValueList = new List<float>();
		_addValueList = new List<float>();
		_showValueList = new List<int>();

		_eSkillType = eSkillType;
		_resName = resName;

		// addValue is indexed by baseValue's length, so it must be at least as long or this
		// throws.
		for(int i=0; i<baseValue.Length; ++i)
		{
			_baseValueList.Add(baseValue[i]);
			_addValueList.Add(addValue[i]);
        }

		// showValue holds two entries per index, min then max; GetShowValueMin and GetShowValueMax
		// rely on that layout.
		for(int i=0; i<showValue.Length; ++i)
		{
			_showValueList.Add(showValue[i]);
		}
	}
	public Skill.SkillType GetSkillType()
	{
		return _eSkillType;
	}

	public float GetBaseValue(int in_idx)
	{
		return _baseValueList[in_idx];
	}

	public float GetAddValue(int in_idx)
	{
		return _addValueList[in_idx];
	}

	public int GetShowValueMin(int in_idx)
	{
		return _showValueList[in_idx * 2];
	}

	public int GetShowValueMax(int in_idx)
	{
		return _showValueList[in_idx * 2 + 1];
	}

	public int GetValueCount()
	{
		return _baseValueList.Count;
	}
}
