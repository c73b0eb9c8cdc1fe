using System.IO;
using TaldaRio;
using TaldaRio.IOC;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartupTests
	{
		// The game started from StartupScene, as the player starts it, reaches the Entry scene with its subsystems loaded.
		[Fact]
		public void StartupSceneReachesEntrySceneWithSubsystemsLoaded()
		{
			PlayerHost.Player.Paced = false;
			PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), "bingo-start-test-" + Path.GetRandomFileName()));

			Assert.True(PlayerHost.Player.WaitFor(() => GameController.GetCurrentScene() is EntryScene, 30f), "EntryScene was not reached");
			Assert.Equal("EntryScene", SceneManager.GetActiveScene().name);
			Assert.IsType<Bingo.BingoSubsystemLoader>(SubsystemRegistry.Loader);
			Assert.NotNull(SubsystemRegistry.ServerSettingsManager);
			Assert.NotNull(SubsystemRegistry.UserSettingsManager);
		}
	}
}
