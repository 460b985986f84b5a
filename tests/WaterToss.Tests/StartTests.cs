using System.Collections.Generic;
using Melvezo;
using Xunit;

namespace WaterToss.Tests
{
	public class StartTests
	{
		class Witness
		{
			public List<string> seen = new List<string>();
			[Handler] public void OnAwaked(InitialExecution.Awaked m) { seen.Add("Awaked"); }
			[Handler] public void OnStarted(InitialExecution.Started m) { seen.Add("Started"); }
		}

		[Fact]
		public void Boot_ReadsTheConfig_RegistersTheModules_AndDispatchesAwakedThenStarted()
		{
			var witness = new Witness();
			// Registered before the boot so the witness already listens when Awaked is dispatched;
			// the finally unregisters it so later tests don't feed its list.
			GameSystem.RegisterObject(witness);
			try
			{
				Game.Boot();

				Assert.Equal("EN", GameSystem.config["Locale"]);
				Assert.NotNull(GameSystem.FindModule<AudioModule>());
				Assert.Equal(new[] { "Awaked", "Started" }, witness.seen);
			}
			finally
			{
				GameSystem.UnregisterObject(witness);
			}
		}
	}
}
