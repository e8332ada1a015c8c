namespace TormeTec
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class TerraformerDirector
	{
		/// <summary>
		/// Process-wide singleton; Configure or Restore must run before GetGenerationInstructions,
		/// since zoneDefinition and the lists are only created there.
		/// </summary>
		private static TerraformerDirector _director = new TerraformerDirector();
		private ZoneDefinition zoneDefinition;

		private int numberOfPrimaryGenerations; // Should include start, start2 and all FixedLocations but NOT prelims
		private int tilesToNextLocation;
		private int nextLocationIndex;
		private int prevLocationIndex;
		private List<string> usedRandomLocations;

		private LootProfile zoneLootProfile;

		private int tilesToNextStyleChange;
		private bool isCliffChange;
		private int cliffTerrainElevationModifier;
		private int terrainElevation;
		private float terrainMinScaleY;
		private float goalTerrainMinScaleY;
		private float terrainScaleChangePerGeneration;
		private float vistaSpawnChance;
		private int currentTerrainMaterialIndex;
		private int goalTerrainMaterialIndex;
		private int cliffMaterialIndex;
		private float terrainMaterialLerp;
		private float terrainMaterialLerpChangePerGeneration;
		private float perlinScale;
		private float goalPerlinScale;
		private float perlinScaleChangePerGeneration;

		public bool infiniteMode;
		private List<int> infiniteModeCadenceIndexes;

		// Associations
		private List<Decoration> decorations;
		private Clouds clouds;
		private List<Harvestable> harvestables;
		private List<FlightPathHarvestable> flightPathHarvestables;

		// End of Zone
		private int endOfZoneCountdown;

		public static TerraformerDirector instance
		{
			get
			{
				return _director;
			}
		}

		private TerraformerDirector()
		{

		}

		/// <summary>
		/// Call once, before any generation has happened.
		/// </summary>
		public void Configure(ZoneDefinition zoneDefinition)
		{
			this.zoneDefinition = zoneDefinition;
			numberOfPrimaryGenerations = 0;
			nextLocationIndex = 0;
			isCliffChange = false;
			terrainElevation = 0;
			terrainMinScaleY = 0f; // Flat ground for prelims
			goalTerrainMinScaleY = 0f;
			vistaSpawnChance = 0f;
			terrainScaleChangePerGeneration = 0f;
			perlinScale = 0f;
			goalPerlinScale = 0f;
			perlinScaleChangePerGeneration = 0f;
			usedRandomLocations = new List<string>();
			decorations = new List<Decoration>();
			clouds = new Clouds();
			harvestables = new List<Harvestable>();
			flightPathHarvestables = new List<FlightPathHarvestable>();
			infiniteModeCadenceIndexes = new List<int>();
			infiniteMode = false;
			currentTerrainMaterialIndex = -1;
			goalTerrainMaterialIndex = -1;
			cliffMaterialIndex = -1;
			terrainMaterialLerp = 0f;
			terrainMaterialLerpChangePerGeneration = 0f;
			if (zoneDefinition.specialStartLocation)
			{
				tilesToNextLocation = 0;
			}
			else
			{
				tilesToNextLocation = zoneDefinition.generationsBetweenLocationsStart;
			}
			GenerateTerrainStyle(nextLocationIndex);
		}

		public void Restore(ZoneDefinition zoneDefinition)
		{
			this.zoneDefinition = zoneDefinition;
			numberOfPrimaryGenerations = DsGameSettings.gameSaver.TerraformerDirectorData.numberOfPrimaryGenerations;
			// Floored at 2 so a saved zero or negative count cannot fire a location on the first
			// primary generation after loading.
			tilesToNextLocation = Mathf.Max(2, DsGameSettings.gameSaver.TerraformerDirectorData.tilesToNextLocation); // Older saves could end up with negative (for fixed locations), and that was breaking the changes in terrain so it pays to cap it here to be safe - also don't want a tilesToNextLocation less than 2, it causes issues during artifact missions (???)
			nextLocationIndex = DsGameSettings.gameSaver.TerraformerDirectorData.nextLocationIndex;
			prevLocationIndex = DsGameSettings.gameSaver.TerraformerDirectorData.prevLocationIndex;
			usedRandomLocations = DsGameSettings.gameSaver.TerraformerDirectorData.usedRandomLocations.ToList();
			// Floored at 1 so a restored director does not pick a new terrain style on the very
			// first generation after loading.
			tilesToNextStyleChange = Mathf.Max(1, DsGameSettings.gameSaver.TerraformerDirectorData.tilesToNextStyleChange);
			isCliffChange = DsGameSettings.gameSaver.TerraformerDirectorData.isCliffChange;
			terrainElevation = DsGameSettings.gameSaver.TerraformerDirectorData.terrainElevation;
			terrainMinScaleY = DsGameSettings.gameSaver.TerraformerDirectorData.terrainMinScaleY;
			goalTerrainMinScaleY = DsGameSettings.gameSaver.TerraformerDirectorData.goalTerrainMinScaleY;
			terrainScaleChangePerGeneration = DsGameSettings.gameSaver.TerraformerDirectorData.terrainScaleChangePerGeneration;
			vistaSpawnChance = DsGameSettings.gameSaver.TerraformerDirectorData.vistaSpawnChance;
			currentTerrainMaterialIndex = DsGameSettings.gameSaver.TerraformerDirectorData.currentTerrainMaterialIndex;
			goalTerrainMaterialIndex = DsGameSettings.gameSaver.TerraformerDirectorData.goalTerrainMaterialIndex;
			cliffMaterialIndex = DsGameSettings.gameSaver.TerraformerDirectorData.cliffMaterialIndex;
			terrainMaterialLerp = DsGameSettings.gameSaver.TerraformerDirectorData.terrainMaterialLerp;
			terrainMaterialLerpChangePerGeneration = DsGameSettings.gameSaver.TerraformerDirectorData.terrainMaterialLerpChangePerGeneration;
			perlinScale = DsGameSettings.gameSaver.TerraformerDirectorData.perlinScale;
			goalPerlinScale = DsGameSettings.gameSaver.TerraformerDirectorData.goalPerlinScale;
			perlinScaleChangePerGeneration = DsGameSettings.gameSaver.TerraformerDirectorData.perlinScaleChangePerGeneration;
			infiniteMode = DsGameSettings.gameSaver.TerraformerDirectorData.infiniteMode;
			if (DsGameSettings.gameSaver.TerraformerDirectorData.infiniteModeCadenceIndexes != null)
			{
				infiniteModeCadenceIndexes = DsGameSettings.gameSaver.TerraformerDirectorData.infiniteModeCadenceIndexes.ToList();
			}
			else
			{
				infiniteModeCadenceIndexes = new List<int>(); // Older saves didn't have this and will now have null for this
			}

			// Restore terrain and shared associations
			decorations = DsGameSettings.gameSaver.TerraformerDirectorData.decorations.ToList();
			// Only indexes are saved for decorations, harvestables and flight path harvestables,
			// so their definition links are filled back in from the zone by index; reordering the
			// zone's lists after a save points them at different entries.
			foreach (Decoration decoration in decorations)
			{
				decoration.decoration = zoneDefinition.decorations[decoration.zoneDefinitionIndex];
			}
			clouds = DsGameSettings.gameSaver.TerraformerDirectorData.clouds;
			// The cloud definition is not saved, so it is reattached from the zone here.
			clouds.clouds = zoneDefinition.clouds;
			harvestables = DsGameSettings.gameSaver.TerraformerDirectorData.harvestables.ToList();
			foreach (Harvestable harvestable in harvestables)
			{
				harvestable.harvestable = zoneDefinition.harvestables[harvestable.zoneDefinitionIndex];
			}
			flightPathHarvestables = DsGameSettings.gameSaver.TerraformerDirectorData.flightPathHarvestables.ToList();
			foreach (FlightPathHarvestable flightPathHarvestable in flightPathHarvestables)
			{
				flightPathHarvestable.flightPathHarvestable = zoneDefinition.flightPathHarvestables[flightPathHarvestable.zoneDefinitionIndex];
			}
		}

		/// <summary>
		/// Called once per generated tile. Only primary-direction calls advance counters, place
		/// locations or change style; every call still steps the gradual scale, noise, material and
		/// density changes toward their goals.
		/// </summary>
		public GenerationInstructions GetGenerationInstructions(bool isPrimaryDirectionGen)
		{
			GenerationInstructions instructions = new GenerationInstructions();
			if (isPrimaryDirectionGen && tilesToNextLocation <= 0)
			{
				int locationCadenceIndex = 0;
				// Once the cadence is used up, or in endless mode, locations are drawn at random
				// instead of in order.
				if (infiniteMode || nextLocationIndex >= zoneDefinition.locationCadence.Length)
				{
					// With N cadence entries, N - 1 are eligible (index 0 is excluded), so the
					// history is cleared once each has been used. Because the previous index is
					// still rejected after the clear, the same location never appears twice in a
					// row, unless it is the only eligible one (two cadence entries).
					if (infiniteModeCadenceIndexes.Count == zoneDefinition.locationCadence.Length - 1)
					{
						// Throw our all locations (including prev) into the mix.
						infiniteModeCadenceIndexes.Clear();
					}
					locationCadenceIndex = UnityEngine.Random.Range(1, zoneDefinition.locationCadence.Length); // 0 is the start location so ignore that
					while ((locationCadenceIndex == prevLocationIndex && zoneDefinition.locationCadence.Length > 2) || infiniteModeCadenceIndexes.Contains(locationCadenceIndex))
					{
						locationCadenceIndex = UnityEngine.Random.Range(1, zoneDefinition.locationCadence.Length); // 0 is the start location so ignore that
					}
					infiniteModeCadenceIndexes.Add(locationCadenceIndex);
				}
				else
				{
					locationCadenceIndex = nextLocationIndex;
				}

				// Recorded before the lookup so the next random draw can avoid repeating this
				// entry.
				prevLocationIndex = locationCadenceIndex;
				instructions.locationCadenceIndex = locationCadenceIndex;
				ZoneDefinition.LocationCadence locationCadence = zoneDefinition.locationCadence[locationCadenceIndex];
				if (locationCadence.fixedLocation)
				{
					instructions.isFixedLocation = true;

					// Find actual index as it might not just be location cadence index
					for (int i = 0; i < zoneDefinition.fixedLocations.Count; i++)
					{
						if (zoneDefinition.fixedLocations[i].fixedIndex == locationCadenceIndex)
						{
							instructions.locationIndex = i;
							instructions.locationLootAmount = zoneDefinition.fixedLocations[i].lootAmount;
							break;
						}
					}

					if (locationCadenceIndex == 0 && zoneDefinition.specialStartLocation)
					{
						instructions.startLocation = true;
						instructions.locationGridOffset = zoneDefinition.startLocationGridOffset;
					}
				}
				else
				{
					instructions.isFixedLocation = false;
					instructions.locationLootAmount = locationCadence.locationLootAmount;
					ZoneDefinition.TerrainLocation locationDefinition;
					// Random locations are only drawn from those whose lootAmount matches the
					// cadence's. An empty match makes Random.Range(0, 0) return 0 and the indexing
					// throw.
					List<ZoneDefinition.TerrainLocation> locationsWithCorrectResourceAmount = zoneDefinition.randomLocations.Where(l => l.lootAmount == locationCadence.locationLootAmount).ToList();
					// Unused names are preferred. When all of them are used, or in endless mode,
					// any matching location may repeat.
					if (!infiniteMode && locationsWithCorrectResourceAmount.Any(l => !usedRandomLocations.Contains(l.name)))
					{
						locationsWithCorrectResourceAmount = locationsWithCorrectResourceAmount.Where(l => !usedRandomLocations.Contains(l.name)).ToList();
						locationDefinition = locationsWithCorrectResourceAmount[UnityEngine.Random.Range(0, locationsWithCorrectResourceAmount.Count)];
					}
					else
					{
						// It's not a definite but allows us to restart the list if we have run out of options
						locationDefinition = locationsWithCorrectResourceAmount[UnityEngine.Random.Range(0, locationsWithCorrectResourceAmount.Count)];
					}

					// Find actual index as it might not just be location cadence index
					for (int i = 0; i < zoneDefinition.randomLocations.Count; i++)
					{
						if (locationDefinition.name == zoneDefinition.randomLocations[i].name)
						{
							instructions.locationIndex = i;
							break;
						}
					}
					// Endless mode never records names, so repeats are always allowed there.
					if (!infiniteMode)
					{
						usedRandomLocations.Add(locationDefinition.name);
					}
				}

				instructions.locationTrapsPercentToKeep = locationCadence.trapsPercentToKeep;
				instructions.locationExitMessage = locationCadence.locationExitMessage;

				// Loot is built from this cadence entry's requirements for the location that is
				// just being placed.
				SetLocationLoot(instructions, locationCadence);

				// Set number of primary generations until next location
				if (infiniteMode)
				{
					// Random.Range with int arguments excludes the maximum, so endless mode
					// spacing is Start to Maximum - 1.
					tilesToNextLocation = UnityEngine.Random.Range(zoneDefinition.generationsBetweenLocationsStart, zoneDefinition.generationsBetweenLocationsMaximum);
				}
				else if (instructions.startLocation && zoneDefinition.specialSecondLocation)
				{
					tilesToNextLocation = zoneDefinition.generationsBetweenFirstAndSecondLocations;
				}
				else
				{
					// Spacing grows with the cadence index but never exceeds the maximum. For
					// example, start 20, increase 5, index 3 gives min(max, 35).
					tilesToNextLocation = Mathf.Min(zoneDefinition.generationsBetweenLocationsMaximum, zoneDefinition.generationsBetweenLocationsStart + (locationCadenceIndex * zoneDefinition.generationsBetweenLocationsIncrease));
				}

				// Update flight path harvestable spawn possibilities
				flightPathHarvestables.Clear();
				for (int i = 0; i < zoneDefinition.flightPathHarvestables.Length; i++)
				{
					ZoneDefinition.FlightPathHarvestable actualFlightPathHarvestable = zoneDefinition.flightPathHarvestables[i];
					// This compares against nextLocationIndex before the increment, so it is the
					// index of the location just placed.
					if (nextLocationIndex >= actualFlightPathHarvestable.spawnAfterLocationIndex)
					{
						// The int Range excludes its upper bound, hence the + 1 to make
						// maxNumBetweenLocations reachable.
						int spawnCount = UnityEngine.Random.Range(actualFlightPathHarvestable.minNumBetweenLocations, actualFlightPathHarvestable.maxNumBetweenLocations + 1);
						// No more than the window has slots (one where it is empty), so the draw below ends.
						spawnCount = Mathf.Min(spawnCount, Mathf.Max(1, tilesToNextLocation - 19));
						if (spawnCount > 0)
						{
							List<int> primaryGenerationNumsToSpawnAt = new List<int>();
							int primaryGenerationToSpawn = -1;
							for (int x = 0; x < spawnCount; x++)
							{
								// Slots are drawn at least 10 generations after this location and
								// more than 9 before the next one. For example, with
								// tilesToNextLocation 30 and current generation 100, slots fall in
								// 110 to 120.
								while (primaryGenerationToSpawn == -1 || primaryGenerationNumsToSpawnAt.Contains(primaryGenerationToSpawn))
								{
									primaryGenerationToSpawn = UnityEngine.Random.Range(numberOfPrimaryGenerations + 10, numberOfPrimaryGenerations + tilesToNextLocation - 9);
								}
								primaryGenerationNumsToSpawnAt.Add(primaryGenerationToSpawn);
							}

							flightPathHarvestables.Add(new FlightPathHarvestable()
							{
								flightPathHarvestable = actualFlightPathHarvestable,
								zoneDefinitionIndex = i,
								primaryGenerationNumsToSpawnAt = primaryGenerationNumsToSpawnAt.ToArray()
							});
						}
					}
				}

				// Incremented only after cadence lookups and spawn planning, which all use the
				// pre-increment value.
				nextLocationIndex++;

				if (!infiniteMode && nextLocationIndex >= zoneDefinition.locationCadence.Length)
				{
					// The end of the zone is reached five primary generations after the final
					// cadence location.
					endOfZoneCountdown = 5;
				}
			}

			if (isPrimaryDirectionGen)
			{
				if (tilesToNextStyleChange <= 0)
				{
					// Run after the location block, so the style uses the updated
					// nextLocationIndex and tilesToNextLocation.
					GenerateTerrainStyle(nextLocationIndex);

					if (isCliffChange)
					{
						instructions.isCliff = true;
						instructions.cliffTerrainElevationModifier = cliffTerrainElevationModifier;
						isCliffChange = false;

						// After the first location nextLocationIndex is 1, so this marks the cliff
						// that was queued by GenerateTerrainStyle for that case.
						if (nextLocationIndex == 1 && zoneDefinition.cliffAfterFirstLocation)
						{
							instructions.spawnCliffAtStartOfNewArea = true;
						}
					}
				}

				// Add flight path harvestables to spawn
				foreach (FlightPathHarvestable flightPathHarvestable in flightPathHarvestables)
				{
					// The current generation number is checked before it is incremented, matching
					// the absolute numbers chosen when the slots were planned.
					if (flightPathHarvestable.primaryGenerationNumsToSpawnAt.Contains(numberOfPrimaryGenerations))
					{
						instructions.flightPathHarvestables.Add(flightPathHarvestable.flightPathHarvestable);
					}
				}

				tilesToNextLocation--;
				tilesToNextStyleChange--;
				numberOfPrimaryGenerations++;

				// End of Zone rules
				if (!infiniteMode && nextLocationIndex >= zoneDefinition.locationCadence.Length)
				{
					// On the generation that counts down to 0, a drop cliff is emitted. Every
					// later generation is in end-of-zone mode, and the countdown then stays at 0.
					if (endOfZoneCountdown == 0)
					{
						instructions.endOfZoneMode = true;
					}
					if (endOfZoneCountdown > 0)
					{
						endOfZoneCountdown--;
						if (endOfZoneCountdown == 0)
						{
							instructions.isCliff = true;
							instructions.cliffTerrainElevationModifier = -1;
							// The elevation is lowered permanently so later tiles sit below the
							// drop cliff.
							terrainElevation--;
						}
					}
				}
			}


			// The step moves toward the goal and is clamped so it never passes it. A zero step
			// leaves the value unchanged.
			if (terrainScaleChangePerGeneration > 0)
			{
				if (terrainMinScaleY < goalTerrainMinScaleY)
				{
					terrainMinScaleY = Mathf.Min(goalTerrainMinScaleY, terrainMinScaleY + terrainScaleChangePerGeneration);
				}
			}
			else if (terrainScaleChangePerGeneration < 0)
			{
				if (terrainMinScaleY > goalTerrainMinScaleY)
				{
					terrainMinScaleY = Mathf.Max(goalTerrainMinScaleY, terrainMinScaleY + terrainScaleChangePerGeneration);
				}
			}
			instructions.terrainMinScaleY = terrainMinScaleY;
			// The maximum height is always the minimum plus the zone's fixed variation, so only
			// the minimum drifts.
			instructions.terrainMaxScaleY = terrainMinScaleY + zoneDefinition.terrainVariationScaleY;
			instructions.vistaSpawnChance = vistaSpawnChance;

			if (terrainMaterialLerp < 1)
			{
				terrainMaterialLerp = Mathf.Clamp(terrainMaterialLerp + terrainMaterialLerpChangePerGeneration, 0, 1);
			}

			// Exact equality holds because the Clamp above pins the value to 1.
			if (terrainMaterialLerp == 1) // Don't bother lerping, just set a the final material
			{
				instructions.terrainMaterial = zoneDefinition.terrainMaterials[goalTerrainMaterialIndex];
			}
			else // Lerp between current and goal
			{
				// A new Material is allocated for each generation while a blend is in progress.
				// The blend starts as a copy of the current material so that properties Lerp does
				// not touch come from it.
				instructions.terrainMaterial = new Material(zoneDefinition.terrainMaterials[currentTerrainMaterialIndex]); // Assume the first is an opaque that will be overridden by the lerp
				instructions.terrainMaterial.Lerp(zoneDefinition.terrainMaterials[currentTerrainMaterialIndex], zoneDefinition.terrainMaterials[goalTerrainMaterialIndex], terrainMaterialLerp);
			}
			instructions.cliffTerrainMaterial = zoneDefinition.cliffMaterials[cliffMaterialIndex];
			instructions.terrainElevation = terrainElevation;

			if (perlinScaleChangePerGeneration > 0)
			{
				if (perlinScale < goalPerlinScale)
				{
					perlinScale = Mathf.Min(goalPerlinScale, perlinScale + perlinScaleChangePerGeneration);
				}
			}
			else if (perlinScaleChangePerGeneration < 0)
			{
				if (perlinScale > goalPerlinScale)
				{
					perlinScale = Mathf.Max(goalPerlinScale, perlinScale + perlinScaleChangePerGeneration);
				}
			}
			instructions.perlinScale = perlinScale;

			foreach (Harvestable harvestable in harvestables)
			{
				if (harvestable.averagePerTileChangePerGeneration > 0)
				{
					if (harvestable.averagePerTile < harvestable.goalAveragePerTile)
					{
						harvestable.averagePerTile = Mathf.Min(harvestable.averagePerTile + harvestable.averagePerTileChangePerGeneration, harvestable.goalAveragePerTile);
					}
				}
				else if (harvestable.averagePerTileChangePerGeneration < 0)
				{
					if (harvestable.averagePerTile > harvestable.goalAveragePerTile)
					{
						harvestable.averagePerTile = Mathf.Max(harvestable.averagePerTile + harvestable.averagePerTileChangePerGeneration, harvestable.goalAveragePerTile);
					}
				}
			}
			// The same list objects are handed out and mutated on later calls, so consumers see
			// the live values.
			instructions.harvestables = harvestables;

			foreach (Decoration decoration in decorations)
			{
				if (decoration.averagePerTileChangePerGeneration > 0)
				{
					if (decoration.averagePerTile < decoration.goalAveragePerTile)
					{
						decoration.averagePerTile = Mathf.Min(decoration.averagePerTile + decoration.averagePerTileChangePerGeneration, decoration.goalAveragePerTile);
					}
				}
				else if (decoration.averagePerTileChangePerGeneration < 0)
				{
					if (decoration.averagePerTile > decoration.goalAveragePerTile)
					{
						decoration.averagePerTile = Mathf.Max(decoration.averagePerTile + decoration.averagePerTileChangePerGeneration, decoration.goalAveragePerTile);
					}
				}
			}
			instructions.decorations = decorations;


			if (clouds.averagePerTileChangePerGeneration > 0)
			{
				if (clouds.averagePerTile < clouds.goalAveragePerTile)
				{
					clouds.averagePerTile = Mathf.Min(clouds.averagePerTile + clouds.averagePerTileChangePerGeneration, clouds.goalAveragePerTile);
				}
			}
			else if (clouds.averagePerTileChangePerGeneration < 0)
			{
				if (clouds.averagePerTile > clouds.goalAveragePerTile)
				{
					clouds.averagePerTile = Mathf.Max(clouds.averagePerTile + clouds.averagePerTileChangePerGeneration, clouds.goalAveragePerTile);
				}
			}
			instructions.clouds = clouds;

			return instructions;
		}

		/// <summary>
		/// This sets a new style for the next stretch: how long it lasts, goal values, and the
		/// per-generation steps to reach them over terrainChangeInterval generations. The start and
		/// second-location cases reset to fixed zone values instead of random goals.
		/// </summary>
		private void GenerateTerrainStyle(int nextLocation)
		{
			if (nextLocation == 0 && zoneDefinition.specialStartLocation)
			{
				// A stretch of one generation, so the start style is used once before the next
				// style is picked.
				tilesToNextStyleChange = 1; // ??? Because we want one short set to use and one shortage set to clean up with, and some of the stuff gets set in the "actual" generation code loop now which means the start location needs to "exist" twice so the first location generated after can have it's prep done
			}
			else if (nextLocation == 1 && zoneDefinition.specialSecondLocation)
			{
				tilesToNextStyleChange = zoneDefinition.generationsBeforeFirstTerrainStyleChange; // ??? Because we need to create a transition area that won't go so far along that we hit a location (and we can't just have a change at the same time as a location because we need to know what the scale number is before it changes)
			}
			else
			{
				// A style lasts twice the distance to the next location as it stands now.
				tilesToNextStyleChange = tilesToNextLocation * 2;
			}

			// The int Range gives an interval of 8, 9 or 10 generations.
			int terrainChangeInterval = UnityEngine.Random.Range(8, 11); // Second number is exclusive
			if (nextLocation == 1 && zoneDefinition.cliffAfterFirstLocation)
			{
				isCliffChange = true;
				cliffTerrainElevationModifier = 1;
				terrainElevation++;
				// A shorter blend after the cliff, so the change is finished within three
				// generations.
				terrainChangeInterval = 3; // To ensure we have engough room for 3 gens of prelims
			}
			float min;
			float max;

			// Due to wanting pre tutorial/start and post tutorial to have different styles, we have to have a special setup of first configure params regardless of whether there's a tutorial/start
			if (nextLocation == 0 && zoneDefinition.specialStartLocation)
			{
				// Go back to base and reset preferences
				terrainMinScaleY = zoneDefinition.terrainPreStartScaleY;
				goalTerrainMinScaleY = terrainMinScaleY;
				terrainScaleChangePerGeneration = 0;
				perlinScale = zoneDefinition.preStartPerlinScale;
				goalPerlinScale = perlinScale;
				perlinScaleChangePerGeneration = 0;
				currentTerrainMaterialIndex = 0;
				goalTerrainMaterialIndex = currentTerrainMaterialIndex;
				cliffMaterialIndex = 0;
				terrainMaterialLerp = 1;
				terrainMaterialLerpChangePerGeneration = 0;
				vistaSpawnChance = 0;
			}
			else if (nextLocation == 1 && zoneDefinition.specialSecondLocation)
			{
				// Go back to base and reset preferences
				terrainMinScaleY = zoneDefinition.terrainMinScaleY;
				goalTerrainMinScaleY = zoneDefinition.terrainPostStartScaleY;
				terrainScaleChangePerGeneration = (goalTerrainMinScaleY - terrainMinScaleY) / terrainChangeInterval;
				perlinScale = zoneDefinition.postStartPerlinScale;
				goalPerlinScale = perlinScale;
				perlinScaleChangePerGeneration = 0;
				currentTerrainMaterialIndex = 0;
				goalTerrainMaterialIndex = currentTerrainMaterialIndex;
				cliffMaterialIndex = 0;
				terrainMaterialLerp = 1;
				terrainMaterialLerpChangePerGeneration = 0;
				vistaSpawnChance = zoneDefinition.vistas.maxSpawnChance; // 100% of spawning one or two. not in prelims though.
			}
			else
			{
				if (isCliffChange)
				{
					// After a cliff, the scale restarts from the zone minimum instead of blending
					// from the old height.
					terrainMinScaleY = zoneDefinition.terrainMinScaleY;
				}

				// Terrain material lerping
				if (zoneDefinition.terrainMaterials.Length > 1)
				{
					if (goalTerrainMaterialIndex >= 0) // If it's -1, we haven't yet made it to the first location, don't change the current material
					{
						currentTerrainMaterialIndex = goalTerrainMaterialIndex;
					}
					
					// This loop forces the goal material to differ from the current one. It only
					// terminates because there is more than one material.
					while (goalTerrainMaterialIndex == -1 || goalTerrainMaterialIndex == currentTerrainMaterialIndex)
					{
						int randomMaterial = UnityEngine.Random.Range(0, zoneDefinition.terrainMaterials.Length);
						goalTerrainMaterialIndex = randomMaterial;
						cliffMaterialIndex = randomMaterial; // Cliff material just matches regular material. The cliff stuff is configured so that they can be different if being lead
					}
					// The first material, with none before it, is blended from itself.
					if (currentTerrainMaterialIndex == -1)
						currentTerrainMaterialIndex = goalTerrainMaterialIndex;
					terrainMaterialLerp = 0;
					// For example, an interval of 8 gives steps of 0.125, so the blend completes
					// after 8 generations.
					terrainMaterialLerpChangePerGeneration = 1f / terrainChangeInterval;
				}
				else if (currentTerrainMaterialIndex == -1) // We've got the sole terrain material and it's not yet set
				{
					currentTerrainMaterialIndex = 0;
					goalTerrainMaterialIndex = currentTerrainMaterialIndex;
					cliffMaterialIndex = 0;
					terrainMaterialLerp = 1;
					terrainMaterialLerpChangePerGeneration = 0;
				}

				// Scale
				GetBands(zoneDefinition.terrainMinScaleY, zoneDefinition.terrainMaxScaleY, out min, out max);
				// To ensure we can make our terrain visible, we need to cap the min and max lerp points ready for scale generation to ensure we aren't asking for a flat bit of terrain
				min = Mathf.Min(min, zoneDefinition.terrainMaxScaleY - zoneDefinition.terrainVariationScaleY);
				max = Mathf.Max(max, zoneDefinition.terrainVariationScaleY);
				goalTerrainMinScaleY = UnityEngine.Random.Range(min, max);

				// For example, going from 2 to 5 over 10 generations gives a step of 0.3.
				terrainScaleChangePerGeneration = (goalTerrainMinScaleY - terrainMinScaleY) / terrainChangeInterval;

				GetBands(zoneDefinition.minPerlinScale, zoneDefinition.maxPerlinScale, out min, out max);
				goalPerlinScale = UnityEngine.Random.Range(min, max);
				perlinScaleChangePerGeneration = (goalPerlinScale - perlinScale) / terrainChangeInterval;

				GetBands(zoneDefinition.vistas.minSpawnChance, zoneDefinition.vistas.maxSpawnChance, out min, out max);
				vistaSpawnChance = UnityEngine.Random.Range(min, max);
			}

			// The entries are created once, on first use, in the zone order that Restore relies
			// on.
			if (!harvestables.Any())
			{
				for (int i = 0; i < zoneDefinition.harvestables.Count; i++)
				{
					harvestables.Add(new Harvestable()
					{
						harvestable = zoneDefinition.harvestables[i],
						zoneDefinitionIndex = i
					});
				}
			}
			foreach (Harvestable harvestable in harvestables)
			{
				if (nextLocation == 0 && zoneDefinition.specialStartLocation)
				{
					harvestable.averagePerTile = harvestable.harvestable.preStartAveragePerTile;
					harvestable.goalAveragePerTile = harvestable.averagePerTile;
					harvestable.averagePerTileChangePerGeneration = 0f;
				}
				else if (nextLocation == 1 && zoneDefinition.specialSecondLocation)
				{
					harvestable.averagePerTile = 0;
					harvestable.goalAveragePerTile = harvestable.harvestable.postStartAveragePerTile;
					harvestable.averagePerTileChangePerGeneration = (harvestable.goalAveragePerTile - harvestable.averagePerTile) / terrainChangeInterval;
				}
				else
				{
					if (isCliffChange)
					{
						harvestable.averagePerTile = 0;
					}

					// A linked harvestable is suppressed while its link's goal is 0. This depends
					// on the list order, because the link may or may not have been updated yet in
					// this same loop.
					if (harvestable.harvestable.linkedToHarvestable >= 0 && harvestables[harvestable.harvestable.linkedToHarvestable].goalAveragePerTile == 0)
					{
						harvestable.goalAveragePerTile = 0; // Irrelevant of the below we need to make it 0
					}
					else if (harvestable.harvestable.minAveragePerTile == 0 && UnityEngine.Random.Range(0, 5) == 0) // The min is 0 but we're not supposed to not have it (for a long time i.e. beyond first gen) all the time - some splashes
					{
						harvestable.goalAveragePerTile = 0;
					}
					else
					{
						GetBands(harvestable.harvestable.minAveragePerTile, harvestable.harvestable.maxAveragePerTile, out min, out max);
						harvestable.goalAveragePerTile = UnityEngine.Random.Range(min, max);
					}

					// Special case for the very first set of generation and the ones immediately after a start or second location - at the start it's too big a transition and there's odd pop in because we aren't transitioning the first time
					if (nextLocation == 0)
					{
						harvestable.averagePerTile = harvestable.goalAveragePerTile;
					}
					harvestable.averagePerTileChangePerGeneration = (harvestable.goalAveragePerTile - harvestable.averagePerTile) / terrainChangeInterval;
				}
			}

			if (!decorations.Any())
			{
				for (int i = 0; i < zoneDefinition.decorations.Count; i++)
				{
					decorations.Add(new Decoration()
					{
						decoration = zoneDefinition.decorations[i],
						zoneDefinitionIndex = i
					});
				}
			}
			foreach (Decoration decoration in decorations)
			{
				if (nextLocation == 0 && zoneDefinition.specialStartLocation)
				{
					decoration.averagePerTile = decoration.decoration.preStartAveragePerTile;
					decoration.goalAveragePerTile = decoration.averagePerTile;
					decoration.averagePerTileChangePerGeneration = 0;
				}
				else if (nextLocation == 1 && zoneDefinition.specialSecondLocation)
				{
					decoration.averagePerTile = 0;
					decoration.goalAveragePerTile = decoration.decoration.postStartAveragePerTile;
					decoration.averagePerTileChangePerGeneration = (decoration.goalAveragePerTile - decoration.averagePerTile) / terrainChangeInterval;
				}
				else
				{
					if (isCliffChange)
					{
						decoration.averagePerTile = 0;
					}

					if (decoration.decoration.minAveragePerTile == 0 && UnityEngine.Random.Range(0, 5) == 0) // The min is 0 but we're not supposed to not have it (for a long time i.e. beyond first gen) all the time - some splashes
					{
						decoration.goalAveragePerTile = 0;
					}
					else
					{
						GetBands(decoration.decoration.minAveragePerTile, decoration.decoration.maxAveragePerTile, out min, out max);
						decoration.goalAveragePerTile = UnityEngine.Random.Range(min, max);
					}

					// Special case for the very first set of generation and the ones immediately after a start or second location - at the start it's too big a transition and there's odd pop in because we aren't transitioning the first time
					if (nextLocation == 0)
					{
						decoration.averagePerTile = decoration.goalAveragePerTile;
					}
					decoration.averagePerTileChangePerGeneration = (decoration.goalAveragePerTile - decoration.averagePerTile) / terrainChangeInterval;
				}
			}

			// Clouds are recreated on every style change; the current density carries over as the
			// starting point for the branches below.
			clouds = new Clouds()
			{
				clouds = zoneDefinition.clouds,
				averagePerTile = clouds.averagePerTile
			};
			if (nextLocation == 0 && zoneDefinition.specialStartLocation)
			{
				clouds.averagePerTile = clouds.clouds.preStartAveragePerTile;
				clouds.goalAveragePerTile = clouds.averagePerTile;
				clouds.averagePerTileChangePerGeneration = 0;
			}
			else if (nextLocation == 1 && zoneDefinition.specialSecondLocation)
			{
				clouds.averagePerTile = 0;
				clouds.goalAveragePerTile = clouds.clouds.postStartAveragePerTile;
				clouds.averagePerTileChangePerGeneration = (clouds.goalAveragePerTile - clouds.averagePerTile) / terrainChangeInterval;
			}
			else
			{
				if (isCliffChange)
				{
					clouds.averagePerTile = 0;
				}

				// Clouds use a 1 in 4 chance of an empty stretch, compared with 1 in 5 for the
				// others.
				if (clouds.clouds.minAveragePerTile == 0 && UnityEngine.Random.Range(0, 4) == 0) // The min is 0 but we're not supposed to not have it (for a long time i.e. beyond first gen) all the time - some splashes
				{
					clouds.goalAveragePerTile = 0;
				}
				else
				{
					GetBands(clouds.clouds.minAveragePerTile, clouds.clouds.maxAveragePerTile, out min, out max);
					clouds.goalAveragePerTile = UnityEngine.Random.Range(min, max);
				}

				// Special case for the very first set of generation and the ones immediately after a start or second location - at the start it's too big a transition and there's odd pop in because we aren't transitioning the first time
				if (nextLocation == 0)
				{
					clouds.averagePerTile = clouds.goalAveragePerTile;
				}
				clouds.averagePerTileChangePerGeneration = (clouds.goalAveragePerTile - clouds.averagePerTile) / terrainChangeInterval;
			}
		}

		/// <summary>
		/// One of three bands is picked with equal odds: the bottom 10%, the middle 80% or the top
		/// 10%. For example, 0 to 10 gives 0 to 1, 1 to 9 or 9 to 10.
		/// </summary>
		private void GetBands(float overallMin, float overallMax, out float min, out float max)
		{
			switch (UnityEngine.Random.Range(1, 4))
			{
				case 1:
					min = overallMin;
					max = Mathf.Lerp(overallMin, overallMax, 0.1f);
					break;
				case 2:
					min = Mathf.Lerp(overallMin, overallMax, 0.1f);
					max = Mathf.Lerp(overallMin, overallMax, 0.9f);
					break;
				default:
					min = Mathf.Lerp(overallMin, overallMax, 0.9f);
					max = overallMax;
					break;
			}

		}

		/// <summary>
		/// The cadence's loot requirements are expanded into item counts on the instructions. Items
		/// without a recipe, or marked as specific, are added directly, and the others are mostly
		/// broken down into their recipe inputs.
		/// </summary>
		public void SetLocationLoot(GenerationInstructions instructions, ZoneDefinition.LocationCadence cadence)
		{
			foreach (ZoneDefinition.LootRequirement lootNeeded in cadence.loot)
			{
				// A chance of 1 or more always applies. Otherwise the requirement is skipped when
				// the roll exceeds the chance.
				if (lootNeeded.chance < 1 && UnityEngine.Random.Range(0f, 1f) > lootNeeded.chance)
				{
					// Chance was not in favour
					continue;
				}

				Recipe recipe = lootNeeded.recipe;
				int count = lootNeeded.count;
				if (recipe == null)
				{
					bool mustBeSpecificItem = lootNeeded.mustBeSpecificItem;
					if (!mustBeSpecificItem && lootNeeded.itemDefinition.Recipe == null)
					{
						mustBeSpecificItem = true; // If there's no recipe, we need to go with the specific item
					}
					if (mustBeSpecificItem)
					{
						AddToLocationLoot(instructions, lootNeeded.itemDefinition, lootNeeded.count, lootNeeded.dontUseContainers);
					}
					else
					{
						for (int i = 0; i < lootNeeded.count; i++)
						{
							if (UnityEngine.Random.Range(0f, 1f) <= 0.2f) // 20% chance of just it's own thing, else using it's recipe - some repetition
							{
								AddToLocationLoot(instructions, lootNeeded.itemDefinition, 1, lootNeeded.dontUseContainers);
							}
							else
							{
								// The nested inputs use lootNeeded.mustBeSpecificItem, which is
								// false here, so they can also be broken down.
								AddToLocationLoot(instructions, lootNeeded.itemDefinition.Recipe, 1, lootNeeded.mustBeSpecificItem, lootNeeded.dontUseContainers);
							}
						}
					}
				}
				else
				{
					AddToLocationLoot(instructions, recipe, count, lootNeeded.mustBeSpecificItem, lootNeeded.dontUseContainers);
				}
			}

			// Add buffer, exclude harvestables
			foreach (Loot loot in instructions.locationLoot)
			{
				// The buffer is only added to items that need 3 or more. For example, 4 required
				// with a 25% buffer gives 4 + ceil(1) = 5.
				if (loot.required >= 3 && cadence.addBufferLoot)
				{
					loot.required += Mathf.CeilToInt(loot.required * zoneDefinition.itemBufferPercent);
				}

				if (cadence.excludeHarvestablesFor.Contains(loot.itemDefinition))
				{
					loot.dontIncludeHarvestables = true;
				}
			}
		}

		/// <summary>
		/// Recipes are expanded recursively into ingredient counts. A recipe that can reach itself
		/// through its inputs keeps recursing.
		/// </summary>
		private void AddToLocationLoot(GenerationInstructions instructions, Recipe recipe, int count, bool keepSpecificIngredientItems, bool dontUseContainers)
		{
			// Add the items that need to be crafted
			foreach (Recipe.RecipeInput input in recipe.inputs)
			{
				bool mustBeSpecificItem = keepSpecificIngredientItems; // No reason to override and just do it in the loop every time
				if (!mustBeSpecificItem && input.itemDefinition.Recipe == null)
				{
					mustBeSpecificItem = true; // If there's no recipe, we need to go with the specific item
				}

				// This is rounded up so partial batches still get the full inputs. For example,
				// needing 3 outputs from a recipe that makes 2 per craft and uses 5 of an input
				// gives ceil(7.5) = 8.
				int inputCount = Mathf.CeilToInt((float)count * input.count / recipe.outputCount);
				if (mustBeSpecificItem)
				{
					AddToLocationLoot(instructions, input.itemDefinition, inputCount, dontUseContainers);
				}
				else
				{
					for (int i = 0; i < inputCount; i++)
					{
						if (UnityEngine.Random.Range(0f, 1f) <= 0.2f) // 20% chance of just it's own thing, else using it's recipe - some repetition
						{
							AddToLocationLoot(instructions, input.itemDefinition, 1, dontUseContainers);
						}
						else
						{
							// Deeper levels are always allowed to break down further, whatever the
							// top-level setting was.
							AddToLocationLoot(instructions, input.itemDefinition.Recipe, 1, false, dontUseContainers);
						}
					}
				}

			}
		}

		private void AddToLocationLoot(GenerationInstructions instructions, DsItemDefinition itemDefinition, int count, bool dontUseContainers)
		{
			// Add to location
			Loot lootEntry = instructions.locationLoot.SingleOrDefault(l => l.itemDefinition == itemDefinition);
			if (lootEntry != null)
			{
				lootEntry.required += count;
			}
			else
			{
				lootEntry = new Loot(itemDefinition, count);
				instructions.locationLoot.Add(lootEntry);
			}

			if (dontUseContainers) // We want to preferentially add to the existing lootEntry, so always set the entry's value when instructed - we don't want to be too variable since we only grab more loot when needed by a recipe
			{
				lootEntry.dontUseContainers = true;
			}

		}

		/// <summary>
		/// The definition references are NonSerialized, so Restore must rebuild them from the saved
		/// indexes. The Clouds object is saved by reference, not copied.
		/// </summary>
		public SaveData Save()
		{
			return new SaveData()
			{
				numberOfPrimaryGenerations = numberOfPrimaryGenerations,
				tilesToNextLocation = tilesToNextLocation,
				nextLocationIndex = nextLocationIndex,
				prevLocationIndex = prevLocationIndex,
				usedRandomLocations = usedRandomLocations.ToArray(),
				tilesToNextStyleChange = tilesToNextStyleChange,
				isCliffChange = isCliffChange,
				terrainElevation = terrainElevation,
				terrainMinScaleY = terrainMinScaleY,
				goalTerrainMinScaleY = goalTerrainMinScaleY,
				terrainScaleChangePerGeneration = terrainScaleChangePerGeneration,
				vistaSpawnChance = vistaSpawnChance,
				currentTerrainMaterialIndex = currentTerrainMaterialIndex,
				goalTerrainMaterialIndex = goalTerrainMaterialIndex,
				cliffMaterialIndex = cliffMaterialIndex,
				terrainMaterialLerp = terrainMaterialLerp,
				terrainMaterialLerpChangePerGeneration = terrainMaterialLerpChangePerGeneration,
				perlinScale = perlinScale,
				goalPerlinScale = goalPerlinScale,
				perlinScaleChangePerGeneration = perlinScaleChangePerGeneration,
				decorations = decorations.ToArray(),
				clouds = clouds,
				harvestables = harvestables.ToArray(),
				flightPathHarvestables = flightPathHarvestables.ToArray(),
				infiniteMode = infiniteMode,
				infiniteModeCadenceIndexes = infiniteModeCadenceIndexes.ToArray()
			};
		}

		[Serializable]
		public class GenerationInstructions
		{
			public bool isFixedLocation;
			public int locationIndex; // Index of Fixed or Random Location depending on isFixedLocation.  -1 if nothing should be spawned, e.g. within a transition zone between locations
			public int locationCadenceIndex;
			public bool startLocation;
			public ZoneDefinition.LocationType locationLootAmount;
			public Vector3Int locationGridOffset;
			public List<Loot> locationLoot;
			public float locationTrapsPercentToKeep;
			public string locationExitMessage;
			public int terrainElevation;
			public float terrainMinScaleY;
			public float terrainMaxScaleY;
			public float vistaSpawnChance;
			public Material terrainMaterial;
			public Material cliffTerrainMaterial;
			public float perlinScale;
			public List<Harvestable> harvestables;
			public List<ZoneDefinition.FlightPathHarvestable> flightPathHarvestables; // Actually only want one or two of these here at any given time
			public List<Decoration> decorations;
			public Clouds clouds;
			public bool isCliff;
			/// <summary>
			/// Set to 1 for the cliff after the first location and -1 for the end-of-zone drop.
			/// </summary>
			public int cliffTerrainElevationModifier; // Passed as a one time 1 or -1
			public bool spawnCliffAtStartOfNewArea;
			public bool endOfZoneMode;
			public bool infiniteMode;

			public GenerationInstructions()
			{
				locationLoot = new List<Loot>();
				locationIndex = -1;
				flightPathHarvestables = new List<ZoneDefinition.FlightPathHarvestable>();
			}
		}

		[Serializable]
		public class Decoration
		{
			[NonSerialized]
			public ZoneDefinition.TerrainDecoration decoration;
			public int zoneDefinitionIndex;
			public float averagePerTile;
			public float averagePerTileChangePerGeneration;
			public float goalAveragePerTile;
		}

		[Serializable]
		public class Clouds
		{
			[NonSerialized]
			public ZoneDefinition.Clouds clouds;
			public int zoneDefinitionIndex;
			public float averagePerTile;
			public float averagePerTileChangePerGeneration;
			public float goalAveragePerTile;
		}

		[Serializable]
		public class Harvestable
		{
			[NonSerialized]
			public ZoneDefinition.TerrainHarvestable harvestable;
			public int zoneDefinitionIndex;
			public float averagePerTile;
			public float averagePerTileChangePerGeneration;
			public float goalAveragePerTile;
		}

		[Serializable]
		public class FlightPathHarvestable
		{
			[NonSerialized]
			public ZoneDefinition.FlightPathHarvestable flightPathHarvestable;
			public int zoneDefinitionIndex;
			public int[] primaryGenerationNumsToSpawnAt;
		}

		[Serializable]
		public class LootProfile
		{
			public int zoneItemsCount;
			public int zoneServesCount;
			public float itemsPerServe;
			public Dictionary<LootLevel, int> lootLevelItemsCount;
			public Dictionary<LootLevel, int> lootLevelServes;
			public Dictionary<LootLevel, float> lootLevelItemsPerServe;
			public Dictionary<LootLevel, List<Loot>> lootLevelItems;

			public LootProfile()
			{
				lootLevelItemsCount = new Dictionary<LootLevel, int>();
				lootLevelServes = new Dictionary<LootLevel, int>();
				lootLevelItemsPerServe = new Dictionary<LootLevel, float>();
				lootLevelItems = new Dictionary<LootLevel, List<Loot>>();
				foreach (LootLevel lootLevel in Enum.GetValues(typeof(LootLevel)).Cast<LootLevel>())
				{
					lootLevelItemsCount.Add(lootLevel, 0);
					lootLevelServes.Add(lootLevel, 0);
					lootLevelItemsPerServe.Add(lootLevel, 0);
					lootLevelItems.Add(lootLevel, new List<Loot>());
				}
			}
		}

		[Serializable]
		public class Loot
		{
			public DsItemDefinition itemDefinition;
			public bool dontIncludeHarvestables; // When spawning harvestables, don't use the keys from our locationLoot - either because it would render a location uncompleteable as there weren't enough extractables to get what was needed, or because there's a separate "rule" for using that particular harvestable and we don't want it to be too common in the location
			public bool dontUseContainers; // When adding loot, if we already have some of this item in here we modify the existing lootEntry and if we've added new loot after such a modification we need a way to say we don't want to use a container
			public int required;
			public int spawnedAsItems;
			public int spawnedAsHarvestable;
			public int spawnedInContainers;

			public Loot(DsItemDefinition itemDefinition, int required)
			{
				this.itemDefinition = itemDefinition;
				this.required = required;
			}

			public int Remaining
			{
				get
				{
					// The value is floored at 0, so spawning more than required never gives a
					// negative remainder.
					return Mathf.Max(0, required - Spawned); // If more than enough were spawned, consider complete
				}
			}

			public int Spawned
			{
				get
				{
					return spawnedAsItems + spawnedAsHarvestable + spawnedInContainers;
				}
			}
		}

		[Serializable]
		public class SaveData
		{
			public int numberOfPrimaryGenerations;
			public int tilesToNextLocation;
			public int nextLocationIndex;
			public int prevLocationIndex;
			public string[] usedRandomLocations;
			public int tilesToNextStyleChange;
			public bool isCliffChange;
			public int terrainElevation;
			public float terrainMinScaleY;
			public float goalTerrainMinScaleY;
			public float terrainScaleChangePerGeneration;
			public float vistaSpawnChance;
			public int currentTerrainMaterialIndex;
			public int goalTerrainMaterialIndex;
			public int cliffMaterialIndex;
			public float terrainMaterialLerp;
			public float terrainMaterialLerpChangePerGeneration;
			public float perlinScale;
			public float goalPerlinScale;
			public float perlinScaleChangePerGeneration;
			public Decoration[] decorations;
			public Clouds clouds;
			public Harvestable[] harvestables;
			public FlightPathHarvestable[] flightPathHarvestables;
			public bool infiniteMode;
			public int[] infiniteModeCadenceIndexes;
		}
	}
}
