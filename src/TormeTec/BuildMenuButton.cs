/*
 * Build-menu buttons that show a recipe's costs and gate their own use on the player's stock.
 * OnEnable rebuilds the tooltip text and sets the Button's interactable state. Hovering feeds that
 * text to a single shared BuildTooltip found on first use, and DoClick lets keyboard hotkeys press
 * the button. BuildTooltip wraps a UIWindow and follows the mouse while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Devdog.Rucksack.UI;
using Devdog.General2;
using Devdog.General2.UI;
using TormeTec;

namespace TormeTec
{
  public class BuildMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    public Recipe recipe;
    public KeyCode hotkey;
    public TextMeshProUGUI hotkeyText;

    BuildTooltip tooltip;
    RectTransform tooltipTransform;
    string title;
    string description;

    BuildTooltip Tooltip
    {
      get
      {
        if (tooltip == null)
        {
          // The tooltip is looked up once and cached with its RectTransform. OnPointerEnter reads
          // Tooltip before tooltipTransform, and that read is what fills the transform.
          tooltip = FindObjectOfType<BuildTooltip>();
          tooltipTransform = tooltip.GetComponent<RectTransform>();
        }
        return tooltip;
      }
    }

    void OnEnable()
    {
      // This runs on every enable, so counts refresh each time the panel reopens but not while it
      // stays open. Rebuilding from recipe.buildTooltip keeps lines from piling up. A key of
      // Alpha4 shows as 4.
      title = recipe.name;
      description = recipe.buildTooltip;
      hotkeyText.SetText(hotkey.ToString().Replace("Alpha", string.Empty));
      var player = PlayerManager.currentPlayer.GetComponent<PlayerController>();
      int count;
      bool canBuild = true;
      foreach (var input in recipe.inputs)
      {
        count = player.GetItemCount(input.itemDefinition);
        if (count >= input.count)
        {
          description += string.Format("\n{0} {1} ({2})", input.count, input.itemDefinition.name, count);
        }
        else
        {
          // Short inputs are tinted red: needing 3 while holding 1 appends 3, the item name and
          // (1). godMode keeps the button usable anyway.
          description += string.Format("\n<#D45A49>{0} {1} ({2})</color>", input.count, input.itemDefinition.name, count);
          if (!player.godMode)
            canBuild = false;
        }
      }
      GetComponent<Button>().interactable = canBuild;
    }

    public void DoClick()
    {
      var button = transform.GetComponent<Button>();
      if (button.IsInteractable())
      {
        button.onClick.Invoke();
      }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      // TrimStart drops the leading newline left when buildTooltip is empty. The forced rebuild
      // sizes the window to the new text in this frame.
      Tooltip.SetContent(recipe.name, description.TrimStart('\n'));
      Tooltip.Show();
      LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipTransform);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      Tooltip.Hide();
    }
  }

  [RequireComponent(typeof(UIWindow))]
  public class BuildTooltip : Devdog.Rucksack.UI.UIMonoBehaviour
  {
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;

    UIWindow window;

    void Awake()
    {
      window = GetComponent<UIWindow>();
    }

    public void SetContent(string title, string description)
    {
      this.title.text = title;
      this.description.text = description;
    }

    public void Show()
    {
      window.Show();
    }

    public void Hide()
    {
      window.Hide();
    }

    void Update()
    {
      if (window.isVisible)
      {
        UIUtility.PositionRectTransformAtPosition(this, transform, Input.mousePosition);
      }
    }
  }
}
