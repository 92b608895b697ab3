namespace Mivorio
{
	/// <summary>
	/// GameScene's driver. Once every object of the scene has started listening, it raises
	/// GeGameSceneStart, on which TownManager builds the town.
	/// </summary>
	public class GameSceneObject : SceneObject
	{
		private void Start()
		{
			G.GameEventSystem.TriggerEvent(new GeGameSceneStart());
		}
	}
}
