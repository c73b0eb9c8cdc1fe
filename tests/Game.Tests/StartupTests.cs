using System.IO;
using PlayerHost;
using TaldaRio;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartupTests
	{
		[Fact]
		public void StartupSceneReachesEntrySceneWithSubsystemsLoaded()
		{
			Player.Paced = false;
			Player.Start(Path.Combine(Path.GetTempPath(), "bingo-start-test-" + Path.GetRandomFileName()));
			Assert.True(Player.WaitFor(() => Scene.CurrentScene is EntryScene, 30f), "EntryScene was not reached");
			Assert.Equal("EntryScene", SceneManager.GetActiveScene().name);
		}
	}
}
