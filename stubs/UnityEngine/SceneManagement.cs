// Stand-in for UnityEngine.SceneManagement: scene switching (the player builds each scene's objects).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(Player.ActiveScene);
        }

        // As in Unity the switch happens at the end of the frame: the scene's objects (not DontDestroyOnLoad ones)
        // are destroyed, the scene becomes active and Player.SceneLoading asks the player to build it.
        public static void LoadScene(string sceneName)
        {
            Player.RequestScene(sceneName);
        }
    }
}
