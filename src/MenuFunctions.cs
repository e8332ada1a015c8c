/*
 * Handlers for menu buttons that start, continue, save and leave a game. Each start or continue
 * handler sets the hard and exploration flags on DsGameSettings and leaves menu mode. Continue
 * handlers then load the matching save, and only after that is a network host started. The started
 * flag stops one component from launching a second game. Save handlers write through a new
 * DsGameSaver, and the leave handlers stop the host or quit the application.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Devdog.General2;
using TMPro;
using TormeTec;
using Devdog.General2.UI;

public class MenuFunctions : MonoBehaviour
{
  public void StartLocalGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = false;
      DsGameSettings.settings.explorationMode = false;
      DsGameSettings.SetInMenu(false);
      started = true;
      NetworkManager.singleton.StartHost();
    }
  }

  public void StartLocalHardGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = true;
      DsGameSettings.settings.explorationMode = false;
      DsGameSettings.SetInMenu(false);
      started = true;
      NetworkManager.singleton.StartHost();
    }
  }

  public void StartLocalExplorationGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = false;
      DsGameSettings.settings.explorationMode = true;
      DsGameSettings.SetInMenu(false);
      started = true;
      NetworkManager.singleton.StartHost();
    }
  }

  public void ContinueGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = false;
      DsGameSettings.settings.explorationMode = false;
      DsGameSettings.SetInMenu(false);
      started = true;
      // The loader runs after the mode flags and menu state are set and before the host starts.
      DsGameSettings.LoadGame();
      NetworkManager.singleton.StartHost();
    }
  }

  public void ContinueHardGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = true;
      DsGameSettings.settings.explorationMode = false;
      DsGameSettings.SetInMenu(false);
      started = true;
      DsGameSettings.LoadHardGame();
      NetworkManager.singleton.StartHost();
    }
  }

  public void ContinueExplorationGame()
  {
    if (!started)
    {
      DsGameSettings.settings.hardMode = false;
      DsGameSettings.settings.explorationMode = true;
      DsGameSettings.SetInMenu(false);
      started = true;
      DsGameSettings.LoadExplorationGame();
      NetworkManager.singleton.StartHost();
    }
  }

  public void ContinueAfterGameEnd()
  {
  }

  public void LoadMainMenu()
  {
    NetworkManager.singleton.StopHost();
  }

  public void Save()
  {
    // Saving is refused while the current player is dead, and the refusal appears as a HUD log
    // line instead.
    if (PlayerManager.currentPlayer.GetComponent<PlayerController>().IsDead)
    {
      FindObjectOfType<HUD>().ShowLogItem("Can't save while dead");
    }
    else
    {
      new DsGameSaver().SaveGame();
    }
  }

  public void SaveAndLoadMainMenu()
  {
    // Unlike Save, this path has no dead-player check.
    new DsGameSaver().SaveGame();
    NetworkManager.singleton.StopHost();
  }

  public void SaveAndQuit()
  {
    new DsGameSaver().SaveGame();
    Application.Quit();
  }

  public void Quit()
  {
    Application.Quit();
  }

  public void OpenWeb(string url)
  {
    Application.OpenURL(url);
  }

  public void DisableThisButtonIfPlayerDead()
  {
    var button = GetComponent<Button>();
    if (button != null)
    {
      button.interactable = !PlayerManager.currentPlayer.GetComponent<PlayerController>().IsDead;
      // A zero duration with ignoreTimeScale true sets the label alpha at once, even while the
      // game is paused. A disabled button's text drops to 25%.
      button.GetComponentInChildren<TextMeshProUGUI>().CrossFadeAlpha(button.interactable ? 1 : 0.25f, 0, true);
    }
  }

  /// <summary>
  /// The first start or continue call sets this, and nothing in this class clears it, so further
  /// clicks on the same component do nothing.
  /// </summary>
  bool started = false;
}
