/*
 * Checks that what SaveGameManager saves to disk is read back by a separate SaveGame instance.
 * GAME_DATA_DIR is pointed at a fresh temporary directory before EngineLoop.Reset and Load, so the
 * file starts empty.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveGameTests
{
	[Fact]
	public void SavedCoinsItemsAndPropertiesLoadBackIntoANewSaveGame()
	{
		string dataDir = Path.Combine(Path.GetTempPath(), "savegame-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		EngineLoop.Reset();
		SaveGameManager.Load();

		SaveGameManager.AddCoins(100);
		SaveGameManager.BuyItem(30, "booster_shield", 2);
		SaveGameManager.SetProperty("has_shown_intro", 1);
		SaveGameManager.Save();

		Assert.True(File.Exists(SaveGameManager.FilePath));
		SaveGame loaded = new SaveGame();
		Assert.True(loaded.Load(SaveGameManager.FilePath));
		// 100 coins less the 30 paid for the two shields leaves 70.
		Assert.Equal(70, loaded.Coins);
		Assert.Equal(2, loaded.GetItem("booster_shield").Count);
		Assert.Equal(1, loaded.GetProperty("has_shown_intro"));
	}

	[Fact]
	public void AStartingMountOfAMissionTheSaveDoesNotHoldIsNotFinalised()
	{
		SaveGame save = new SaveGame();
		save.SetStartingMountIsFinalised("mission_unknown", "startingmount_sled", true);
		// Setting the flag for a mission the save does not hold has no effect when read back.
		Assert.False(save.GetStartingMountIsFinalised("mission_unknown", "startingmount_sled"));
	}
}
