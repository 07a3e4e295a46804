/*
 * Tests the object pool actions, conditions and trigger by driving an "Armory" state machine
 * through create, fill, draw, return and destroy of a pool named "Arrows". Pool sizes are read
 * directly from ObjectPoolService between presses. The fill state branches on a size check, and a
 * trigger inside "Full" moves the machine on by itself once objects are drawn. A last part listens
 * on a pool that no longer exists and counts the exceptions logged.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.ObjectPooling;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class PoolTests
	{
		/// <summary>
		/// Adds T named after its type and sets the value of its public poolName field in place, so
		/// that field must already hold a StringValue.
		/// </summary>
		static T Named<T>(GameObject state, string poolName) where T : Component
		{
			T component = Scene.Child<T>(state, typeof(T).Name);
			((StringValue)typeof(T).GetField("poolName").GetValue(component)).value = poolName;
			return component;
		}

		/// <summary>
		/// Draws from "Arrows" into the owner's "arrow" value; revertOnStop decides whether leaving
		/// the state hands the objects back.
		/// </summary>
		static AcquireObjectFromPoolAction Acquire(GameObject state, bool revertOnStop)
		{
			AcquireObjectFromPoolAction acquire = Named<AcquireObjectFromPoolAction>(state, "Arrows");
			acquire.revertOnStop = revertOnStop;
			acquire.storeIn = ValueActionTests.OwnerReference("arrow");
			return acquire;
		}

		[Fact]
		public void PoolActionsCreateFillDrawReturnAndDestroyAPoolWhoseConditionsAndTriggerAnswer()
		{
			Conductor conductor = Scene.Start(typeof(ObjectPoolService));
			ObjectPoolService pools = conductor.GetLocalServiceByInterface<ObjectPoolService>();
			StateMachine armory = ValueTests.Machine("Armory", "Create");
			// The value the acquire actions store into, read back after the draw.
			GameObjectValueComponent held = Scene.Child<GameObjectValueComponent>(armory.gameObject, "arrow");
			armory.gameObject.AddComponent<ValueHolder>();
			GameObject create = Scene.Child<State>(armory.gameObject, "Create").gameObject;
			GameObject fill = Scene.Child<State>(armory.gameObject, "Fill").gameObject;
			GameObject full = Scene.Child<State>(armory.gameObject, "Full").gameObject;
			GameObject drawn = Scene.Child<State>(armory.gameObject, "Drawn").gameObject;
			GameObject putBack = Scene.Child<State>(armory.gameObject, "Put back").gameObject;
			foreach (string name in new[] { "Short", "Still there", "Gone" })
				Scene.Child<State>(armory.gameObject, name);

			CreateObjectPoolAction make = Named<CreateObjectPoolAction>(create, "Arrows");
			make.prefab.value = StandIn.NewPrefab("Arrow");
			// Starting at the minimum of 2, the pool holds 2 idle arrows once the scene has run,
			// as asserted after the first frames.
			make.minimumPoolSize.value = 2;
			make.maximumPoolSize.value = 3;
			// The cap is raised to 6 before 5 more are spawned onto the 2 idle ones, so the pool
			// tops out at 6 and the size check below sends the machine to Full.
			Named<SetMaximumObjectPoolSizeAction>(fill, "Arrows").maximumSize.value = 6;
			Named<SpawnObjectsInPoolAction>(fill, "Arrows").count.value = 5;
			ObjectPoolSizeCondition six = SceneTests.If<ObjectPoolSizeCondition>(fill, "Full", "Short");
			six.poolName.value = "Arrows";
			six.compareTo.value = 6;
			TriggeredAction whenDrawn = Scene.Child<TriggeredAction>(full, "When one is drawn");
			// Once Full's acquire takes 2 and leaves 4, fewer than 6 holds and the machine changes
			// to Drawn.
			ObjectPoolSizeTrigger fewer = Named<ObjectPoolSizeTrigger>(whenDrawn.gameObject, "Arrows");
			fewer.comparisonType = ComparisonType.LessThan;
			fewer.compareTo.value = 6;
			ChangeStateAction toDrawn = Scene.Child<ChangeStateAction>(whenDrawn.gameObject, "To drawn");
			toDrawn.target = new CATarget(CATargetType.Owner);
			toDrawn.stateName.value = "Drawn";
			Acquire(full, true).count.value = 2;
			Acquire(drawn, false);
			ReturnObjectToPoolAction give = Named<ReturnObjectToPoolAction>(putBack, "Arrows");
			// Returns the object held in the owner's "arrow" reference, the one Drawn took, before
			// the pool itself is destroyed in the same state.
			give.target = new CATarget(CATargetType.Owner);
			give.target.referenceName = "arrow";
			Named<DestroyObjectPoolAction>(putBack, "Arrows");
			SceneTests.If<HasObjectPoolCondition>(putBack, "Still there", "Gone").poolName.value = "Arrows";

			StandIn.RunFrames(3);
			ObjectPool arrows = pools.GetPool("Arrows");
			Assert.Equal(2, arrows.pool.Count);
			HasObjectPoolCondition has = new GameObject("Has arrows").AddComponent<HasObjectPoolCondition>();
			has.poolName.value = "Arrows";
			Assert.Equal(true, has.Check(new CATContext(has.gameObject), new System.Collections.Generic.List<GameObject>()).result);

			ConditionTriggerTests.Press(armory, "Fill");
			Assert.Equal("Drawn", armory.CurrentStateName);
			// Leaving "Full" returned both its arrows (six idle again); "Drawn" took one of them.
			GameObject arrow = held.value;
			Assert.True(arrow.activeSelf);
			// A drawn arrow is active and parented under the machine that drew it.
			Assert.Same(armory.transform, arrow.transform.parent);
			Assert.Equal(5, arrows.pool.Count);
			// Five idle arrows no longer satisfy the check against 6.
			Assert.Equal(false, six.Check(new CATContext(armory.gameObject), new System.Collections.Generic.List<GameObject>()).result);

			ConditionTriggerTests.Press(armory, "Put back");
			Assert.Equal("Gone", armory.CurrentStateName);
			Assert.False(arrow.activeSelf);
			// After 1.1 seconds the pool and the arrow both read as null, having been destroyed.
			StandIn.RunSeconds(1.1f);
			Assert.True(arrows == null);
			Assert.True(arrow == null);

			// Listening for a pool that is gone fails once, not again on every frame.
			StateMachine watch = ValueTests.Machine("Watch", "Wait");
			TriggeredAction whenEmpty = Scene.Child<TriggeredAction>(Scene.Child<State>(watch.gameObject, "Wait").gameObject, "When empty");
			Named<ObjectPoolSizeTrigger>(whenEmpty.gameObject, "Arrows");
			int exceptions = 0;
			// Counts only exception logs; the handler is removed in the finally block so other
			// tests are not counted.
			System.Action<string, string, LogType> onLog = (message, trace, type) => { if (type == LogType.Exception) exceptions++; };
			Debug.logged += onLog;
			try
			{
				StandIn.RunFrames(5);
			}
			finally
			{
				Debug.logged -= onLog;
			}
			// Five frames of listening on the missing pool produce exactly one exception.
			Assert.Equal(1, exceptions);
		}
	}
}
