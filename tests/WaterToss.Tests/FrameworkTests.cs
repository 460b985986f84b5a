/*
 * Checks the Melvezo framework underneath the game: message routing and handler order, module
 * update order while modules are added and removed, scene injection by path, XMLConfig flattening,
 * the XML stream round trip and delayed dispatch. GameSystem is static and shared by every test,
 * which is why the assembly attribute turns off parallel test runs for the whole assembly. Tests
 * that depend on time or module state call Program.Reset first. Objects and modules registered in
 * a test are removed in finally blocks, so later tests do not see them.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaterToss.Tests
{
	/// <summary>
	/// The framework rules the game's jobs rest on: routing, module order, scene injection, config,
	/// XML streams and delayed dispatch.
	/// </summary>
	public class FrameworkTests
	{
		/// <summary>
		/// Empty message types: only their type matters for routing.
		/// </summary>
		class Ping : MessageBase { }
		class Tick : MessageBase { }

		/// <summary>
		/// Four handlers on Ping: one unnamed, two named "A" at Late and Early priority, and one
		/// named "Stop" that returns bool.
		/// </summary>
		class Listener
		{
			public List<string> calls = new List<string>();
			[Handler] public void Late(Ping m) { calls.Add("unnamed"); }
			[Handler("A", HandlerPriority.Late)] public void NamedLate(Ping m) { calls.Add("A-late"); }
			/// <summary>
			/// First and Second carry the routing pair given to Dispatch. Dispatching with "A" and
			/// "tag" logs "A-early:A:tag".
			/// </summary>
			[Handler("A", HandlerPriority.Early)] public void NamedEarly(Ping m) { calls.Add("A-early:" + m.First + ":" + m.Second); }
			/// <summary>
			/// Returning true ends the dispatch. The assert below shows that even the unnamed
			/// handler does not run after it.
			/// </summary>
			[Handler("Stop")] public bool Chain(Ping m) { calls.Add("stop"); return true; }
		}

		[Fact]
		public void Dispatcher_RunsNamedHandlersByPriorityBeforeUnnamed_AndAChainHandlerStopsTheRest()
		{
			var listener = new Listener();
			GameSystem.RegisterObject(listener);
			try
			{
				GameSystem.Dispatch(new Ping(), "A", "tag");
				// Named handlers run in priority order, Early before Late, and unnamed handlers
				// run after them.
				Assert.Equal(new[] { "A-early:A:tag", "A-late", "unnamed" }, listener.calls);

				listener.calls.Clear();
				GameSystem.Dispatch(new Ping(), "Stop");
				Assert.Equal(new[] { "stop" }, listener.calls);

				listener.calls.Clear();
				// A delegate registered under "B" runs before the unnamed handler, just as
				// attribute-based handlers do.
				GameSystem.dispatcher.Register(typeof(Ping), "B", (System.Action<Ping>)(m => listener.calls.Add("B")));
				GameSystem.Dispatch(new Ping(), "B");
				Assert.Equal(new[] { "B", "unnamed" }, listener.calls);

				// A handler may unregister itself while the message is dispatched; the rest still run.
				listener.calls.Clear();
				System.Action<Ping> once = null;
				// The lambda captures its own variable so it can unregister the very same
				// delegate, under the same name and priority it was registered with.
				once = m => { listener.calls.Add("once"); GameSystem.dispatcher.Unregister(typeof(Ping), "B", once, HandlerPriority.Early); };
				GameSystem.dispatcher.Register(typeof(Ping), "B", once, HandlerPriority.Early);
				GameSystem.Dispatch(new Ping(), "B");
				GameSystem.Dispatch(new Ping(), "B");
				// The first dispatch runs once, B and unnamed. The second has no once, because the
				// handler removed itself mid-dispatch without stopping the others.
				Assert.Equal(new[] { "once", "B", "unnamed", "B", "unnamed" }, listener.calls);
			}
			finally
			{
				GameSystem.UnregisterObject(listener);
			}
		}

		class OrderModule : Module
		{
			/// <summary>
			/// The log is static and shared by every instance, so it shows the order in which all
			/// the test modules updated.
			/// </summary>
			public static List<string> log = new List<string>();
			public string name;
			public System.Action onUpdate;
			/// <summary>
			/// The action is cleared before it is called, so it runs during one update only.
			/// </summary>
			public override void Update() { log.Add(name); if (onUpdate != null) { var a = onUpdate; onUpdate = null; a(); } }
		}

		[Fact]
		public void Modules_UpdateInPriorityOrder_AndTheLoopSurvivesRegisteringAndRemovingDuringUpdate()
		{
			Program.Reset();
			OrderModule.log.Clear();
			var late = new OrderModule { name = "late" };
			var early = new OrderModule { name = "early" };
			var added = new OrderModule { name = "added" };
			GameSystem.RegisterModule(late, 2500);
			// The lower number updates first: 1500 runs before 2500.
			GameSystem.RegisterModule(early, 1500);
			try
			{
				// During early's update, a module is added at 2000 and late is removed.
				early.onUpdate = () => { GameSystem.RegisterModule(added, 2000); GameSystem.UnregisterModule(late); };
				GameSystem.Update();
				// The added module already runs in the same loop, and late does not. FindAll drops
				// entries from other modules.
				Assert.Equal(new[] { "early", "added" }, OrderModule.log.FindAll(n => n == "early" || n == "added" || n == "late"));

				OrderModule.log.Clear();
				GameSystem.Update();
				Assert.Equal(new[] { "early", "added" }, OrderModule.log.FindAll(n => n == "early" || n == "added" || n == "late"));
			}
			finally
			{
				GameSystem.UnregisterModule(early);
				GameSystem.UnregisterModule(added);
				GameSystem.UnregisterModule(late);
			}
		}

		class Injected
		{
			/// <summary>
			/// The first name is the root. The rest of the path is matched below it even when
			/// levels are skipped: Label really sits at TestRoot/Panel/Label.
			/// </summary>
			[SceneInjection("TestRoot", "Label")] public GameObject deep;
			/// <summary>
			/// A Transform field receives the found object's transform.
			/// </summary>
			[SceneInjection("TestRoot", "Other", "Label")] public Transform other;
			/// <summary>
			/// A path that matches nothing leaves the field null.
			/// </summary>
			[SceneInjection("TestRoot", "Missing")] public GameObject missing;
		}

		[Fact]
		public void SceneInjection_FindsThePathBelowTheFirstName_InactiveObjectsIncluded()
		{
			Program.Reset();
			var root = new GameObject("TestRoot");
			var panel = new GameObject("Panel");
			panel.transform.SetParent(root.transform, false);
			var label = new GameObject("Label");
			label.transform.SetParent(panel.transform, false);
			var other = new GameObject("Other");
			other.transform.SetParent(root.transform, false);
			var otherLabel = new GameObject("Label");
			otherLabel.transform.SetParent(other.transform, false);
			// Panel is inactive, so Label is inactive in the hierarchy, and injection still finds
			// it.
			panel.SetActive(false);

			var target = new Injected();
			SceneInjector.Inject(target);

			Assert.Same(label, target.deep);
			Assert.Same(otherLabel.transform, target.other);
			Assert.Null(target.missing);
			// Uninject sets the injected fields back to null.
			SceneInjector.Uninject(target);
			Assert.Null(target.deep);
		}

		[Fact]
		public void XMLConfig_FlattensChildrenAndAttributes_AndKeepsTheFirstOfARepeatedKey()
		{
			var config = new XMLConfig();
			// Attributes become Parent.Attribute keys and child elements become Parent.Child keys.
			// The second Locale, KR, is ignored.
			config.Parse("<Config><Locale>EN</Locale><Server Port=\"80\"><Host>localhost</Host></Server><Locale>KR</Locale></Config>");

			Assert.Equal("EN", config["Locale"]);
			Assert.Equal("80", config["Server.Port"]);
			Assert.Equal("localhost", config["Server.Host"]);
		}

		[Fact]
		public void XMLStream_ReadsBackWhatItWrote()
		{
			var output = new XMLOutStream();
			output.Start("Storage");
			output.Start("Records");
			// Each Start opens an element, and End closes the most recent one. The tree is Storage
			// with Records inside it, holding two Record elements.
			output.Start("Record"); output.Attribute("Id", "a"); output.Attribute("Count", 3); output.End();
			output.Start("Record"); output.Attribute("Id", "b"); output.Attribute("Rate", 0.5f); output.Attribute("On", true); output.End();
			output.End();
			output.End();

			// The reading stream starts on the root element, Storage, so Has checks its direct
			// children.
			var input = new XMLInStream(output.Serialize());
			Assert.True(input.Has("Records"));
			Assert.False(input.Has("Other"));
			input.Start("Records");
			// SubStreamList gives one stream for each child of Records: two here.
			var records = input.SubStreamList;
			input.End();

			string id; int count = 0; float rate = 0; bool on = false;
			records[0].Attribute("Id", out id);
			records[0].AttributeOptional("Count", ref count);
			records[1].AttributeOptional("Rate", ref rate);
			records[1].AttributeOptional("On", ref on);
			// AttributeOptional leaves the ref value untouched when the attribute is missing.
			// Record b has no Count, so count stays 3.
			records[1].AttributeOptional("Count", ref count);
			Assert.Equal(2, records.Count);
			Assert.Equal("a", id);
			Assert.Equal(3, count);
			Assert.Equal(0.5f, rate);
			Assert.True(on);
			// Malformed text gives a stream whose Document is null instead of an exception.
			Assert.Null(new XMLInStream("<broken").Document);
		}

		class TickListener
		{
			public List<string> names = new List<string>();
			/// <summary>
			/// Records the first routing value, which is the name passed to ReserveDispatch.
			/// </summary>
			[Handler] public void OnTick(Tick m) { names.Add((string)m.First); }
		}

		[Fact]
		public void ReserveDispatch_SendsWhenDue_InDueOrder()
		{
			Program.Reset();
			var listener = new TickListener();
			GameSystem.RegisterObject(listener);
			try
			{
				// Delays are given in seconds. The two messages at 0.1 are reserved in this call
				// order.
				GameSystem.ReserveDispatch(0.5f, new Tick(), "second");
				GameSystem.ReserveDispatch(0.1f, new Tick(), "first");
				GameSystem.ReserveDispatch(0.1f, new Tick(), "first-too");
				// At time 0 nothing is due yet.
				GameSystem.Update();
				Assert.Empty(listener.names);

				// Six frames of 0.05 make 0.3 s. Both 0.1 s messages are due and arrive in
				// reservation order; the one at 0.5 s is not due yet.
				for (int i = 0; i < 6; i++) Engine.Frame(0.05f);
				GameSystem.Update();
				Assert.Equal(new[] { "first", "first-too" }, listener.names);

				// Ten more frames bring the total to 0.8 s, past 0.5 s, so the last message
				// arrives.
				for (int i = 0; i < 10; i++) Engine.Frame(0.05f);
				GameSystem.Update();
				Assert.Equal(new[] { "first", "first-too", "second" }, listener.names);
			}
			finally
			{
				GameSystem.UnregisterObject(listener);
			}
		}
	}
}
