/*
 * Holds player options in two copies: the committed settings loaded from PlayerPrefs and a pending
 * copy that the menu controls edit. LoadSettings fills both copies and redraws the controls.
 * ApplyChanges writes each changed pending value to PlayerPrefs and to the system it affects, then
 * commits it. CancelChanges and ResetToDefaults replace the pending copy and redraw. Apart from
 * the brightness preview in ResetToDefaults, pending values take effect only in ApplyChanges.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TormeTec
{
    public partial class SettingsMenu : MonoBehaviour
    {
        [Header("Mouse")]
        [SerializeField] TextMeshProUGUI normalMouseButtonText = null;
        [SerializeField] TextMeshProUGUI invertMouseButtonText = null;
        [SerializeField] Slider mouseSensitivitySlider = null;
        [Header("Graphics")]
        [SerializeField] TMP_Dropdown fullscreenDropdown = null;
        [SerializeField] TMP_Dropdown resolutionDropdown = null;
        [SerializeField] TextMeshProUGUI verticalSyncLabel = null;
        [SerializeField] Button verticalSyncOnButton = null;
        [SerializeField] Button verticalSyncOffButton = null;
        [SerializeField] TextMeshProUGUI verticalSyncOnButtonText = null;
        [SerializeField] TextMeshProUGUI verticalSyncOffButtonText = null;
        [SerializeField] Slider brightnessSlider = null;
        [SerializeField] Slider fieldOfViewSlider = null;
        [Header("Music")]
        [SerializeField] TextMeshProUGUI musicOnButtonText = null;
        [SerializeField] TextMeshProUGUI musicOffButtonText = null;

        [SerializeField] Slider musicVolumeSlider = null;
        [SerializeField] Slider soundVolumeSlider = null;
        /// <summary>
        /// Text colours for the chosen and unchosen option of each on/off button pair.
        /// </summary>
        [SerializeField] Color selectedOptionColour;
        [SerializeField] Color notSelectedOptionColour;

        /// <summary>
        /// Settings is a struct, so assigning one copy to the other copies every field, and editing
        /// pending never alters current.
        /// </summary>
        private Settings currentSettings;
        private Settings pendingSettings;

        private struct Settings
        {
            public bool verticalSync;
            public FullScreenMode fullScreenMode;
            public Resolution resolution;
            public bool invertMouseY;
            public float mouseSensitivity;
            public bool enableMusic;
            public float musicVolume;
            public float brightness;
            public float fieldOfView;
        }

        /// <summary>
        /// Missing keys fall back to these values: no inversion, the current MouseLook X
        /// sensitivity, music on, volume 0.8, brightness 1 and field of view 65. Values are only
        /// shown in the UI here, not pushed to any system.
        /// </summary>
        public void LoadSettings()
        {
            currentSettings = new Settings();

            // Booleans are stored as int 1 or 0.
            if (PlayerPrefs.HasKey("invert mouse"))
                currentSettings.invertMouseY = PlayerPrefs.GetInt("invert mouse") == 1;
            else
                currentSettings.invertMouseY = false;

            if (PlayerPrefs.HasKey("mouse sensitivity"))
                currentSettings.mouseSensitivity = PlayerPrefs.GetFloat("mouse sensitivity");
            else
                currentSettings.mouseSensitivity = UnityStandardAssets.Characters.FirstPerson.MouseLook.XSensitivity;

            if (PlayerPrefs.HasKey("music"))
                currentSettings.enableMusic = PlayerPrefs.GetInt("music") == 1;
            else
                currentSettings.enableMusic = true;

            if (PlayerPrefs.HasKey("music volume"))
                currentSettings.musicVolume = PlayerPrefs.GetFloat("music volume");
            else
                currentSettings.musicVolume = 0.8f;

            if (PlayerPrefs.HasKey("brightness"))
                currentSettings.brightness = PlayerPrefs.GetFloat("brightness");
            else
                currentSettings.brightness = 1;

            if (PlayerPrefs.HasKey("FOV"))
                currentSettings.fieldOfView = PlayerPrefs.GetFloat("FOV");
            else
                currentSettings.fieldOfView = 65;

            pendingSettings = currentSettings;
            RefreshUI();
        }

        /// <summary>
        /// Each option is written and applied only if it differs from the committed value. One Save
        /// at the end writes all changed keys together.
        /// </summary>
        public void ApplyChanges()
        {
            if (pendingSettings.invertMouseY != currentSettings.invertMouseY)
            {
                PlayerPrefs.SetInt("invert mouse", pendingSettings.invertMouseY ? 1 : 0);
                UnityStandardAssets.Characters.FirstPerson.MouseLook.invertY = pendingSettings.invertMouseY;
            }

            if (pendingSettings.mouseSensitivity != currentSettings.mouseSensitivity)
            {
                PlayerPrefs.SetFloat("mouse sensitivity", pendingSettings.mouseSensitivity);
                // One slider value drives both mouse axes.
                UnityStandardAssets.Characters.FirstPerson.MouseLook.XSensitivity = pendingSettings.mouseSensitivity;
                UnityStandardAssets.Characters.FirstPerson.MouseLook.YSensitivity = pendingSettings.mouseSensitivity;
            }

            if (pendingSettings.enableMusic != currentSettings.enableMusic)
            {
                PlayerPrefs.SetInt("music", pendingSettings.enableMusic ? 1 : 0);
                DsGameSettings.settings.playMusic = pendingSettings.enableMusic;
                // Either singleton may be absent, so each is checked for null before use.
                if (Ambience.instance != null)
                    Ambience.instance.SetNoAmbientMusic(!pendingSettings.enableMusic);
                if (pendingSettings.enableMusic && MenuScreen.instance != null)
                    MenuScreen.instance.GetComponent<AudioSource>().Play();
            }

            if (pendingSettings.musicVolume != currentSettings.musicVolume)
            {
                PlayerPrefs.SetFloat("music volume", pendingSettings.musicVolume);
                DsGameSettings.settings.musicVolumeModifier = pendingSettings.musicVolume;
                if (Ambience.instance != null)
                {
                    Ambience.instance.SetMusicVolumeModifier(pendingSettings.musicVolume);
                }
                else
                {
                    // Without Ambience, this object's own AudioSource is set to 0.15 of the
                    // setting, so 0.8 gives 0.12.
                    AudioSource source = GetComponent<AudioSource>();
                    if (source != null)
                        source.volume = 0.15f * pendingSettings.musicVolume;
                }
            }

            if (pendingSettings.brightness != currentSettings.brightness)
            {
                PlayerPrefs.SetFloat("brightness", pendingSettings.brightness);
                RenderSettings.ambientIntensity = pendingSettings.brightness;
            }

            if (pendingSettings.fieldOfView != currentSettings.fieldOfView)
            {
                PlayerPrefs.SetFloat("FOV", pendingSettings.fieldOfView);
                // Outside the game, only the stored preference changes.
                if (DsGameSettings.settings.inGame)
                    Camera.main.fieldOfView = pendingSettings.fieldOfView;
            }

            PlayerPrefs.Save();
            // Committing after the writes makes the next apply compare against what was just
            // saved.
            currentSettings = pendingSettings;
        }
        /// <summary>
        /// Discards pending edits and sets ambient intensity back to the committed brightness,
        /// which undoes a reset preview.
        /// </summary>
        public void CancelChanges()
        {
            pendingSettings = currentSettings;

            RenderSettings.ambientIntensity = pendingSettings.brightness;

            if (pendingSettings.fieldOfView != currentSettings.fieldOfView &&
                 DsGameSettings.settings.inGame)
                Camera.main.fieldOfView = currentSettings.fieldOfView;

            RefreshUI();
        }

        /// <summary>
        /// Defaults go into the pending copy only and are saved by ApplyChanges. Brightness is
        /// previewed at once through ambient intensity. The sensitivity default here is a fixed 2.
        /// </summary>
        public void ResetToDefaults()
        {
            pendingSettings.invertMouseY = false;
            pendingSettings.mouseSensitivity = 2f;

            pendingSettings.enableMusic = true;
            pendingSettings.musicVolume = 0.8f;

            pendingSettings.brightness = 1f;
            pendingSettings.fieldOfView = 65f;

            RenderSettings.ambientIntensity = pendingSettings.brightness;

            if (pendingSettings.fieldOfView != currentSettings.fieldOfView &&
                 DsGameSettings.settings.inGame)
                Camera.main.fieldOfView = currentSettings.fieldOfView;

            RefreshUI();
        }

        public void SetVerticalSync(bool enabled)
        {
            return;
        }

        public void SetFullscreenMode()
        {
            return;
        }

        public void SetResolution()
        {
            return;
        }

        /// <summary>
        /// On/off choices recolour their buttons at once. The slider setters below read their own
        /// slider field instead of taking a parameter.
        /// </summary>
        public void SetMouseInvertY(bool invert)
        {
            pendingSettings.invertMouseY = invert;
            RefreshInvertMouseUI();
        }

        public void SetMouseSensitivity()
        {
            pendingSettings.mouseSensitivity = mouseSensitivitySlider.value;
        }

        public void SetMusicEnabled(bool enabled)
        {
            pendingSettings.enableMusic = enabled;
            RefreshMusicEnabledUI();
        }

        public void SetMusicVolume()
        {
            pendingSettings.musicVolume = musicVolumeSlider.value;
        }

        public void SetBrightness()
        {
            pendingSettings.brightness = brightnessSlider.value;
        }

        public void SetFieldOfView()
        {
            pendingSettings.fieldOfView = fieldOfViewSlider.value;
        }

        /// <summary>
        /// Pushes every pending value back onto its control after loading, cancelling or resetting.
        /// </summary>
        private void RefreshUI()
        {
            RefreshVerticalSyncUI();
            RefreshFullscreenModeUI();
            RefreshResolutionUI();
            RefreshInvertMouseUI();
            RefreshMouseSensitivityUI();
            RefreshMusicEnabledUI();
            RefreshMusicVolumeUI();
            RefreshBrightnessUI();
            RefreshFieldOfViewUI();
        }

        private void RefreshVerticalSyncUI()
        {
            return;
        }

        private void RefreshFullscreenModeUI()
        {
            return;
        }

        private void RefreshResolutionUI()
        {
            return;
        }

        private void RefreshInvertMouseUI()
        {
            RefreshButton(normalMouseButtonText, !pendingSettings.invertMouseY);
            RefreshButton(invertMouseButtonText, pendingSettings.invertMouseY);
        }

        private void RefreshMouseSensitivityUI()
        {
            mouseSensitivitySlider.value = pendingSettings.mouseSensitivity;
        }

        private void RefreshMusicEnabledUI()
        {
            RefreshButton(musicOnButtonText, pendingSettings.enableMusic);
            RefreshButton(musicOffButtonText, !pendingSettings.enableMusic);
        }

        private void RefreshMusicVolumeUI()
        {

            musicVolumeSlider.value = pendingSettings.musicVolume;
        }

        private void RefreshBrightnessUI()
        {
            brightnessSlider.value = pendingSettings.brightness;
        }

        private void RefreshFieldOfViewUI()
        {
            fieldOfViewSlider.value = pendingSettings.fieldOfView;
        }

        /// <summary>
        /// Each button pair calls this with opposite flags, so exactly one option shows as chosen.
        /// </summary>
        private void RefreshButton(TextMeshProUGUI buttonText, bool enabled)
        {
            buttonText.color = enabled ? selectedOptionColour : notSelectedOptionColour;
        }
    }
}
