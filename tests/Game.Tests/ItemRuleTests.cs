using System.Linq;
using Devdog.General2;
using Devdog.Rucksack.Characters;
using TormeTec;
using UnityEngine;
using Xunit;
using static Host.GameData;
using Object = UnityEngine.Object;
using Appliances = TormeTec.AirshipStructure.Appliances;
using Collection = Devdog.Rucksack.Collections.ICollection<Devdog.Rucksack.Items.IItemInstance>;

namespace Game.Tests
{
    /// <summary>ItemCrafter's rules, ToolInstance's charges, the player's collections and the quest trackers, in a new game.</summary>
    public class ItemRuleTests : GameTest
    {
        PlayerController player;
        Character me;

        void Start()
        {
            NewGame();
            player = Find<PlayerController>();
            me = PlayerManager.currentPlayer;
        }

        Collection Bag(int index) => player.GetComponent<InventoryPlayer>().itemCollectionGroup.collections[index]; // 0: action bar, 1: inventory

        /// <summary>A crafting station built on the support platform, as the build menu builds one.</summary>
        ItemCrafter Station(Appliances kind, float x)
        {
            var support = Object.FindObjectsOfType<AirshipPart>().Single(p => p.buildLogItem?.isSupport == true);
            Find<AirshipStructure>().Server_BuildAppliance(kind, new Vector3(x, -1f, 0f), Vector3.zero, support.gameObject);
            var station = Object.FindObjectsOfType<ItemCrafter>().Single(c => c.GetComponent<AirshipPart>().buildLogItem.applianceType == kind);
            Play("frames 1"); // its Start
            return station;
        }

        [Fact]
        public void CrafterTakesIngredientsOnlyWhenItCanFinishTheCraft()
        {
            Start();
            var smelter = Station(Appliances.Smelter, 1f);

            // Short of ore, or with no fuel for the whole craft, nothing is taken.
            player.CreateAndAddItem(IronOre, 1);
            Assert.Contains("Gather all of the ingredients", smelter.GetInputMessage(player));
            smelter.Server_InputItems(me);
            player.CreateAndAddItem(IronOre, 2);
            Assert.Contains("Add more fuel", smelter.GetRecipeMessage(player));
            smelter.Server_InputItems(me);
            Assert.Equal(3, player.GetItemCount(IronOre));
            Assert.False(smelter.IsCrafting);

            // Coal (F) in: the ore goes in and the smelter works; no more goes in meanwhile.
            player.CreateAndAddItem(Coal, 5);
            Assert.Contains("F to add Coal (5)", smelter.GetFuelMessage(player));
            smelter.Server_InputFuel(me, 0);
            smelter.Server_InputItems(me);
            Assert.True(smelter.IsCrafting);
            player.CreateAndAddItem(IronOre, 1);
            smelter.Server_InputItems(me);
            Assert.Equal(2, player.GetItemCount(IronOre));

            // The ingot waits on the smelter; until it is taken nothing more goes in.
            Play("seconds 6.5");
            Assert.False(smelter.IsCrafting);
            Assert.Equal(new[] { "Iron Ingot" }, smelter.GetComponentsInChildren<DsUNetItemPickup>().Select(p => p.itemDefinition.name));
            Assert.Null(smelter.GetInputMessage(player));
            smelter.Server_InputItems(me);
            Assert.Equal(2, player.GetItemCount(IronOre));

            // It holds four fuel at most, the burning one counted.
            for (int i = 0; i < 4; i++)
                smelter.Server_InputFuel(me, 0);
            Assert.Equal(1, player.GetItemCount(Coal));
            Assert.Equal("4/4 fuel", smelter.GetFuelMessage(player));
            AssertNoErrors();
        }

        [Fact]
        public void RecipesChangeOnlyToLearnedOnesAndNotWhileIngredientsAreIn()
        {
            Start();
            // The lab's second study must be learned: until then changing skips it.
            var lab = Station(Appliances.Lab, 1f);
            lab.Server_NextRecipe(me);
            Assert.Same(ResearchRecipe, lab.CurrentRecipe);
            Assert.Contains("Study Seeker sample", lab.GetRecipeMessage(player));
            player.Server_UseConsumable(GoldBulletInstructions);
            lab.Server_PreviousRecipe(me);
            Assert.Same(GoldBulletRecipe, lab.CurrentRecipe);
            // A bullet without a sample: neither goes in.
            player.CreateAndAddItem(Bullet, 1);
            lab.Server_InputItems(me);
            Assert.Equal(1, player.GetItemCount(Bullet));

            // Back from the first recipe wraps to the last; with its fibre in, the recipe stays.
            var bench = Station(Appliances.Workbench, -1f);
            bench.Server_PreviousRecipe(me);
            Assert.Same(BandageRecipe, bench.CurrentRecipe);
            player.CreateAndAddItem(Fibre, 2);
            bench.Server_InputItems(me);
            bench.Server_NextRecipe(me);
            Assert.True(bench.RecipeChangeLocked);
            Assert.Same(BandageRecipe, bench.CurrentRecipe);
            AssertNoErrors();
        }

        [Fact]
        public void ToolChargesStayWithinTheirLimits()
        {
            Start();
            player.CreateAndAddItem(Canteen, 1);
            var canteen = (ToolInstance)Bag(0)[0];
            Assert.Equal(3, canteen.ChargeCount);

            // Filling stops at the maximum, and a full tool takes none; draining is all or nothing.
            Assert.True(canteen.Recharge(4));
            Assert.Equal(5, canteen.ChargeCount);
            Assert.False(canteen.Recharge(1));
            Assert.False(canteen.DrainCharge(6));
            Assert.Equal(5, canteen.ChargeCount);
            Assert.True(canteen.DrainCharge(4));
            Assert.Equal(4, canteen.ChargesNeeded);

            // A sip takes the last charge; an empty canteen gives nothing.
            player.Drink(-50);
            Play("press 1", "press Mouse0", "seconds 1.5");
            Assert.Equal(0, canteen.ChargeCount);
            int thirst = player.Thirst;
            Assert.True(thirst > 50);
            Play("press Mouse0", "seconds 1.5");
            Assert.Equal(thirst, player.Thirst);
            AssertNoErrors();
        }

        [Fact]
        public void ItemsStackOnTheirKindFirstAndLeaveTheInventoryFirst()
        {
            Start();
            int[] Amounts(Collection c) => Enumerable.Range(0, c.slotCount).Select(c.GetAmount).ToArray();

            // Stacks of 20 fill the action bar first; more tops up the open stack before a new slot.
            player.CreateAndAddItem(Wood, 25);
            player.CreateAndAddItem(Wood, 10);
            player.CreateAndAddItem(Canteen, 2); // tools don't stack
            Assert.Equal(new[] { 20, 15, 1, 1, 0, 0, 0, 0, 0, 0 }, Amounts(Bag(0)));

            // All or nothing.
            Assert.False(player.RemoveItem(Wood, 36));
            Assert.Equal(35, player.GetItemCount(Wood));

            // Once the bar is full the inventory takes the rest, and gives first.
            player.CreateAndAddItem(Stone, 120);
            player.CreateAndAddItem(Wood, 10);
            Assert.Equal(5, Bag(1).GetAmount(0));
            Assert.True(player.RemoveItem(Wood, 7));
            Assert.Equal(0, Bag(1).GetAmount(0));
            Assert.Equal(new[] { 18, 20 }, Amounts(Bag(0)).Take(2));

            // What doesn't fit is left out, with a word.
            player.CreateAndAddItem(Stone, 1000);
            Assert.Contains("Inventory is full", Play("frames 1"));
            Assert.Equal(520, player.GetItemCount(Stone));

            // A held tool taken away is put away.
            Play("press 3");
            Assert.NotNull(player.CurrentTool);
            player.RemoveItem(Canteen, 2);
            Assert.Null(player.CurrentTool);
            AssertNoErrors();
        }

        [Fact]
        public void ItemQuestNeedsItsPickupsGoneAndEveryHandIn()
        {
            Start();
            var pickups = new[] { Pickup(), Pickup() };
            var quest = Tracker<ItemCollectionQuestTracker>(("itemPickups", pickups), ("itemHandins", new[] { Locket, Coal }));
            player.CreateAndAddItem(Locket, 1);
            player.CreateAndAddItem(Coal, 1);
            Assert.False(quest.TryToComplete(player)); // the lockets still lie there

            quest.Activate();
            pickups[0].OnTriggerUsed(me, null);
            Play("frames 1");
            var saved = quest.Save();
            pickups[1].OnTriggerUsed(me, null);
            Play("frames 1");

            // Every hand-in is checked before any is taken.
            player.RemoveItem(Coal, 1);
            Assert.False(quest.TryToComplete(player));
            Assert.Equal(3, player.GetItemCount(Locket));
            player.CreateAndAddItem(Coal, 1);
            Assert.True(quest.TryToComplete(player));
            Assert.Equal(2, player.GetItemCount(Locket));
            Assert.Equal(0, player.GetItemCount(Coal));

            // Restored, the one picked up before the save is gone and the other can be taken.
            var again = new[] { Pickup(), Pickup() };
            Tracker<ItemCollectionQuestTracker>(("itemPickups", again)).Restore(saved);
            Play("frames 1");
            Assert.True(again[0] == null);
            Assert.Equal("E to pick up Locket", again[1].GetMessage(player));
            AssertNoErrors();
        }

        [Fact]
        public void InteractableAndChargerQuestsCountOnlyTheirObjects()
        {
            Start();
            // Every interactable used completes it, a pickup left lying or not.
            Interactable[] Interactables() => new[] { new GameObject("Lever").AddComponent<Interactable>(), new GameObject("Valve").AddComponent<Interactable>() };
            var levers = Interactables();
            var quest = Tracker<InteractablesQuestTracker>(("interactables", levers), ("itemPickups", new[] { Pickup() }));
            levers[0].SetAlreadyInteracted();
            Assert.False(quest.TryToComplete(player));
            levers[1].SetAlreadyInteracted();
            Assert.True(quest.TryToComplete(player));
            var again = Interactables();
            Tracker<InteractablesQuestTracker>(("interactables", again), ("itemPickups", new[] { Pickup() })).Restore(quest.Save());
            Assert.True(again.All(i => i.Interacted));

            // The camp's well: enough charges complete it, active or not; a restore sets them.
            var well = Find<ToolCharger>();
            var fill = Tracker<ToolChargerQuestTracker>(("toolCharger", well), ("chargesRequired", 8));
            Assert.True(fill.TryToComplete(player));
            well.SetCharges(5);
            var saved = fill.Save();
            well.SetCharges(10);
            fill.Restore(saved);
            Assert.Equal(5, well.ChargeCount);
            Assert.False(fill.TryToComplete(player));
            AssertNoErrors();
        }

        static QuestItemPickup Pickup()
        {
            var pickup = new GameObject("Locket").AddComponent<QuestItemPickup>();
            Set(pickup, "item", Locket);
            Set(pickup, "itemCount", 1);
            return pickup;
        }

        /// <summary>A tracker with its inspector fields set.</summary>
        static T Tracker<T>(params (string field, object value)[] fields) where T : QuestTracker
        {
            var tracker = new GameObject(typeof(T).Name).AddComponent<T>();
            foreach (var (field, value) in fields)
                Set(tracker, field, value);
            return tracker;
        }
    }
}
