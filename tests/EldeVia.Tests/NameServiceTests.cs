/*
 * Tests that the name service finds objects carrying a State by name and by tag only after a step.
 * Duplicates come back in creation order, and the FirstBy lookups return the earlier one. A
 * destroyed object drops out after the next step, and the lookups answer null once nothing
 * matches.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class NameServiceTests
	{
		[Fact]
		public void EventManagersRegisterWhenTheyStartAndLeaveWhenDestroyed()
		{
			Conductor conductor = Scene.Start(typeof(NameService));
			INameService names = conductor.GetLocalServiceByInterface<INameService>();
			GameObject guard1 = new GameObject("Guard");
			guard1.tag = "Enemy";
			guard1.AddComponent<State>();
			GameObject guard2 = new GameObject("Guard");
			guard2.tag = "Enemy";
			guard2.AddComponent<State>();
			GameObject chest = new GameObject("Chest");
			chest.AddComponent<State>();
			// Before the first step, nothing is registered.
			Assert.Null(names.FirstByName("Guard"));

			StandIn.Step();

			Assert.Equal(new[] { guard1, guard2 }, names.GetByName("Guard"));
			Assert.Equal(new[] { guard1, guard2 }, names.GetByTag("Enemy"));
			Assert.Same(guard1, names.FirstByName("Guard"));
			Assert.Same(guard1, names.FirstByTag("Enemy"));
			Assert.Same(chest, names.FirstByName("Chest"));

			Object.Destroy(guard1);
			StandIn.Step();

			Assert.Equal(new[] { guard2 }, names.GetByName("Guard"));
			Assert.Same(guard2, names.FirstByTag("Enemy"));
			Object.Destroy(guard2);
			StandIn.Step();
			// With every "Enemy" gone, GetByTag answers null rather than an empty list.
			Assert.Null(names.GetByTag("Enemy"));
			Assert.Null(names.FirstByName("Guard"));
		}
	}
}
