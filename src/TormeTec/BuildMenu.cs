/*
 * Drives a build window from the keyboard and relays build choices to the player. While the window
 * is visible, Update first handles the exit button. It then routes key presses either to the
 * buttons of the first active category panel or, when no panel is open, to the six main buttons.
 * The Set methods are button callbacks that pass a building mode and a recipe index to the
 * player's EquipForBuildingIfAble. The hotkey methods only fade the main hotkey labels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Devdog.Rucksack.UI;
using Devdog.General2;
using Devdog.General2.UI;

namespace TormeTec
{
  public class BuildMenu : MonoBehaviour
  {
    [SerializeField]
    private UIWindow mainBuildMenu;
    [SerializeField]
    private RectTransform decorationsPanel;
    [SerializeField]
    private RectTransform appliancesPanel;
    [SerializeField]
    private RectTransform rampsPanel;
    [SerializeField]
    private RectTransform wallsPanel;
    [SerializeField]
    private RectTransform platformsPanel;
    [SerializeField]
    private CanvasGroup[] mainHotkeys;

    void Update()
    {
      // All keys are ignored while the window is hidden.
      if(!mainBuildMenu.isVisible)
        return;
      if(Input.GetButtonDown("Exit Build Mode"))
      {
        mainBuildMenu.Hide();
        PlayerManager.currentPlayer.GetComponent<PlayerController>().UnequipCurrentTool(true);
        // Returning here keeps a hotkey pressed in the same frame from acting on a window that was
        // just hidden.
        return;
      }
      // Panels are checked in a fixed order, and only the first active one gets hotkeys. Passing
      // false skips inactive buttons, and DoClick skips non-interactable ones. Two buttons that
      // share a hotkey both fire.
      if(decorationsPanel.gameObject.activeInHierarchy)
      {
        foreach(var item in decorationsPanel.GetComponentsInChildren<BuildMenuButton>(false))
        {
          if(Input.GetKeyDown(item.hotkey))
            item.DoClick();
        }
      }
      else if(appliancesPanel.gameObject.activeInHierarchy)
      {
        foreach(var item in appliancesPanel.GetComponentsInChildren<BuildMenuButton>(false))
        {
          if(Input.GetKeyDown(item.hotkey))
            item.DoClick();
        }
      }
      else if(rampsPanel.gameObject.activeInHierarchy)
      {
        foreach(var item in rampsPanel.GetComponentsInChildren<BuildMenuButton>(false))
        {
          if(Input.GetKeyDown(item.hotkey))
            item.DoClick();
        }
      }
      else if(wallsPanel.gameObject.activeInHierarchy)
      {
        foreach(var item in wallsPanel.GetComponentsInChildren<BuildMenuButton>(false))
        {
          if(Input.GetKeyDown(item.hotkey))
            item.DoClick();
        }
      }
      else if(platformsPanel.gameObject.activeInHierarchy)
      {
        foreach(var item in platformsPanel.GetComponentsInChildren<BuildMenuButton>(false))
        {
          if(Input.GetKeyDown(item.hotkey))
            item.DoClick();
        }
      }
      else
      {
        // The list is collected fresh each frame, in hierarchy order, from active objects only,
        // and it needs at least six entries. The keys map in reverse: Alpha1 clicks main[5], the
        // last of six, and Alpha6 clicks main[0].
        var main = mainBuildMenu.GetComponentsInChildren<Button>(false);
        if(Input.GetKeyDown(KeyCode.Alpha1))
          main[5].onClick.Invoke();
        else if(Input.GetKeyDown(KeyCode.Alpha2))
          main[4].onClick.Invoke();
        else if(Input.GetKeyDown(KeyCode.Alpha3))
          main[3].onClick.Invoke();
        else if(Input.GetKeyDown(KeyCode.Alpha4))
          main[2].onClick.Invoke();
        else if(Input.GetKeyDown(KeyCode.Alpha5))
          main[1].onClick.Invoke();
        else if(Input.GetKeyDown(KeyCode.Alpha6))
          main[0].onClick.Invoke();
      }
    }

    public void HideMainHotkeys()
    {
      // Alpha alone hides the labels; the CanvasGroup raycast and interactable settings are left
      // as they are.
      foreach(var hotkey in mainHotkeys)
      {
        hotkey.alpha = 0;
      }
    }

    public void ShowMainHotkeys()
    {
      foreach(var hotkey in mainHotkeys)
      {
        hotkey.alpha = 1;
      }
    }

    public void SetDeconstructionMode()
    {
      // Deconstruction always passes index 0, while the other modes forward the index wired on the
      // button.
      PlayerManager.currentPlayer.GetComponent<PlayerController>().EquipForBuildingIfAble(BuildState.BuildingMode.Deconstruction, 0);
    }

    public void SetApplianceBuilding(int index)
    {
      PlayerManager.currentPlayer.GetComponent<PlayerController>().EquipForBuildingIfAble(BuildState.BuildingMode.Appliance, index);
    }

    public void SetPlatformBuilding(int index)
    {
      PlayerManager.currentPlayer.GetComponent<PlayerController>().EquipForBuildingIfAble(BuildState.BuildingMode.Platform, index);
    }

    public void SetWallBuilding(int index)
    {
      PlayerManager.currentPlayer.GetComponent<PlayerController>().EquipForBuildingIfAble(BuildState.BuildingMode.Wall, index);
    }

    public void SetRampBuilding(int index)
    {
      PlayerManager.currentPlayer.GetComponent<PlayerController>().EquipForBuildingIfAble(BuildState.BuildingMode.Ramp, index);
    }
  }
}
