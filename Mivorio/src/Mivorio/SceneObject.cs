using UnityEngine;

namespace Mivorio
{
	/// <summary>
	/// The driver every scene holds: it becomes G.ActiveSceneObject, owns the scene's UiManager
	/// (built from the scene's "GUI/GUICanvas/{Hud,Dialog,Block}" hierarchy) and polls the wait
	/// dialog each frame.
	/// </summary>
	public abstract class SceneObject : MonoBehaviour
	{
		public UiManager UiManager { get; private set; }

		protected virtual void Awake()
		{
			G.ActiveSceneObject = this;
			UiManager = new UiManager();
		}

		protected virtual void Update()
		{
			UiManager.AdjustWaitDialog();
		}

		protected virtual void OnDestroy()
		{
			if (G.ActiveSceneObject == this)
				G.ActiveSceneObject = null;
		}
	}
}
