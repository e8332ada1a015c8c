// Stand-in for UnityEngine.Networking's NetworkManager: starts and stops a single-process host (online/offline scenes, the local player).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public bool dontDestroyOnLoad = true;
        public string offlineScene = "";
        public string onlineScene = "";
        public GameObject playerPrefab;

        [NonSerialized] public NetworkClient client;

        static NetworkManager() { EngineLoop.onReset += () => singleton = null; }

        private void Awake()
        {
            // As in Unity, a second manager (the offline scene loaded again) gives way to the first.
            if (singleton != null && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
        }

        // Server active, online scene loaded, then its networked objects spawned and the player added.
        public NetworkClient StartHost()
        {
            NetworkServer.StartHost();
            client = new NetworkClient(NetworkServer.localConnection);
            if (!string.IsNullOrEmpty(onlineScene) && onlineScene != SceneManager.GetActiveScene().name)
            {
                SceneManager.sceneLoaded += OnOnlineSceneLoaded;
                SceneManager.LoadScene(onlineScene);
            }
            else
                FinishStartHost();
            return client;
        }

        private void OnOnlineSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != onlineScene) return;
            SceneManager.sceneLoaded -= OnOnlineSceneLoaded;
            FinishStartHost();
        }

        private void FinishStartHost()
        {
            if (!NetworkServer.active) return;
            NetworkServer.SpawnObjects();
            // The player is cloned where the prefab stands (the game has no start positions).
            if (playerPrefab != null)
                NetworkServer.SpawnOnHost(Instantiate(playerPrefab), true);
        }

        // Everything spawned is destroyed, the server stops and the offline scene is loaded.
        public void StopHost()
        {
            SceneManager.sceneLoaded -= OnOnlineSceneLoaded;
            NetworkServer.Shutdown();
            client = null;
            if (!string.IsNullOrEmpty(offlineScene))
                SceneManager.LoadScene(offlineScene);
        }
    }
}
