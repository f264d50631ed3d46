// Stand-in for Unity's scenes: the active scene, the scene of objects kept by DontDestroyOnLoad, and LoadScene,
// which destroys the old scene's objects and then raises sceneLoaded.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }

    public struct Scene
    {
        internal int Handle;

        public bool isLoaded => this.Handle == SceneManager.Active.Handle || this.Handle == SceneManager.Kept.Handle;

        public bool IsValid() => this.Handle != 0;
    }

    public static class SceneManager
    {
        internal static readonly Scene Kept = new Scene { Handle = -1 };
        internal static Scene Active = new Scene { Handle = 1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            GameObject[] roots = Object.Live.OfType<GameObject>()
                .Where(item => item.transform.parent == null && item.scene.Handle == Active.Handle)
                .ToArray();
            foreach (GameObject root in roots)
                Object.Destroy(root);
            Active = new Scene { Handle = Active.Handle + 1 };
            if (sceneLoaded != null)
                sceneLoaded(Active, LoadSceneMode.Single);
        }
    }
}
