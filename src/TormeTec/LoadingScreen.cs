/*
 * Loading overlay that shows a hint, spins an icon and counts loaders still running. Other code
 * calls RegisterItemToWaitFor and ItemFinishedLoading. When the count reaches zero, the screen
 * finishes the game load, pauses, enters game state and shows a prompt. The next key press
 * unpauses and removes it.
 */
using UnityEngine;
using TMPro;
using Devdog.General2.UI;

namespace TormeTec
{
  public class LoadingScreen : MonoBehaviour
  {
    public RectTransform icon;
    public TextMeshProUGUI message;
    public TextMeshProUGUI story;
    public bool changeHint;
    int itemsToWaitFor;
    bool startedLoading;
    /// <summary>
    /// Static, so the last hint index carries over between loading screens; -1 means no hint has
    /// been shown yet.
    /// </summary>
    static int loadingMessageIndex = -1;
    string[] loadingMessages = 
    {
      "TormeTec is an Early Access game and is still being developed with regular updates",
      "Press escape in game for menu options including help",
      "Resources are hidden in different places each time you play"
    };

    void Start()
    {
      if(changeHint)
      {
        if(loadingMessages.Length > 1)
        {
          var oldLoadingMessageIndex = loadingMessageIndex;
          // Rerolls until the hint differs from the previous one. The length guard keeps a
          // single-message list from looping forever.
          while(loadingMessageIndex == oldLoadingMessageIndex)
          {
            loadingMessageIndex = Random.Range(0, loadingMessages.Length);
          }
        }
        else
        {
          loadingMessageIndex = 0;
        }
      }
      if(loadingMessageIndex == -1)
      {
        loadingMessageIndex = Random.Range(0, loadingMessages.Length);
      }
      message.SetText(loadingMessages[loadingMessageIndex]);
      if (DsGameSettings.isLoadingGame)
        story.SetText(string.Empty);
      // Start counts one item itself, so reaching zero needs one more ItemFinishedLoading call
      // than there were registrations.
      itemsToWaitFor = 1;
    }

		void Update()
    {
      if(itemsToWaitFor > 0)
        icon.Rotate(0, 0, 3);
      else
        icon.Rotate(0, 0, 1);
      // startedLoading requires at least one registration before a key can dismiss the screen.
      // SetActive(false) hides it in this frame, since Destroy takes effect later.
      if (startedLoading && itemsToWaitFor == 0 && Input.anyKeyDown)
      {
        DsGameSettings.Unpause();
        gameObject.SetActive(false);
        Destroy(gameObject);
      }
		}

    public void RegisterItemToWaitFor()
    {
      itemsToWaitFor += 1;
      startedLoading = true;
      Cursor.visible = false;
    }

    public void ItemFinishedLoading()
    {
      itemsToWaitFor -= 1;
      if (itemsToWaitFor == 0)
      {
        if (DsGameSettings.isLoadingGame)
        {
          DsGameSettings.GameLoadFinished();
        }
        DsGameSettings.Pause();
        DsGameSettings.SetInGame(true);
        message.SetText("Press any key to continue");
        Cursor.visible = false;
      }
    }
  }
}
