/*
 * Wrappers over Unity's SceneManager that load a scene by name, either synchronously or as a
 * returned AsyncOperation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Quavarel.Utils
{
    public static class KoSceneTools
    {
        public static void LoadScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return SceneManager.LoadSceneAsync(sceneName);
        }
    }
}
