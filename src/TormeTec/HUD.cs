/*
 * Head-up display fed by player and airship events. RegisterPlayer and RegisterAirship subscribe
 * handlers that redraw the stat and fuel bars. The story message box queues and fades messages,
 * and the seeker alert bar pulses its icon through a single tracked coroutine. ShowLogItem batches
 * messages, which LateUpdate turns into one scrolling, fading log entry per frame. F11 toggles the
 * whole display and the action bar, and the last HUD to wake becomes the static instance.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TormeTec
{
  public partial class HUD : MonoBehaviour
  {
    public static HUD instance;
    public Image healthBar;
    public Image hungerBar;
    public Image thirstBar;
    public RectTransform staminaContainer;
    public Image staminaBar;
    public RectTransform fuelContainer;
    public Image fuelBar;
    public Image seekerHeardNoiseIcon;
    public RectTransform seekerAlertContainer;
    public Image seekerAlertIcon;
    public Image seekerAlertBar;
    public Color seekerAlertIconBaseColour;
    public Color seekerAlertIconPulseColour;
    public TextMeshProUGUI crosshairMessageTextbox;
    public TextMeshProUGUI storyMessageTextbox;
    public GameObject playerLogItemPrefab;
    GameObject actionBar;
    PlayerController player;
    AirshipController airship;
    bool fadingOutStoryMessage;
    string pendingStoryMessage;
    CanvasGroup storyMessageCanvasGroup;
    float storyMessageAlphaChangePerFixedUpdate;
    Coroutine seekerAlertIconPulse;
    float seekerAlertIconPulseTime;
    Coroutine fadingOutStoryMessageCoroutine;
    bool isVisible = true;
    string logMessage = string.Empty;

    void Awake()
    {
      // GameObject.Find only sees active objects, so the action bar must be active when this
      // wakes.
      actionBar = GameObject.Find("action_bar");
      instance = this;
      storyMessageCanvasGroup = storyMessageTextbox.GetComponent<CanvasGroup>();
      // This is captured once. The fade removes fixedDeltaTime alpha per fixed step, so it takes
      // about one second whatever the physics rate: for example, 50 steps of 0.02.
      storyMessageAlphaChangePerFixedUpdate = 1 * Time.fixedDeltaTime;
      seekerAlertContainer.gameObject.SetActive(false);
      seekerHeardNoiseIcon.gameObject.SetActive(false);
    }

    void Update()
    {
      if (Input.GetKeyDown(KeyCode.F11))
      {
        isVisible = !isVisible;
        // This needs a CanvasGroup on this object. Hiding uses alpha only, so HUD elements still
        // exist and keep updating.
        GetComponent<CanvasGroup>().alpha = isVisible ? 1 : 0;
        actionBar.SetActive(isVisible);
      }
    }

    void LateUpdate()
    {
      if (!string.IsNullOrEmpty(logMessage))
      {
        // All messages queued during a frame land in one instance, one line each, and then the
        // buffer is cleared.
        var item = Instantiate(playerLogItemPrefab, transform, false).GetComponent<TextMeshProUGUI>();
        item.SetText(logMessage);
        StartCoroutine(ScrollDownFadeOutLogItem(item));
        logMessage = string.Empty;
      }
    }

    public void RegisterPlayer(PlayerController player)
    {
      this.player = player;
      player.OnCrosshairMessageChanged += HandleCrosshairMessageChanged;
      player.OnStoryMessageChanged += HandleStoryMessageChanged;
      player.OnStatsChanged += HandleStatsChanged;
      // Called once so the bars show current values before the first change event.
      HandleStatsChanged();
    }

    public void RegisterAirship(AirshipController airship)
    {
      this.airship = airship;
      this.airship.OnFuelChanged += HandleFuelChanged;
      fuelContainer.gameObject.SetActive(true);
      HandleFuelChanged();
    }

    public void DeregisterAirship()
    {
      // The null check lets this run before any airship has been registered.
      if (airship != null)
        airship.OnFuelChanged -= HandleFuelChanged;
      fuelContainer.gameObject.SetActive(false);
    }

    public void SetStaminaVisibility(bool visible)
    {
      staminaContainer.gameObject.SetActive(visible);
    }

    public void ShowEnemyHeardNoiseIcon()
    {
      ShowLogItem("The Seeker heard that!");
      StartCoroutine(PulseNoiseIcon(seekerHeardNoiseIcon));
    }

    public void DisplayAlertBar(float value)
    {
      seekerAlertContainer.gameObject.SetActive(true);
      UpdateAlertBar(value, false, false);
    }

    public void HideAlertBar(bool pulse)
    {
      if (pulse)
      {
        // Keeps the current fill, pulses the icon, and hides the container only when that pulse
        // ends.
        UpdateAlertBar(seekerAlertBar.fillAmount, true, true);
      }
      else
      {
        seekerAlertContainer.gameObject.SetActive(false);
      }
    }

    public void UpdateAlertBar(float value, bool pulse, bool hideAfterPulse)
    {
      seekerAlertBar.fillAmount = value;
      if (pulse)
      {
        // Only one pulse may drive the icon colour. The pulse time field is kept, so a restarted
        // pulse continues from the current colour.
        if (seekerAlertIconPulse != null)
          StopCoroutine(seekerAlertIconPulse);
        seekerAlertIconPulse = StartCoroutine(PulseAlertIcon(hideAfterPulse));
      }
    }

    IEnumerator PulseAlertIcon(bool hideAfterPulse)
    {
      // The value rises by 2 times fixedDeltaTime per fixed step, so each half of the pulse takes
      // about half a second.
      while (seekerAlertIconPulseTime < 1)
      {
        seekerAlertIcon.color = Color.Lerp(seekerAlertIconBaseColour, seekerAlertIconPulseColour, seekerAlertIconPulseTime);
        yield return new WaitForFixedUpdate();
        seekerAlertIconPulseTime += 2 * Time.fixedDeltaTime;
      }
      while (seekerAlertIconPulseTime > 0)
      {
        seekerAlertIcon.color = Color.Lerp(seekerAlertIconBaseColour, seekerAlertIconPulseColour, seekerAlertIconPulseTime);
        yield return new WaitForFixedUpdate();
        seekerAlertIconPulseTime -= 2 * Time.fixedDeltaTime;
      }
      if (hideAfterPulse)
        seekerAlertContainer.gameObject.SetActive(false);
      seekerAlertIconPulse = null;
    }

    public void ShowLogItem(string message)
    {
      if (!string.IsNullOrEmpty(logMessage))
      {
        logMessage += "\n" + message;
      }
      else
      {
        logMessage = message;
      }
    }

    IEnumerator PulseNoiseIcon(Image image)
    {
      // Shows the image at full alpha at once, holds it for half a second, then fades it over half
      // a second. The object stays active at zero alpha afterwards.
      seekerHeardNoiseIcon.gameObject.SetActive(false);
      image.gameObject.SetActive(true);
      image.CrossFadeAlpha(1, 0, false);
      yield return new WaitForSeconds(0.5f);
      image.CrossFadeAlpha(0, 0.5f, false);
    }

    void HandleCrosshairMessageChanged(string message)
    {
      crosshairMessageTextbox.SetText(message);
    }

    void HandleStoryMessageChanged(string message, bool pulse, float pulseTime = 5, bool overrideCurrentMessage = false)
    {
      // Repeating the text already shown drops any queued message. A message equal to the queued
      // one is ignored. While a fade runs, a new message replaces the queue rather than
      // interrupting, unless overrideCurrentMessage is set.
      if (message == storyMessageTextbox.text)
      {
        pendingStoryMessage = string.Empty;
        return;
      }
      if (!string.IsNullOrEmpty(message) && !overrideCurrentMessage && message == pendingStoryMessage)
        return;
      if (fadingOutStoryMessage && !overrideCurrentMessage)
      {
        pendingStoryMessage = message;
        return;
      }
      if (fadingOutStoryMessageCoroutine != null)
        StopCoroutine(fadingOutStoryMessageCoroutine);
      // A stopped fade is over: the new message shows in full and later ones are not queued.
      fadingOutStoryMessage = false;
      storyMessageCanvasGroup.alpha = 1;
      pendingStoryMessage = string.Empty;
      storyMessageTextbox.SetText(message);
      // Without pulse the message stays until it is replaced. With pulse it fades after pulseTime
      // seconds, which defaults to 5.
      if (pulse)
        fadingOutStoryMessageCoroutine = StartCoroutine(FadeOutStoryMessage(pulseTime));
    }

    IEnumerator FadeOutStoryMessage(float delay)
    {
      fadingOutStoryMessage = true;
      storyMessageCanvasGroup.alpha = 1;
      yield return new WaitForSeconds(delay);
      while (storyMessageCanvasGroup.alpha > 0)
      {
        storyMessageCanvasGroup.alpha = Mathf.Max(0, storyMessageCanvasGroup.alpha - storyMessageAlphaChangePerFixedUpdate);
        yield return new WaitForFixedUpdate();
      }
      storyMessageTextbox.SetText(string.Empty);
      storyMessageCanvasGroup.alpha = 1;
      fadingOutStoryMessage = false;
      // The queued message is shown with override and no pulse, so it stays on screen until
      // replaced.
      if (!string.IsNullOrEmpty(pendingStoryMessage))
        HandleStoryMessageChanged(pendingStoryMessage, false, overrideCurrentMessage: true);
    }

    void HandleStatsChanged()
    {
      // The float cast forces real division: Health 50 of maxHealth 100 gives a fill of 0.5.
      healthBar.fillAmount = (float)player.Health / player.maxHealth;
      hungerBar.fillAmount = (float)player.Hunger / player.maxHunger;
      thirstBar.fillAmount = (float)player.Thirst / player.maxThirst;
      staminaBar.fillAmount = player.Stamina / player.maxStamina;
    }

    void HandleFuelChanged()
    {
      fuelBar.fillAmount = airship.GetFuelTimeLeft() / airship.MaxBurnerFuelTime;
    }

    IEnumerator ScrollDownFadeOutLogItem(TextMeshProUGUI logItem)
    {
      var distanceMovedPerSecond = -60f;
      var moveTime = 1f;
      var t = moveTime;
      var fullPosition = logItem.rectTransform.position;
      while (t > 0)
      {
        yield return new WaitForEndOfFrame();
        var progress = t / moveTime;
        // progress runs from 1 to 0 over one second, and alpha is touched only in the second half.
        // For example, progress 0.25 gives alpha 0.5 and an offset of -45. The item ends 60 units
        // down and is then destroyed.
        if (progress <= 0.5f)
          logItem.alpha = Mathf.Lerp(0, 1, progress * 2);
        logItem.rectTransform.position = fullPosition + new Vector3(0, Mathf.Lerp(0, distanceMovedPerSecond, 1 - progress), 0);
        t -= Time.deltaTime;
      }
      Destroy(logItem.gameObject);
    }
  }
}
