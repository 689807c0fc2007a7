// Match server steps (MatchServer.m_step): 0 undecided, 1 connecting, 3 ready room, 4 in game.
public enum ServerStep
{
	CONNECTING = 1,
	READY = 3,
	IN_GAME = 4,
}

// The match server's "fail" types.
public enum ErrorCode
{
	NONE = 0,
	FULL_ROOM = 1,
}

// The "type" of a chat message.
public enum ChatType
{
	TEXT = 0,
	EMOTICON = 1,
}

// Tile map layers that hold tiles or map objects.
public enum BlockType
{
	Object = 4,
}

// Who an equipment's effect shows on (Equipment.GetEffectTarget).
public enum EFFECT_TARGET
{
	SELF = 0,
	ENEMY = 1,
}
