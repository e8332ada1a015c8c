using System;
using System.Linq;
using Devdog.Rucksack.Characters;
using Devdog.Rucksack.Items;
using Host;
using TormeTec;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A new game in play, and what a person does to reach things: look at them and walk to them.</summary>
    public abstract class PlayTest : GameTest
    {
        protected readonly PlayerController Player;

        protected PlayTest()
        {
            NewGame();
            Player = Find<PlayerController>();
        }

        /// <summary>Setup only: items the player would otherwise go and collect, given by the game's own CreateAndAddItem.</summary>
        protected void Give(UnityItemDefinition item, int amount = 1) => Player.CreateAndAddItem(item, amount);

        /// <summary>Turns the view onto the point with the mouse, and lets a frame show what is faced now.</summary>
        protected string Aim(Vector3 point) => Play(WorldPropsTests.Aim(point), "frames 1");

        /// <summary>
        /// Walks (W) to each point in turn, turning to it as it goes, until within reach of the last one across the
        /// ground (the others are passed by); then stands still a moment.
        /// </summary>
        protected void WalkTo(float reach, params Vector3[] path)
        {
            // Not off the airship while it still settles (it would carry the player into the ground).
            Settle();
            for (int p = 0; p < path.Length; p++)
            {
                Vector3 point = path[p];
                float near = p == path.Length - 1 ? reach : 0.5f;
                for (int i = 0; i < 50 && Across(point) > near; i++)
                {
                    Aim(new Vector3(point.x, Camera.main.transform.position.y, point.z));
                    Play("hold W " + Mathf.Clamp(Mathf.CeilToInt((Across(point) - near) / 5f * 60f), 1, 15));
                }
            }
            Play("seconds 0.5");
        }

        /// <summary>Waits until the airship has sunk onto the ground the Terraformer made.</summary>
        protected void Settle()
        {
            var airship = Find<AirshipController>().transform;
            for (float y = float.NaN; y != airship.position.y; Play("frames 10"))
                y = airship.position.y;
        }

        float Across(Vector3 point) => new Vector2(point.x - Player.transform.position.x, point.z - Player.transform.position.z).magnitude;

        protected T Nearest<T>(Func<T, bool> match = null) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().Where(c => match == null || match(c))
                .OrderBy(c => Vector3.Distance(c.transform.position, Player.transform.position)).First();

        protected static string Prompt => HUD.instance.crosshairMessageTextbox.text;
    }

    public class ItemTests : PlayTest
    {
        [Fact]
        public void AxeHarvestsWoodFromADeadTree()
        {
            Give(GameData.Axe); // as looted from the camp's chest (the container job)
            // The nearest tree, off the airship's own tile (kept clear); it is raised as the player comes near.
            var tree = Nearest<DsNetworkActivator>(a => a.transform.parent.name.StartsWith("Dead Tree")).transform.parent;
            Play("press 1");
            // Off the airship's deck first, then up to the tree.
            WalkTo(1.5f, tree.transform.position + new Vector3(0f, 0f, 1.5f), tree.transform.position);
            Aim(tree.transform.position + Vector3.up * 1.5f);

            string screen = Play("press Use Tool", "seconds 1");

            Assert.Contains("log: +1 Wood", screen);
            Assert.Equal(1, Player.GetItemCount(GameData.Wood));
            AssertNoErrors();
        }

        [Fact]
        public void EatingACactus()
        {
            Player.Eat(-50); // hungry, as time makes the player (Starve eats -1 a point)
            var cactus = Nearest<DsNetworkActivator>(a => a.transform.parent.name.StartsWith("Cactus"));
            WalkTo(1.5f, cactus.transform.position);
            Aim(cactus.transform.position);
            Assert.Equal("E to eat\n", Prompt);
            int hunger = Player.Hunger;

            Play("press Use");

            Assert.Equal(hunger + 10, Player.Hunger);
            AssertNoErrors();
        }

        [Fact]
        public void DrinkingFromTheWell()
        {
            Player.Drink(-50); // thirsty, as time makes the player (Starve drinks -1 a point)
            var well = Find<ToolCharger>();
            WalkTo(2f, well.transform.position);
            Aim(well.transform.position);
            Assert.Equal("E to drink", Prompt);
            int thirst = Player.Thirst;

            Play("press Use");

            Assert.Equal(thirst + well.waterSourceDrinkAmount, Player.Thirst);
            Assert.Equal(well.startingCharges - 1, well.ChargeCount);
            AssertNoErrors();
        }

        [Fact]
        public void PickingUpTheBucket()
        {
            var bucket = Nearest<DsUNetItemPickup>(p => p.itemDefinition == GameData.Bucket);
            WalkTo(1.5f, bucket.transform.position);
            Aim(bucket.transform.position);
            Assert.Equal("E to pick up Bucket", Prompt);

            string screen = Play("press Use");

            Assert.Contains("log: +1 Bucket", screen);
            Assert.Equal(1, Player.GetItemCount(GameData.Bucket));
            Assert.True(bucket == null);
            AssertNoErrors();
        }

        [Fact]
        public void ChestOpenedAStackMovedBetweenWindowsAndTheRestLootedAll()
        {
            var chest = Nearest<DsItemCollectionCreator>(c => c.name == "Chest");
            var slots = Enumerable.Range(0, chest.collection.slotCount).Where(i => chest.collection[i] != null);
            var loot = slots.GroupBy(i => (UnityItemDefinition)chest.collection[i].itemDefinition).ToDictionary(g => g.Key, g => g.Sum(chest.collection.GetAmount));
            Vector3 well = Find<ToolCharger>().transform.position;
            // Round the well, and between the gravel patches.
            WalkTo(1.5f, well + new Vector3(2.5f, 0f, 0f), well + new Vector3(0f, 0f, 3f), chest.transform.position);
            Aim(chest.transform.position);

            Assert.Contains("[Container opens]", Play("press Use"));
            var moved = chest.collection[0];
            int amount = chest.collection.GetAmount(0);
            Assert.NotNull(moved);
            Play("press Tab", "drag Container 0 to Inventory 5");
            var inventory = Find<InventoryPlayer>().itemCollectionGroup.collections.First(c => c.ToString() == "Inventory");
            Assert.Null(chest.collection[0]);
            Assert.Same(moved, inventory[5]);
            Assert.Equal(amount, inventory.GetAmount(5));

            string screen = Play("press Loot All", "frames 1");

            Assert.Contains("[Container closes]", screen);
            Assert.Empty(chest.collection.GetAll());
            Assert.All(loot, l => Assert.Equal(l.Value, Player.GetItemCount(l.Key)));
            AssertNoErrors();
        }

        [Fact]
        public void ActionBarPicksToolsAndTheCanteenIsDrunkFrom()
        {
            Give(GameData.Axe);     // action bar slot 0 (the axe and pickaxe as looted from the camp's chest)
            Give(GameData.Canteen); // slot 1, with 3 of its 5 sips
            Give(GameData.Pickaxe); // slot 2
            Player.Drink(-50);      // thirsty, as time makes the player

            Play("press 2");
            Assert.Same(GameData.Canteen, Player.CurrentTool.itemDefinition);
            Play("scroll -1");
            Assert.Same(GameData.Pickaxe, Player.CurrentTool.itemDefinition);
            Play("scroll 1");
            var canteen = Player.CurrentTool;
            Assert.Same(GameData.Canteen, canteen.itemDefinition);
            int thirst = Player.Thirst;

            Play("press Use Tool", "seconds 1");

            Assert.Equal(thirst + Player.canteenDrinkAmount, Player.Thirst);
            Assert.Equal(2, canteen.ChargeCount);
            Play("press 2");
            Assert.Null(Player.CurrentTool);
            AssertNoErrors();
        }

        [Fact]
        public void SpringFillsTheCanteenOncePerUse()
        {
            Give(GameData.Canteen); // with 3 of its 5 sips
            Play("press 1");
            var canteen = Player.CurrentTool;
            // A spring that gives a waterskin with each fill, ahead of the player (the host's camps have none).
            var spring = new GameObject("Spring");
            spring.transform.position = Player.transform.position + Vector3.forward * 2f;
            spring.AddComponent<DsUNetTrigger>();
            spring.AddComponent<DsTriggerInputButtonHandler>();
            var harvestable = spring.AddComponent<Harvestable>();
            harvestable.madeOf = MadeOfType.Water;
            harvestable.harvestTools = new[] { ToolType.Canteen };
            harvestable.harvestItem = GameData.Waterskin;
            harvestable.perHarvestToolRecharge = 1;
            harvestable.Activate();
            Aim(spring.transform.position);
            Assert.Equal("E to drink\nF to take water", Prompt);

            Play("press Alt Use", "seconds 1");

            Assert.Equal(4, canteen.ChargeCount);
            Assert.Equal(2, harvestable.RemainingNumberOfHarvests);
            Assert.Equal(1, Player.GetItemCount(GameData.Waterskin));
            AssertNoErrors();
        }

        [Fact]
        public void WellFillsTheBucketAndTakesItBack()
        {
            Give(GameData.Bucket); // as picked up in the camp (PickingUpTheBucket), empty
            var well = Find<ToolCharger>();
            Play("press 1");
            var bucket = Player.CurrentTool;
            WalkTo(2f, well.transform.position);
            Aim(well.transform.position);
            Assert.Equal("E to drink\nF to take water", Prompt);

            Play("press Alt Use", "seconds 1");

            Assert.Equal(bucket.ToolDefinition.MaximumCharges, bucket.ChargeCount);
            Assert.Equal(well.maximumCharges - bucket.ChargeCount, well.ChargeCount);
            Assert.Equal("G to pour out bucket", Prompt);

            Play("press Alt2 Use", "seconds 1");

            Assert.Equal(0, bucket.ChargeCount);
            Assert.Equal(well.maximumCharges, well.ChargeCount);
            AssertNoErrors();
        }

        [Fact]
        public void LeftClickTakesAnItemFromTheChest()
        {
            var chest = Nearest<DsItemCollectionCreator>(c => c.name == "Chest");
            var first = chest.collection[0].itemDefinition;
            Play("seconds 1");
            Play(WorldPropsTests.Approach(chest.transform.position));
            Assert.Contains("Left click to take item", Play("press Use"));

            string screen = Play("slot Container 0");

            Assert.Contains("log: +1 " + first.name, screen);
            Assert.Null(chest.collection[0]);
            Assert.Equal(1, Player.GetItemCount((UnityItemDefinition)first));
            AssertNoErrors();
        }

        [Fact]
        public void ReadInstructionsTeachTheGoldBulletALabOffers()
        {
            Give(GameData.GoldBulletInstructions); // as looted from the camp's chest
            // A lab just ahead of the player, its recipe board in view.
            Find<AirshipStructure>().Server_BuildAppliance(AirshipStructure.Appliances.Lab, new Vector3(0f, 0f, 2f), Vector3.zero,
                5, 4, 5, StructureSpaceDefinition.SpaceSpot.Floor);
            var board = Find<ItemCrafterRecipe>();
            Aim(board.transform.position);
            Play("press Alt Use");
            Assert.StartsWith("Study Seeker sample", Prompt);

            Assert.Contains("log: Learned Gold Bullet", Play("press 1", "frames 1"));
            Play("press Alt Use");

            Assert.StartsWith("Gold Bullet", Prompt);
            Assert.Equal(0, Player.GetItemCount(GameData.GoldBulletInstructions));
            AssertNoErrors();
        }

        [Fact]
        public void FoodTinEatenFromTheActionBar()
        {
            Give(GameData.FoodTin, 2); // as looted from chests
            Player.Eat(-50); // hungry, as time makes the player
            int hunger = Player.Hunger;

            Play("press 1");

            Assert.Equal(hunger + GameData.FoodTin.UseValue, Player.Hunger);
            Assert.Equal(1, Player.GetItemCount(GameData.FoodTin));
            AssertNoErrors();
        }
    }
}
