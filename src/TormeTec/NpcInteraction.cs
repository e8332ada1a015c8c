/*
 * Drives a talkable NPC. Each use of its trigger does one of four things: it hurts the NPC with a
 * listed tool, runs one of two item trades, or talks, and GetMessage builds the matching prompt.
 * Talking follows a fixed order: every ordered speech line once, then the quests one at a time
 * through offer, completion check and reward, then random lines drawn from a shuffled deck. The
 * counters orderedSpeechIndex and questIndex, plus each quest's flags and tracker, are what Save
 * captures and Restore writes back, with quests matched by name. A dead NpcController blocks all
 * use and swaps the prompt for a corpse message.
 */
using Devdog.General2;
using Malee;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TormeTec
{
	public class NpcInteraction : MonoBehaviour, ITriggerCallbacks, ITriggerCallbackMessage
	{
        /// <summary>
        /// Trade bound to the F or G key. One take item is swapped for receiveAmount of receive,
        /// and a null take disables both the prompt line and the trade.
        /// </summary>
        [Serializable]
        public class Trade
        {
            public DsItemDefinition take;
            public DsItemDefinition receive;
            public int receiveAmount;
        }

        [Serializable]
        public class Speech
        {
            [Multiline]
            public string text;
            public AudioClip sound;
            public float volume;
        }

        /// <summary>
        /// The stages run started, complete, rewarded. The three flags hold runtime progress, are
        /// hidden from the inspector, and are carried by Save and Restore.
        /// </summary>
        [Serializable]
        public class Quest
        {
            public string name;
            public QuestTracker questTracker;
            public Speech offerSpeech;
            public Speech incompleteSpeech;
            public Speech completeSpeech;
            public DsItemDefinition reward;
            public int rewardAmount;
            [HideInInspector]
            public bool started;
            [HideInInspector]
            public bool complete;
            [HideInInspector]
            public bool rewarded;
        }

        [Serializable]
        public class SpeechList : ReorderableArray<Speech> { }

        [Serializable]
        public class QuestList : ReorderableArray<Quest> { }

        [Serializable]
        public class SaveData
        {
            public string name;
            public int orderedSpeechIndex;
            public int questIndex;
            public QuestSaveData[] quests;
        }

        [Serializable]
        public class QuestSaveData
        {
            public string name;
            public QuestTracker.QuestTrackerSaveData tracker;
            public bool started;
            public bool complete;
            public bool rewarded;
        }

        public string npcName;
        [SerializeField]
        private NpcController npcController;
        [Reorderable]
        [SerializeField]
        private SpeechList orderedSpeech;
        [Reorderable]
        [SerializeField]
        private SpeechList randomSpeech;
        /// <summary>
        /// When a tool hit comes in and this list is empty, the hit falls through to the trade and
        /// talk branches like any other use.
        /// </summary>
        [SerializeField]
        private ToolType[] hurtingTools;
        [SerializeField, Multiline]
        private string playerKilledCorpseMessage;
        [SerializeField]
        private Trade altTriggerTrade;
        [SerializeField]
        private Trade alt2TriggerTrade;
        [Reorderable]
        [SerializeField]
        private QuestList quests;

        /// <summary>
        /// Number of ordered lines already said. Once it reaches orderedSpeech.Length, talking
        /// moves on to quests.
        /// </summary>
        private int orderedSpeechIndex;
        /// <summary>
        /// Shuffled random-speech indices still to be used. Each random line consumes the front,
        /// and an empty list triggers a refill.
        /// </summary>
        private List<int> randomSpeechIndexes;
        private int lastRandomSpeechIndex;

        /// <summary>
        /// Current quest. It advances only when that quest is rewarded, and once it passes the end
        /// of quests, talking falls back to random speech.
        /// </summary>
        private int questIndex;

		/// <summary>
		/// Falls back to an NpcController on this object or a parent when none is assigned in the
		/// inspector.
		/// </summary>
		private void Start()
		{
            if (npcController == null)
            {
                npcController = GetComponentInParent<NpcController>();
            }

            randomSpeechIndexes = new List<int>();
		}

        /// <summary>
        /// Builds one QuestSaveData per quest in list order, including the tracker's own saved
        /// state, so each quest needs a questTracker.
        /// </summary>
        public SaveData Save()
        {
            var questSaveData = new List<QuestSaveData>();
            foreach (var q in quests)
            {
                questSaveData.Add(new QuestSaveData
                {
                    name = q.name,
                    tracker = q.questTracker.Save(),
                    started = q.started,
                    complete = q.complete,
                    rewarded = q.rewarded
                });
            }

            return new SaveData
            {
                name = npcName,
                orderedSpeechIndex = orderedSpeechIndex,
                questIndex = questIndex,
                quests = questSaveData.ToArray()
            };
        }

        /// <summary>
        /// Saved quests are matched to configured quests by name. A quest with no saved entry keeps
        /// its current state, unmatched entries are ignored, and if several entries share a name
        /// the last one wins. Random-speech state is left untouched.
        /// </summary>
        public void Restore(SaveData data)
        {
            orderedSpeechIndex = data.orderedSpeechIndex;
            questIndex = data.questIndex;

            foreach (var q in quests)
            {
                foreach (var qsd in data.quests)
                {
                    if (q.name != qsd.name)
                    {
                        continue;
                    }

                    q.questTracker.Restore(qsd.tracker);
                    q.started = qsd.started;
                    q.complete = qsd.complete;
                    q.rewarded = qsd.rewarded;
                }
            }
        }

        /// <summary>
        /// The talk line is always present. Each configured trade adds a line, which is wrapped in
        /// a color tag when the player holds none of the take item.
        /// </summary>
        public string GetMessage(PlayerController player)
        {
            if (npcController.IsDead)
            {
                return playerKilledCorpseMessage;
            }

            string message = "E to talk";

            if (altTriggerTrade.take != null)
            {
                if (player.GetItemCount(altTriggerTrade.take) > 0)
                {
                    message += string.Format("\nF to trade {0} for {1}", altTriggerTrade.take.name, altTriggerTrade.receive.name);
                }
                else
                {
                    message += string.Format("\n<#D45A49>F to trade {0} for {1}</color>",
                        altTriggerTrade.take.name, altTriggerTrade.receive.name);
                }
            }

            if (alt2TriggerTrade.take != null)
            {
                if (player.GetItemCount(alt2TriggerTrade.take) > 0)
                {
                    message += string.Format("\nG to trade {0} for {1}", alt2TriggerTrade.take.name, alt2TriggerTrade.receive.name);
                }
                else
                {
                    message += string.Format("\n<#D45A49>G to trade {0} for {1}</color>",
                        alt2TriggerTrade.take.name, alt2TriggerTrade.receive.name);
                }
            }

            return message;
        }

        /// <summary>
        /// Stays true for the current quest from the moment it is offered until it is rewarded,
        /// because questIndex only moves at reward time.
        /// </summary>
        public bool IsQuestActive(int index)
        {
            return questIndex == index && quests[questIndex].started;
        }

        /// <summary>
        /// Once a quest is completed from outside, the next talk with it current skips
        /// TryToComplete and goes straight to the reward.
        /// </summary>
        public void CompleteQuest(int index)
        {
            quests[index].complete = true;
        }

        public void OnTriggerUsed(Character character, TriggerEventData eventData)
        {
            if (npcController.IsDead)
            {
                return;
            }

			var player = character.GetComponent<PlayerController>();
			var dsPlayer = character.GetComponent<DsPlayer>();

            // A hit with an unlisted tool does nothing. Only one branch runs per use, checked in
            // the order tool hit, F trade, G trade, talk.
            if (player.IsToolHitActivation && hurtingTools.Length > 0)
            {
                if (hurtingTools.Contains(player.CurrentTool.ToolDefinition.ToolType))
                {
                    npcController.TakeDamage(1, dsPlayer.triggerSelector.TriggerHitPosition, dsPlayer.triggerSelector.TriggerHitRotation);
                }
            }
            else if (dsPlayer.AltTrigger)
            {
                if (altTriggerTrade.take != null)
                {
                    // Items are granted only when removing the take item succeeds.
                    if (player.RemoveItem(altTriggerTrade.take))
                    {
                        player.CreateAndAddItem(altTriggerTrade.receive, altTriggerTrade.receiveAmount);
                        npcController.TradeToPlayer(player, "Thank you!");
                        dsPlayer.RefreshTrigger();
                    }
                }
            }
            else if (dsPlayer.Alt2Trigger)
            {
                if (alt2TriggerTrade.take != null)
                {
                    if (player.RemoveItem(alt2TriggerTrade.take))
                    {
                        player.CreateAndAddItem(alt2TriggerTrade.receive, alt2TriggerTrade.receiveAmount);
                        npcController.TradeToPlayer(player, "Thank you!");
                        dsPlayer.RefreshTrigger();
                    }
                }
            }
			else
            {
				if (orderedSpeech.Length > orderedSpeechIndex)
				{
					var sp = orderedSpeech[orderedSpeechIndex];
					npcController.SayToPlayer(player, sp.text);

					if (sp.sound != null)
					{
						AudioSource.PlayClipAtPoint(sp.sound, transform.position, sp.volume);
					}

					orderedSpeechIndex++;
				}
				else if (quests.Length > questIndex)
				{
					DoQuestInteraction(player);
				}
                else if (randomSpeech.Length == 1)
                {
					var sp = randomSpeech[0];
					npcController.SayToPlayer(player, sp.text);

					if (sp.sound != null)
					{
						AudioSource.PlayClipAtPoint(sp.sound, transform.position, sp.volume);
					}
                }
                else if (randomSpeech.Length > 0)
                {
                    if (randomSpeechIndexes.Count == 0)
                    {
                        for (var i = 0; i < randomSpeech.Length; i++)
                        {
                            randomSpeechIndexes.Add(i);
                        }
                        randomSpeechIndexes = randomSpeechIndexes.OrderBy(rsi => UnityEngine.Random.Range(0, int.MaxValue)).ToList();

                        if (randomSpeechIndexes[0] == lastRandomSpeechIndex)
                        {
                            randomSpeechIndexes.RemoveAt(0);
                        }
                    }

                    lastRandomSpeechIndex = randomSpeechIndexes[0];

					var sp = randomSpeech[lastRandomSpeechIndex];
					npcController.SayToPlayer(player, sp.text);

					if (sp.sound != null)
					{
						AudioSource.PlayClipAtPoint(sp.sound, transform.position, sp.volume);
					}

                    randomSpeechIndexes.RemoveAt(0);
                }
            }
		}

        public void OnTriggerUnUsed(Character character, TriggerEventData eventData)
        {

        }

        /// <summary>
        /// Runs one step of the current quest per talk. An unstarted quest is offered and its
        /// tracker activated, then the call returns. A started quest is checked with TryToComplete,
        /// and on failure the incomplete line plays. Success, or an earlier CompleteQuest, falls
        /// through in the same call to the reward step.
        /// </summary>
        private void DoQuestInteraction(PlayerController player)
        {
            var quest = quests[questIndex];

            if (!quest.started)
            {
                npcController.SayToPlayer(player, quest.offerSpeech.text);
                if (quest.offerSpeech.sound != null)
                {
                    AudioSource.PlayClipAtPoint(quest.offerSpeech.sound, transform.position, quest.offerSpeech.volume);
                }
                quest.started = true;
                quest.questTracker.Activate();
                return;
            }
            else if (!quest.complete)
            {
                if (quest.questTracker.TryToComplete(player))
                {
                    quest.complete = true;
                }
                else
                {
                    npcController.SayToPlayer(player, quest.incompleteSpeech.text);
                    if (quest.incompleteSpeech.sound != null)
                    {
                        AudioSource.PlayClipAtPoint(quest.incompleteSpeech.sound, transform.position, quest.incompleteSpeech.volume);
                    }
                    return;
                }
            }

            if (!quest.rewarded)
            {
                // With a reward set, the items go out through TradeToPlayer with the complete
                // speech and its sound. Without one, only the text is said and its sound is not
                // played.
                if (quest.reward != null && quest.rewardAmount > 0)
                {
                    player.CreateAndAddItem(quest.reward, quest.rewardAmount);
                    npcController.TradeToPlayer(player, quest.completeSpeech.text);
                    if (quest.completeSpeech.sound != null)
                    {
                        AudioSource.PlayClipAtPoint(quest.completeSpeech.sound, transform.position, quest.completeSpeech.volume);
                    }
                }
                else
                {
                    npcController.SayToPlayer(player, quest.completeSpeech.text);
                }

                // The next talk then offers the following quest, or moves to random speech after
                // the last quest.
                quest.rewarded = true;
                questIndex++;
            }
        }
    }
}
