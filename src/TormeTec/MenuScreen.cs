/*
 * Prepares the main menu when it loads: it clears pooled objects and unused assets, hides the
 * overlays, shows a new announcement once, starts the menu music and frees the cursor. Update
 * keeps the cursor usable while the menu is active. RefreshContinueScreen enables each continue
 * button only when its save game exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Devdog.General2.UI;

namespace TormeTec
{
    public class MenuScreen : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; SettingsMenu uses it to restart the menu music.
        /// </summary>
        public static MenuScreen instance = null;

        public Button continueNormalButton = null;
        public TextMeshProUGUI continueNormalText = null;
        public Button continueExplorationButton = null;
        public TextMeshProUGUI continueExplorationText = null;
        public Button continueHardButton = null;
        public TextMeshProUGUI continueHardText = null;

        public int announcementNumber;
        public UIWindow announcements;
        public Transform[] overlays;

        private void Start()
        {
            instance = this;
            Debug.Log("============ MENU SCREEN LOADED " + DsGameSettings.Version);

            SimplePool.Reset();
            Resources.UnloadUnusedAssets();

            foreach (var overlay in overlays)
                overlay.gameObject.SetActive(false);

            // GetInt returns 0 for a missing key. Example: with 5 stored and announcementNumber 9,
            // the window is shown, save games are deleted because 5 is below 8, and 9 is stored so
            // the window is not shown again.
            if (!PlayerPrefs.HasKey("Last announcement number") || PlayerPrefs.GetInt("Last announcement number") < announcementNumber)
            {
                if (PlayerPrefs.GetInt("Last announcement number") < 8)
                    DsGameSaver.DeleteSaveGames();

                PlayerPrefs.SetInt("Last announcement number", announcementNumber);
                PlayerPrefs.Save();
                announcements.Show();
            }

            if (DsGameSettings.settings.playMusic)
                GetComponent<AudioSource>().Play();

            DsGameSettings.SetInGame(false);
            DsGameSettings.SetInMenu(true);
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }

        private void Update()
        {
            // F2 writes each overlay's parent name and active state to the error log.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                foreach (Transform o in overlays)
                    Debug.LogError("overlay " + o.parent.name + " is " + o.gameObject.activeInHierarchy);
            }

            if (!DsGameSettings.settings.inMenu) { return; }

            // While inMenu is set, visibility and a locked cursor are corrected every frame, so a
            // change made elsewhere is undone on the next frame.
            if (!Cursor.visible)
                Cursor.visible = true;

            if (Cursor.lockState == CursorLockMode.Locked)
                Cursor.lockState = CursorLockMode.Confined;
        }

        public void RefreshContinueScreen()
        {
            // A missing save disables its button, replaces its text and fades that text to 25%
            // alpha at once (duration 0, ignoring time scale).
            continueNormalButton.interactable = DsGameSaver.DoesSaveGameExist();
            if (!continueNormalButton.interactable)
            {
                continueNormalText.SetText("<u>NORMAL MODE</u>\nNo normal save game found");
                continueNormalText.CrossFadeAlpha(0.25f, 0f, true);
            }
            continueExplorationButton.interactable = DsGameSaver.DoesExplorationSaveGameExist();
            if (!continueExplorationButton.interactable)
            {
                continueExplorationText.SetText("<u>EXPLORATION MODE</u>\nNo exploration mode save game found");
                continueExplorationText.CrossFadeAlpha(0.25f, 0f, true);
            }
            continueHardButton.interactable = DsGameSaver.DoesHardSaveGameExist();
            if (!continueHardButton.interactable)
            {
                continueHardText.SetText("<u>HARD MODE</u>\nNo hard mode save game found");
                continueHardText.CrossFadeAlpha(0.25f, 0f, true);
            }
        }
    }
}
