/*
 * Tests the pathing layer: routes over a small waypoint graph, walkers that follow them with
 * events, speed and stop actions, straight-line and NavMesh navigation, path conditions and
 * click-to-move. Most tests call Square first, because it starts the scene with the pathing and
 * name services and lays out the waypoints; state machines and objects are built after it. Targets
 * are made with At, which resolves a position by object name, and Put, which places that object.
 * Computed paths land in a machine's ValueHolder through Held and are read back with Route.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class NavigationTests
	{
		/// <summary>
		/// Finds the state's child under the machine by name, then hands it and T's type name to
		/// Scene.Child. Transform.Find returns null for a state name the machine lacks, so reading
		/// .gameObject then throws.
		/// </summary>
		internal static T In<T>(StateMachine machine, string state) where T : Component
		{
			return Scene.Child<T>(machine.transform.Find(state).gameObject, typeof(T).Name);
		}

		/// <summary>
		/// A Named position target: it refers to an object by name, so the tests pair it with
		/// objects made by Put, such as "Start", "End" or "Walker".
		/// </summary>
		static CATargetPosition At(string name)
		{
			CATargetPosition position = new CATargetPosition();
			position.type = CATargetType.Named;
			position.named = name;
			return position;
		}

		/// <summary>
		/// Objects sit on the XY plane with z at 0. That is why every expected route and position
		/// below is a Vector3 with z = 0.
		/// </summary>
		static GameObject Put(string name, float x, float y)
		{
			GameObject go = new GameObject(name);
			go.transform.position = new Vector3(x, y, 0f);
			return go;
		}

		/// <summary>
		/// Owner-typed reference: used as storeIn, it writes the computed path into the ValueHolder
		/// on the machine that runs the action, under the given name.
		/// </summary>
		static ValueReference Held(string name)
		{
			ValueReference reference = new ValueReference(CATargetType.Owner);
			reference.referenceName = name;
			return reference;
		}

		/// <summary>
		/// Reads the named value from the machine's ValueHolder in a context on the machine itself
		/// and casts it to List&lt;Vector3&gt;. The cast throws if something else is stored under
		/// that name.
		/// </summary>
		static List<Vector3> Route(StateMachine machine, string name)
		{
			return (List<Vector3>)machine.GetComponent<ValueHolder>()[name].GetGenericValue(new CATContext(machine.gameObject));
		}

		/// <summary>
		/// A square of waypoints A (0,0) B (4,0) C (4,4) and a far D (-10,4): A to C runs through B,
		/// not through D. Start stands west of A, End east of C.
		/// </summary>
		static PathingService Square(params System.Type[] more)
		{
			// PathingService and NameService always start first; any extra service types are
			// appended after them.
			List<System.Type> services = new List<System.Type> { typeof(PathingService), typeof(NameService) };
			services.AddRange(more);
			Scene.Start(services.ToArray());
			// Edge lengths: A–B is 4 and B–C is 4, so A to C costs 8 by B. By D it costs about
			// 10.8 (A–D) plus 14 (D–C), about 24.8, so the shortest route runs through B.
			Waypoint a = Put("A", 0, 0).AddComponent<Waypoint>(), b = Put("B", 4, 0).AddComponent<Waypoint>();
			Waypoint c = Put("C", 4, 4).AddComponent<Waypoint>(), d = Put("D", -10, 4).AddComponent<Waypoint>();
			// Each edge is listed on both of its waypoints (A–B, A–D, B–C, C–D), so the graph can
			// be walked in either direction.
			a.neighbors.AddRange(new[] { b, d });
			b.neighbors.AddRange(new[] { a, c });
			c.neighbors.AddRange(new[] { b, d });
			d.neighbors.AddRange(new[] { a, c });
			// Start and End are plain objects, not waypoints. A route between them enters the
			// graph at A and leaves it at C, which gives SquareRoute.
			Put("Start", -1, 0);
			Put("End", 5, 4);
			StandIn.Step();
			// The `as` cast gives null if the IPathingService found is another class. Only the
			// navigation test uses the result, to set defaultPathingType.
			return Conductor.GetConductor().GetLocalServiceByInterface<IPathingService>() as PathingService;
		}

		/// <summary>
		/// Start, A, B, C, End: the route Start→End is expected to take through the square.
		/// </summary>
		static readonly Vector3[] SquareRoute = { new Vector3(-1, 0, 0), new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0), new Vector3(5, 4, 0) };

		[Fact]
		public void WaypointsGiveTheShortestRouteAndAWalkerFollowsItFiringItsEventsAndDirections()
		{
			Square();
			StateMachine guide = ConditionTriggerTests.Machine("Guide", "Plan");
			// The ValueHolder has to be on the machine before the action runs, since Held("route")
			// stores into the owner's holder.
			guide.gameObject.AddComponent<ValueHolder>();
			CalculateWaypointPathAction plan = In<CalculateWaypointPathAction>(guide, "Plan");
			plan.start = At("Start");
			plan.end = At("End");
			plan.storeIn = Held("route");
			plan.group.value = "default";
			StandIn.RunFrames(2);
			Assert.Equal(SquareRoute, Route(guide, "route"));

			GameObject walker = Put("Walker", -1, 0);
			WaypointPathingManager pather = walker.AddComponent<WaypointPathingManager>();
			List<string> heard = new List<string>();
			foreach (string evt in new[] { "StartedPathing", "NewWaypointTarget", "NavDirectionChanged2D", "StoppedPathing" })
				pather.Subscribe(evt, e => heard.Add(e.name + (e.data is AgentDirection2D ? " " + e.data : "")));
			Animator animator = AnimationTests.Animated(walker, new string[0], ("moving", AnimatorControllerParameterType.Bool));
			animator.runtimeAnimatorController.AddParameter("direction", AnimatorControllerParameterType.Int);
			// Compass changes state only through toNorth, so its final "North" shows the direction
			// trigger fired during the walk.
			StateMachine compass = ConditionTriggerTests.Machine("Compass", "Any", "North");
			StateMachine legs = ConditionTriggerTests.Machine("Legs", "Walk");
			PathingAnimationController2D look = In<PathingAnimationController2D>(legs, "Walk");
			look.pathingAgentTarget = new CATarget(CATargetType.Named, "Walker");
			look.animationTarget = new CATarget(CATargetType.Named, "Walker");
			look.movingParameterName.value = "moving";
			look.directionParameterName.value = "direction";
			TriggeredAction whenNorth = In<TriggeredAction>(legs, "Walk");
			WaypointPathingAgentDirectionTrigger north = Scene.Child<WaypointPathingAgentDirectionTrigger>(whenNorth.gameObject, "North");
			north.targetAgent = new CATarget(CATargetType.Named, "Walker");
			north.triggeringDirections = new List<AgentDirection2D> { AgentDirection2D.N };
			ChangeStateAction toNorth = Scene.Child<ChangeStateAction>(whenNorth.gameObject, "To north");
			toNorth.target = new CATarget(CATargetType.Named, "Compass");
			toNorth.stateName.value = "North";
			// Two frames so the listener machines are running before the walk starts.
			StandIn.RunFrames(2);

			StateMachine walk = ConditionTriggerTests.Machine("Walk", "Go");
			WaypointPathToAction go = In<WaypointPathToAction>(walk, "Go");
			go.target = new CATarget(CATargetType.Named, "Walker");
			go.start = At("Walker");
			go.end = At("End");
			go.group.value = "default";
			StandIn.Step();
			// After a single frame the action is already running and has set the animator's moving
			// bool.
			Assert.True(go.IsRunning);
			Assert.True(animator.GetBool("moving"));
			// RunUntil returns false if the action is still running after 300 frames.
			Assert.True(StandIn.RunUntil(() => !go.IsRunning, 300));

			Assert.Equal(new Vector3(5, 4, 0), walker.transform.position);
			Assert.False(animator.GetBool("moving"));
			// The last leg, C (4,4) to End (5,4), heads east, and the direction parameter keeps
			// that value after stopping.
			Assert.Equal((int)AgentDirection2D.E, animator.GetInteger("direction"));
			Assert.Equal("North", compass.CurrentStateName);
			// Five targets for the five route points. The heading is E leaving Start, stays E past
			// A, so no event there, turns N past B and back to E past C. That puts the direction
			// events after the first, third and fourth target.
			Assert.Equal(new[] { "StartedPathing", "NewWaypointTarget", "NavDirectionChanged2D E", "NewWaypointTarget", "NewWaypointTarget",
				"NavDirectionChanged2D N", "NewWaypointTarget", "NavDirectionChanged2D E", "NewWaypointTarget", "StoppedPathing" }, heard);
		}

		[Fact]
		public void AWaypointDestinationTakesTheSetSpeedAndClearingItStopsTheWalker()
		{
			Square();
			GameObject walker = Put("Walker", -1, 0);
			WaypointPathingManager pather = walker.AddComponent<WaypointPathingManager>();
			pather.walkSpeed = 1f;
			// Idle comes first, so nothing moves until the test changes state by hand.
			StateMachine driver = ConditionTriggerTests.Machine("Driver", "Idle", "Drive", "Back", "Halt");
			SetWaypointPathSpeedAction fast = In<SetWaypointPathSpeedAction>(driver, "Drive");
			fast.target = new CATarget(CATargetType.Named, "Walker");
			fast.speed.value = 20f;
			SetWaypointDestinationAction there = In<SetWaypointDestinationAction>(driver, "Drive");
			there.target = new CATarget(CATargetType.Named, "Walker");
			there.start = At("Walker");
			there.end = At("End");
			SetWaypointDestinationAction back = In<SetWaypointDestinationAction>(driver, "Back");
			back.target = new CATarget(CATargetType.Named, "Walker");
			back.start = At("Walker");
			back.end = At("Start");
			In<ClearWaypointDestinationAction>(driver, "Halt").target = new CATarget(CATargetType.Named, "Walker");
			StandIn.Step();

			// Drive sets the speed to 20 before the destination, overriding the walkSpeed of 1 set
			// above.
			driver.ChangeState("Drive", new CATContext(driver.gameObject));
			// 10 units at 20 a second: well under a second, where a speed of 1 takes ten.
			Assert.True(StandIn.RunUntil(() => walker.transform.position == new Vector3(5, 4, 0), 60));
			Assert.Equal(20f, pather.Speed);

			// Back routes from the walker's current spot at End to Start.
			driver.ChangeState("Back", new CATContext(driver.gameObject));
			// Five frames only, so the walker is partway along the route back when Halt runs.
			StandIn.RunFrames(5);
			Assert.True(pather.IsMoving);
			driver.ChangeState("Halt", new CATContext(driver.gameObject));
			Vector3 halted = walker.transform.position;
			StandIn.RunFrames(30);
			Assert.False(pather.IsMoving);
			Assert.Equal(halted, walker.transform.position);
			// Not being at Start shows the walker was stopped mid-route rather than arriving
			// before the check.
			Assert.NotEqual(new Vector3(-1, 0, 0), halted);
		}

		[Fact]
		public void TwoBoatsKeepTheirOwnPathsAndASerialListGoesOnPastSpeedWaypointsAndAnUnreachablePoint()
		{
			Square();
			// Island is a waypoint with no neighbours, and no waypoint lists it, so no route
			// reaches it.
			Put("Island", 20, 20).AddComponent<Waypoint>();
			// Both boats start on the same spot and share the Boat tag, so each Tagged action
			// below acts on both.
			GameObject[] boats = { Put("Dinghy", -1, 0), Put("Barge", -1, 0) };
			foreach (GameObject boat in boats)
			{
				boat.tag = "Boat";
				boat.AddComponent<WaypointPathingManager>();
			}
			StateMachine harbor = ConditionTriggerTests.Machine("Harbor", "Sail", "Home");
			ActionList serial = In<ActionList>(harbor, "Sail");
			// The test expects the children to run one after another, in the order they are added.
			serial.runType = RunType.serial;
			// Only the Dinghy is sped up; the Barge keeps its own speed, so the two boats travel
			// the route at different rates.
			SetNavigationSpeedAction fast = Scene.Child<SetNavigationSpeedAction>(serial.gameObject, "Fast");
			fast.target = new CATarget(CATargetType.Named, "Dinghy");
			fast.speed.value = 20f;
			WaypointPathToAction sail = Scene.Child<WaypointPathToAction>(serial.gameObject, "Out");
			sail.target = new CATarget(CATargetType.Tagged, "Boat");
			sail.start = At("Start");
			sail.end = At("End");
			sail.group.value = "default";
			NavigateAction strand = Scene.Child<NavigateAction>(serial.gameObject, "To the island");
			strand.target = new CATarget(CATargetType.Tagged, "Boat");
			strand.destination = At("Island");
			strand.group.value = "default";
			SetWaypointDestinationAction back = Scene.Child<SetWaypointDestinationAction>(serial.gameObject, "Back");
			back.target = new CATarget(CATargetType.Tagged, "Boat");
			back.start = At("End");
			back.end = At("Start");
			// No target is set here, yet the test expects the Harbor machine itself to reach Home.
			Scene.Child<ChangeStateAction>(serial.gameObject, "Home").stateName.value = "Home";

			// Out at their own speeds, each all the way; no route to the island; then back.
			Assert.True(StandIn.RunUntil(() => strand.IsRunning, 300));
			// When "To the island" starts, "Out" has finished with every boat at End, the slow
			// Barge included.
			Assert.All(boats, b => Assert.Equal(new Vector3(5, 4, 0), b.transform.position));
			// With no route to the island, "To the island" must still end within 60 frames,
			// letting the list go on to Back and Home.
			Assert.True(StandIn.RunUntil(() => harbor.CurrentStateName == "Home", 60));
			Assert.True(StandIn.RunUntil(() => System.Array.TrueForAll(boats, b => b.transform.position == new Vector3(-1, 0, 0)), 300));
		}

		[Fact]
		public void NavigationMovesThroughThePathingManagerAndFeedsTheWalkParameter()
		{
			PathingService pathing = Square();
			GameObject runner = Put("Runner", 0, 0);
			// Flag is not a waypoint, and the default pathing type is left as it is here.
			Put("Flag", 8, 0);
			Animator animator = AnimationTests.Animated(runner, new string[0], ("speed", AnimatorControllerParameterType.Float));
			StateMachine coach = ConditionTriggerTests.Machine("Coach", "Run");
			SetNavigationSpeedAction pace = In<SetNavigationSpeedAction>(coach, "Run");
			pace.target = new CATarget(CATargetType.Named, "Runner");
			pace.speed.value = 4f;
			NavigateAction navigate = In<NavigateAction>(coach, "Run");
			navigate.target = new CATarget(CATargetType.Named, "Runner");
			navigate.destination = At("Flag");
			navigate.animationTarget = new CATarget(CATargetType.Named, "Runner");
			navigate.walkParameterName.value = "speed";
			StandIn.RunSeconds(1f);
			// The test added no pathing manager to the runner, so the one found must come from the
			// navigation actions.
			Assert.IsType<StraightLinePathingManager>(runner.GetComponent<IPathingManager>());
			// After a second of movement the walk parameter holds the speed of 4 set by the pace
			// action.
			Assert.Equal(4f, animator.GetFloat("speed"), 2);
			Assert.True(StandIn.RunUntil(() => !navigate.IsRunning, 300));
			Assert.Equal(new Vector3(8, 0, 0), runner.transform.position);
			// On arrival the walk parameter goes back to 0.
			Assert.Equal(0f, animator.GetFloat("speed"));
			// sent again to the flag it stands at, the runner has nowhere to go and the action ends
			navigate.Run(new CATContext(coach.gameObject));
			Assert.True(StandIn.RunUntil(() => !navigate.IsRunning, 30));

			// With waypoint pathing the scout goes by the waypoints to its destination.
			pathing.defaultPathingType = PathingType.Waypoint;
			GameObject scout = Put("Scout", -1, 0);
			StateMachine sender = ConditionTriggerTests.Machine("Sender", "Send");
			SetNavigationDestinationAction send = In<SetNavigationDestinationAction>(sender, "Send");
			send.target = new CATarget(CATargetType.Named, "Scout");
			send.destination = At("End");
			send.group.value = "default";
			List<Vector3> passed = new List<Vector3>();
			// The step comes before subscribing because the Scout has no WaypointPathingManager
			// until the action has run; GetComponent would give null earlier.
			StandIn.Step();
			scout.GetComponent<WaypointPathingManager>().Subscribe("NewWaypointTarget", e => passed.Add((Vector3)e.data));
			Assert.True(StandIn.RunUntil(() => scout.transform.position == new Vector3(5, 4, 0), 300));
			// B at (4,0) lies on the route from the Scout's spot at (-1,0) to End, so it must be
			// among the waypoints passed.
			Assert.Contains(new Vector3(4, 0, 0), passed);
		}

		[Fact]
		public void PathsAreWrittenAgentsClearedAndNavMeshConditionsAnswer()
		{
			Square();
			// Corner (3,4) is a plain object 5 units from A in a straight line (a 3-4-5 triangle).
			Put("Corner", 3, 4);
			StateMachine planner = ConditionTriggerTests.Machine("Planner", "Plan", "Near", "Far");
			planner.gameObject.AddComponent<ValueHolder>();
			CalculatePathAction line = In<CalculatePathAction>(planner, "Plan");
			line.start = At("Start");
			line.end = At("End");
			line.storeIn = Held("line");
			CalculateNavMeshPathAction mesh = In<CalculateNavMeshPathAction>(planner, "Plan");
			mesh.start = At("Start");
			mesh.end = At("End");
			mesh.storeIn = Held("mesh");
			ConditionalAction ifNear = In<ConditionalAction>(planner, "Plan");
			ConditionList both = Scene.Child<ConditionList>(ifNear.gameObject, "Near and clear");
			// With All, both Near and Clear must pass for "To near" to run; otherwise the Else
			// list sends the machine to Far.
			both.evaluationRequirement = EvaluationRequirement.All;
			NavMeshPathDistanceCondition near = Scene.Child<NavMeshPathDistanceCondition>(both.gameObject, "Near");
			near.start = At("A");
			near.end = At("Corner");
			near.comparisonType = ComparisonType.LessThan;
			near.compareTo.value = 5.5f;
			near.evaluationRequirement = EvaluationRequirement.All;
			NavMeshRayCastCondition clear = Scene.Child<NavMeshRayCastCondition>(both.gameObject, "Clear");
			clear.start = At("A");
			clear.end = At("Corner");
			clear.evaluationRequirement = EvaluationRequirement.All;
			ChangeStateAction toNear = Scene.Child<ChangeStateAction>(ifNear.gameObject, "To near");
			toNear.target = new CATarget(CATargetType.Owner);
			toNear.stateName.value = "Near";
			ChangeStateAction toFar = Scene.Child<ChangeStateAction>(Scene.Child<ActionList>(ifNear.gameObject, "Else").gameObject, "To far");
			toFar.target = new CATarget(CATargetType.Owner);
			toFar.stateName.value = "Far";

			GameObject rover = Put("Rover", 0, 0);
			// The agent gets a destination 10 units east before any machine runs; the stopper's
			// Stop state clears it later.
			UnityEngine.AI.NavMeshAgent agent = rover.AddComponent<UnityEngine.AI.NavMeshAgent>();
			agent.destination = new Vector3(10, 0, 0);
			StateMachine stopper = ConditionTriggerTests.Machine("Stopper", "Wait", "Stop");
			In<ClearNavigationDestinationAction>(stopper, "Stop").target = new CATarget(CATargetType.Named, "Rover");

			StandIn.RunFrames(5);
			// Both paths are just Start and End, unlike the waypoint route, so neither goes
			// through the square.
			Assert.Equal(new[] { new Vector3(-1, 0, 0), new Vector3(5, 4, 0) }, Route(planner, "line"));
			Assert.Equal(new[] { new Vector3(-1, 0, 0), new Vector3(5, 4, 0) }, Route(planner, "mesh"));
			Assert.Equal("Near", planner.CurrentStateName);
			// The rover has moved east during the five frames, which makes the stop below
			// observable.
			Assert.True(rover.transform.position.x > 0f);

			stopper.ChangeState("Stop", new CATContext(stopper.gameObject));
			Vector3 stopped = rover.transform.position;
			StandIn.RunFrames(10);
			Assert.Equal(stopped, rover.transform.position);
			// Besides holding its position, the agent's velocity must read zero once the
			// destination is cleared.
			Assert.Equal(Vector3.zero, agent.velocity);

			// A path of 5 is not under 4.5.
			near.compareTo.value = 4.5f;
			// Re-entering Plan runs the conditional again with the lower limit, and the test
			// expects it to pick Else.
			planner.ChangeState("Plan", new CATContext(planner.gameObject));
			StandIn.RunFrames(5);
			Assert.Equal("Far", planner.CurrentStateName);
		}

		[Fact]
		public void ClickToMoveWalksOrRunsThePlayerToTheGroundPointClicked()
		{
			Scene.Start(typeof(PathingService), typeof(NameService));
			// With a 1000×1000 screen and an orthographic camera of Unity's default size 5, the
			// view spans 10 units each way, one unit per 100 pixels.
			StandIn.SetScreen(1000, 1000);
			GameObject ground = Put("Ground", 0, -0.5f);
			ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
			Camera camera = Put("Camera", 0, 10).AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographic = true;
			// Rotated 90° about x, the camera at y 10 looks straight down. Screen right is world
			// +x and screen up is world +z.
			camera.transform.rotation = Quaternion.Euler(90, 0, 0);
			GameObject player = Put("Player", 0, 0);
			player.tag = "Player";
			Animator animator = AnimationTests.Animated(player, new string[0], ("walking", AnimatorControllerParameterType.Float));
			StateMachine controls = ConditionTriggerTests.Machine("Controls", "Play");
			PathingController click = In<PathingController>(controls, "Play");
			// The Player target relies on the "Player" tag set on the object above.
			click.animationTarget = new CATarget(CATargetType.Player);
			click.walkingParameterName.value = "walking";
			List<string> heard = new List<string>();
			controls.Subscribe("Walking", e => heard.Add("Walking " + e.data));
			controls.Subscribe("Stopped", e => heard.Add("Stopped"));
			StandIn.Step();

			// A click on the right half of the view: the ground 2.5 east of the player, walked at 1.
			StandIn.SetMousePosition(new Vector3(750, 500, 0));
			StandIn.Step();
			// Walking is fired at a value of 1, and the walking parameter is expected to read that
			// same 1 while moving.
			controls.FireEvent("OnWalk", 1f);
			StandIn.RunSeconds(1f);
			Assert.Equal(1f, animator.GetFloat("walking"));
			Assert.True(StandIn.RunUntil(() => heard.Contains("Stopped"), 300));
			// (750 − 500) pixels / 100 per unit = 2.5 units east, at z 0 because the click is at
			// screen y 500.
			Assert.Equal(2.5f, player.transform.position.x, 3);
			Assert.Equal(0f, player.transform.position.z, 3);
			Assert.Equal(0f, animator.GetFloat("walking"));

			// Running: back across to 2.5 west, at 2.
			StandIn.SetMousePosition(new Vector3(250, 500, 0));
			StandIn.Step();
			// OnRun is fired before OnWalk, and the next "Walking" event is expected to carry 2
			// instead of 1.
			controls.FireEvent("OnRun", 1f);
			controls.FireEvent("OnWalk", 1f);
			// Four events in all: Walking and Stopped for each of the two trips.
			Assert.True(StandIn.RunUntil(() => heard.Count == 4, 200));
			Assert.Equal(-2.5f, player.transform.position.x, 3);
			Assert.Equal(new[] { "Walking 1", "Stopped", "Walking 2", "Stopped" }, heard);
		}
	}
}
