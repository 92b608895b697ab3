namespace Mivorio
{
	/// <summary>
	/// The driver of the mini-game scenes (MiniGame01, MiniGame02): the scene's UiManager, whose HUD
	/// holds the game's DashBoard. The game itself runs on the "MiniGame" object.
	/// </summary>
	public class MiniGameSceneObject : SceneObject
	{
	}
}
