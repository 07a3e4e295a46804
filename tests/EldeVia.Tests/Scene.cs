using UnityEngine;
using EldeVia;
using EldeVia.CAT;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeVia.Tests
{
	/// <summary>
	/// Builds what a game's first scene holds: the Conductor with one child GameObject per service.
	/// </summary>
	public static class Scene
	{
		/// <summary>A new scene's Conductor; keepData keeps the saved files, as a game started again would.</summary>
		public static Conductor NewConductor(bool keepData = false)
		{
			StandIn.Reset(keepData);
			return new GameObject("Conductor").AddComponent<Conductor>();
		}

		public static T AddService<T>(Conductor conductor) where T : ServiceBehaviour
		{
			GameObject child = new GameObject(typeof(T).Name);
			child.transform.SetParent(conductor.transform, false);
			return child.AddComponent<T>();
		}

		/// <summary>A Conductor with the given services, run until it has started.</summary>
		public static Conductor Start(params System.Type[] services)
		{
			Conductor conductor = NewConductor();
			foreach (System.Type type in services)
			{
				GameObject child = new GameObject(type.Name);
				child.transform.SetParent(conductor.transform, false);
				child.AddComponent(type);
			}
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return conductor;
		}

		public static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}
	}
}
