/*
 * Runs the example program's Main with Console.Out redirected to a StringWriter. It asserts exit
 * code 0 and that the startup listing names each expected service.
 */
using System;
using System.IO;
using Xunit;

namespace EldeVia.Tests
{
	public class ExampleTests
	{
		[Fact]
		public void TheProgramStartsTheConductorAndPrintsItsServices()
		{
			// The original writer is restored in finally, so a throwing Main does not leave the
			// console redirected.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			int code;
			try
			{
				code = EldeVia.Example.Program.Main(new string[0]);
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Equal(0, code);
			Assert.Contains("Conductor started with services:", output.ToString());
			Assert.Contains("EldeVia.Name.NameService", output.ToString());
			Assert.Contains("EldeVia.Audio.AudioService", output.ToString());
			Assert.Contains("EldeVia.RPG.Combat.CombatService", output.ToString());
			Assert.Contains("EldeVia.RPG.Abilities.AbilityService", output.ToString());
			Assert.Contains("EldeVia.RPG.Dialogues.DialogueService", output.ToString());
			Assert.Contains("EldeVia.RPG.Interactions.InteractionService", output.ToString());
			Assert.Contains("EldeVia.RPG.Inventory.InventoryService", output.ToString());
			Assert.Contains("EldeVia.RPG.Progression.ProgressionService", output.ToString());
			Assert.Contains("EldeVia.RPG.Factions.FactionService", output.ToString());
		}
	}
}
