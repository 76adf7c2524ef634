// Stand-in for UnityEngine.SceneManagement: one active scene whose name a test may set; moving objects between scenes does nothing.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name) { _name = name; }

        public string name => _name;
        public string path => _name == null ? null : "Assets/Scenes/" + _name + ".unity";
        public bool IsValid() => _name != null;
    }

    public static class SceneManager
    {
        private const string DefaultSceneName = "SampleScene";
        private static string _activeSceneName = DefaultSceneName;

        public static Scene GetActiveScene() => new Scene(_activeSceneName);

        public static void MoveGameObjectToScene(GameObject go, Scene scene) { }
    }
}
