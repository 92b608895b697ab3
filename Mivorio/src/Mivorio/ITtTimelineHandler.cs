namespace Mivorio
{
	/// <summary>
	/// gameEventを受け取るイベント
	/// </summary>
	/// <param name="gameEvent"></param>
	public delegate void GameEventHandler(IGameEvent gameEvent);
}
