using System;
using System.Collections.Generic;
using System.Reflection;
using Melvezo;
using PathologicalGames;
using UnityEngine;

/// <summary>
/// The boot scene as blank placeholders, made from what the game's code declares and nothing else:
/// an object at the path of every [SceneInjection] field, with that field's component; a UIELayer for
/// every layer name the code shows, hides or handles Showing/Showed for; an object with a
/// UIEEventDispatcher under a UIPanel for every "PANEL/OBJECT" name of a UI-event handler; the scene's
/// single components; and in the Repository a blank placeholder for every asset name the code looks
/// up there. Besides, what the code finds at run time: children and senders it looks up by name,
/// the colliders its raycasts look for, the main camera by tag, a loaded stage scene's root, and
/// Nana's blank clips, costume list, default model and costume models.
/// Engine scenes are not rebuilt; nothing here draws.
/// </summary>
public static class PlaceholderScene
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	const int ArrayPlaceholderLength = 4;

	static Assembly gameAssembly;
	static readonly List<GameObject> roots = new List<GameObject>();

	/// <summary>
	/// Made while every new root is inactive, then woken at once, as a loaded scene is.
	/// </summary>
	public static void Build(Assembly game)
	{
		gameAssembly = game;
		roots.Clear();
		var layers = new SortedSet<string>();
		var uiEvents = new SortedSet<string>();
		var sliders = new SortedSet<string>();
		// The layers each class handles.
		var handledLayers = new Dictionary<Type, HashSet<string>>();
		var injections = new List<SceneInjectionAttribute>();
		var injectionTypes = new List<Type>();
		foreach (Type type in game.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(Members))
			{
				var injection = field.GetCustomAttribute<SceneInjectionAttribute>(false);
				if (injection != null)
				{
					injections.Add(injection);
					injectionTypes.Add(field.FieldType);
				}
			}
			foreach (MethodInfo method in type.GetMethods(Members))
			{
				var handler = method.GetCustomAttribute<HandlerAttribute>(false);
				ParameterInfo[] parameters = method.GetParameters();
				if (handler == null || !(handler.Name is string) || parameters.Length != 1)
					continue;
				Type message = parameters[0].ParameterType;
				if (message == typeof(UIELayerManager.Showed) || message == typeof(UIELayerManager.Showing))
				{
					layers.Add((string)handler.Name);
					if (!handledLayers.ContainsKey(type))
						handledLayers[type] = new HashSet<string>();
					handledLayers[type].Add((string)handler.Name);
				}
				else if (message.DeclaringType == typeof(UIEEventDispatcher) && ((string)handler.Name).Contains("/"))
				{
					uiEvents.Add((string)handler.Name);
					if (message == typeof(UIEEventDispatcher.SliderChanged) && ((string)handler.Name).Split('/').Length == 2)
						sliders.Add((string)handler.Name);
				}
			}
		}

		var assets = new Dictionary<string, Type>();
		var pools = new SortedSet<string>();
		var calls = new List<CodeScan.Call>(CodeScan.Calls(game));
		// What a method returns is what its callers ask of it.
		for (bool grown = true; grown;)
		{
			grown = false;
			var asked = new Dictionary<MethodBase, Type>();
			foreach (CodeScan.Call call in calls)
				if (call.NextComponent != null)
					asked[Definition(call.Callee)] = call.NextComponent;
			for (int i = 0; i < calls.Count; i++)
			{
				CodeScan.Call call = calls[i];
				if (call.Returned && call.NextComponent == null && asked.ContainsKey(Definition(call.Caller)))
				{
					call.NextComponent = asked[Definition(call.Caller)];
					calls[i] = call;
					grown = true;
				}
			}
		}
		// A method that passes one of its parameters on to a lookup, directly or through another
		// such method, is a lookup too, for that parameter.
		var forwarders = new Dictionary<MethodBase, Dictionary<int, MethodBase>>();
		for (bool grown = true; grown;)
		{
			grown = false;
			foreach (CodeScan.Call call in calls)
				foreach (var lookup in Lookups(call, forwarders))
				{
					if (!(lookup.Value is int) || call.Caller.GetParameters()[(int)lookup.Value].ParameterType != typeof(string))
						continue;
					if (!forwarders.ContainsKey(call.Caller))
						forwarders[call.Caller] = new Dictionary<int, MethodBase>();
					if (!forwarders[call.Caller].ContainsKey((int)lookup.Value))
					{
						forwarders[call.Caller][(int)lookup.Value] = lookup.Key;
						grown = true;
					}
				}
		}
		foreach (CodeScan.Call call in calls)
			foreach (var lookup in Lookups(call, forwarders))
				if (lookup.Value is string)
					Collect(lookup.Key, (string)lookup.Value, call.NextComponent, layers, pools, assets);

		// A name held in a constant, a field or a table of the looking-up class: every name-like
		// literal of that class and its subclasses, as the kind of asset its lookups ask for.
		foreach (CodeScan.Call call in calls)
		{
			object name = call.Arguments.Count > 0 ? call.Arguments[call.Arguments.Count - 1] : null;
			if (call.Literal != null || !IsAssetLookup(call.Callee) || (name is int && call.Caller.GetParameters()[(int)name].ParameterType == typeof(string)))
				continue;
			Type asset = call.Callee.IsGenericMethod ? ((MethodInfo)call.Callee).GetGenericArguments()[0] : call.NextComponent ?? typeof(GameObject);
			foreach (Type owner in game.GetTypes())
				if (call.Caller.DeclaringType.IsAssignableFrom(owner))
					foreach (string literal in CodeScan.Literals(owner))
						if (System.Text.RegularExpressions.Regex.IsMatch(literal, "^[A-Za-z][A-Za-z0-9_]*$") && (!assets.ContainsKey(literal) || assets[literal] == typeof(GameObject)))
							assets[literal] = asset;
		}

		// A name built at run time: Person.CatTexture's stock pictures "Cat_{0:D2}", keys 1 to 10.
		for (int key = 1; key <= 10; key++)
			assets[string.Format("Cat_{0:D2}", key)] = typeof(Texture2D);

		GameObject uiRoot = Ensure(new[] { "UIRoot" }, typeof(UIELayerManager));
		Ensure(new[] { "UIRoot", "Camera" }, typeof(UICamera));
		foreach (string layer in layers)
		{
			GameObject panel = Ensure(new[] { "UIRoot", layer + "_Panel" }, typeof(UIPanel));
			if (panel.GetComponent<UIELayer>() == null)
				panel.AddComponent<UIELayer>().Name = layer;
			// The popup layer is the top one (IdleMessageController waits while a layer at or above it is open).
			panel.GetComponent<UIELayer>().Priority = layer == "Popup" ? 1 : 0;
			// Layers start hidden; the game shows them.
			panel.SetActive(false);
		}
		// A class's own panel, named apart from the one layer it handles, sits under that layer's
		// object, so it hides with it ("StageFailed_Panel" under "StageFailedUI_Panel").
		foreach (var handled in handledLayers)
		{
			if (handled.Value.Count != 1)
				continue;
			foreach (string layer in handled.Value)
				foreach (FieldInfo field in handled.Key.GetFields(Members))
				{
					string[] path = field.GetCustomAttribute<SceneInjectionAttribute>(false)?.path;
					if (path != null && path.Length > 2 && path[0] == "UIRoot" && path[1].EndsWith("_Panel") && !layers.Contains(path[1].Substring(0, path[1].Length - 6)))
						Ensure(new[] { "UIRoot", layer + "_Panel", path[1] }, typeof(UIPanel));
				}
		}
		for (int i = 0; i < injections.Count; i++)
			Ensure(injections[i].path, injectionTypes[i]);
		AddNanaClips();
		// Unity tags the scene's "Main Camera" MainCamera, which Camera.main looks for.
		GameObject mainCamera = calls.Exists(c => c.Callee.DeclaringType == typeof(Camera) && c.Callee.Name == "get_main") ? GameObjectEx.Find(false, "Main Camera") : null;
		if (mainCamera != null && mainCamera.GetComponent<Camera>() != null)
			mainCamera.tag = "MainCamera";
		AddTouchColliders(calls, mainCamera);
		// The review window asks yes or no (its close is Accepted or not); the code names no button
		// of its own there, so it has the popup panel's Yes_Button and No_Button.
		GameObject review = GameObjectEx.Find(false, "Popup_Panel", "AskReviewEvent_Window");
		if (review != null && uiEvents.Contains("Popup_Panel/Yes_Button") && uiEvents.Contains("Popup_Panel/No_Button"))
		{
			Ensure(new[] { "Popup_Panel", "AskReviewEvent_Window", "Yes_Button" });
			Ensure(new[] { "Popup_Panel", "AskReviewEvent_Window", "No_Button" });
		}
		// A component the code asks of the parent of an injected object.
		foreach (CodeScan.Call call in calls)
		{
			var injection = call.OnParentOf?.GetCustomAttribute<SceneInjectionAttribute>(false);
			if (injection == null || !call.Callee.IsGenericMethod)
				continue;
			GameObject parent = Ensure(injection.path).transform.parent.gameObject;
			Type asked = ((MethodInfo)call.Callee).GetGenericArguments()[0];
			if (parent.GetComponent(asked) == null)
				AddPlaceholder(parent, asked);
		}
		foreach (string name in uiEvents)
		{
			string[] path = name.Split('/');
			GameObject panel = GameObjectEx.Find(false, path[0]) ?? Ensure(new[] { "UIRoot", path[0] });
			if (panel.GetComponent<UIPanel>() == null)
				panel.AddComponent<UIPanel>();
			// Every object of that name under the panel: a name can stand in several windows of one panel.
			Ensure(new[] { path[0], path[1] });
			foreach (Transform target in panel.GetComponentsInChildren<Transform>(true))
				if (target.name == path[1] && target.GetComponent<UIEEventDispatcher>() == null)
					AddPlaceholder(target.gameObject, typeof(UIEEventDispatcher));
		}
		// A slider a handler takes SliderChanged of gets a UISlider; its dispatcher logs the changes.
		foreach (string name in sliders)
		{
			string[] path = name.Split('/');
			foreach (UIEEventDispatcher target in GameObjectEx.Find(false, path[0]).GetComponentsInChildren<UIEEventDispatcher>(true))
				if (target.name == path[1])
				{
					if (target.GetComponent<UISlider>() == null)
						AddPlaceholder(target.gameObject, typeof(UISlider));
					target.DebugLogEnabled = true;
				}
		}

		foreach (string pool in pools)
			Ensure(new[] { "Pools", pool }, typeof(SpawnPool));
		Ensure(new[] { "MasterAudio" }, typeof(MasterAudio));
		Ensure(new[] { "Parse" }, typeof(Parse.ParseInitializeBehaviour));

		var repository = (Repository)Ensure(new[] { "Repository" }, typeof(Repository)).GetComponent(typeof(Repository));
		GameObject holder = Ensure(new[] { "Repository", "Assets" });
		holder.SetActive(false);
		// A name the scene already holds is an object of the scene, not an asset.
		foreach (var asset in assets)
			if (GameObjectEx.Find(false, asset.Key) == null)
				repository.resources.Add(MakeAsset(asset.Key, asset.Value, holder.transform));

		AddLookedUpChildren(calls);
		// After the looked-up children: NanaModel.Awake looks up its "Model" child only to remove it.
		AddListedModels(calls, holder.transform);

		foreach (GameObject root in roots)
			root.SetActive(true);
		roots.Clear();
		Application.LevelLoader = LoadLevel;
	}

	static bool IsChildLookup(MethodBase callee)
	{
		return (callee.Name == "GetChildByName" || callee.Name == "FindChildByName" || callee.Name == "FindChild" || (callee.Name == "Find" && callee.DeclaringType == typeof(Transform)))
			&& callee.GetParameters()[callee.GetParameters().Length - 1].ParameterType == typeof(string);
	}

	/// <summary>
	/// What the code finds on or under the objects of its own components: the children a class looks
	/// up by name on its own object (and under those), with the component asked of them; the sender
	/// of a "PANEL/OBJECT" handler that asks the sender (or its parent) for a component, as an object
	/// OBJECT with a UIEEventDispatcher on (or under) every object holding that component; the button
	/// a class asks of its own object; and, for a plain class that finds a component by a name its
	/// subclasses give (GameItemBase's buttons), that component on those named objects with the
	/// children looked up on it. Applied to every object of the scene and every asset.
	/// </summary>
	static void AddLookedUpChildren(List<CodeScan.Call> calls)
	{
		var methods = new Dictionary<MethodBase, List<CodeScan.Call>>();
		foreach (CodeScan.Call call in calls)
		{
			if (!methods.ContainsKey(call.Caller))
				methods[call.Caller] = new List<CodeScan.Call>();
			methods[call.Caller].Add(call);
		}
		// On the objects of a type (or of a field's type in a plain class): a child path, its component (or null).
		var children = new List<Tuple<object, string[], Type, string>>();
		var parts = new List<Tuple<Type, Type>>();
		foreach (var body in methods)
		{
			List<CodeScan.Call> list = body.Value;
			var paths = new Dictionary<int, string[]>();
			var owners = new Dictionary<int, object>();
			foreach (CodeScan.Call call in list)
			{
				CodeScan.Call previous = call.Index > 0 ? list[call.Index - 1] : default(CodeScan.Call);
				bool onOwnObject = previous.Callee != null && (previous.Callee.Name == "get_gameObject" || previous.Callee.Name == "get_transform") && previous.OnThis;
				if (call.Callee.Name == "GetComponent" && call.Callee.IsGenericMethod && (onOwnObject || call.OnThis) && typeof(Component).IsAssignableFrom(call.Caller.DeclaringType))
					parts.Add(Tuple.Create(call.Caller.DeclaringType, ((MethodInfo)call.Callee).GetGenericArguments()[0]));
				if (!IsChildLookup(call.Callee) || !(call.Arguments.Count == 1 && call.Arguments[0] is string))
					continue;
				string name = (string)call.Arguments[0];
				object owner = null;
				string[] path = null;
				if (onOwnObject && typeof(Component).IsAssignableFrom(call.Caller.DeclaringType))
				{
					owner = call.Caller.DeclaringType;
					path = new[] { name };
				}
				else if (previous.Callee != null && previous.Callee.Name == "get_transform" && previous.OnField != null && typeof(Component).IsAssignableFrom(previous.OnField.FieldType))
				{
					owner = previous.OnField;
					path = new[] { name };
				}
				else if (previous.Callee != null && previous.Callee.Name == "get_transform" && call.Index > 1 && list[call.Index - 2].OnThis && list[call.Index - 2].Callee.Name.StartsWith("get_")
					&& typeof(Component).IsAssignableFrom(((MethodInfo)list[call.Index - 2].Callee).ReturnType))
				{
					owner = list[call.Index - 2].Callee;
					path = new[] { name };
				}
				else if (call.OnCalls != null)
					foreach (int earlier in call.OnCalls)
						if (paths.ContainsKey(earlier))
						{
							owner = owners[earlier];
							path = new List<string>(paths[earlier]) { name }.ToArray();
						}
				if (owner == null)
					continue;
				paths[call.Index] = path;
				owners[call.Index] = owner;
				children.Add(Tuple.Create(owner, path, call.NextComponent, (string)null));
			}

			var handler = body.Key.GetCustomAttribute<HandlerAttribute>(false);
			ParameterInfo[] parameters = body.Key.GetParameters();
			if (handler == null || !(handler.Name is string) || !((string)handler.Name).Contains("/") || parameters.Length != 1 || parameters[0].ParameterType.DeclaringType != typeof(UIEEventDispatcher))
				continue;
			for (int i = 0; i < list.Count; i++)
			{
				MethodBase callee = list[i].Callee;
				if (!((callee.Name == "GetComponent" || callee.Name == "FindParentComponent") && callee.IsGenericMethod))
					continue;
				Type cell = ((MethodInfo)callee).GetGenericArguments()[0];
				if (cell.Assembly != gameAssembly)
					continue;
				bool under = callee.Name == "FindParentComponent" || (i > 0 && list[i - 1].Callee.Name == "get_parent");
				string[] address = ((string)handler.Name).Split('/');
				children.Add(Tuple.Create((object)cell, under ? new[] { address[1] } : new string[0],
					parameters[0].ParameterType == typeof(UIEEventDispatcher.StateChanged) ? typeof(UIToggle) : null, (string)null));
				children.Add(Tuple.Create((object)cell, under ? new[] { address[1] } : new string[0], typeof(UIEEventDispatcher), (string)handler.Name));
				break;
			}
		}

		// A plain class's component field or property, found by a name its subclasses hold: those named objects.
		var named = new Dictionary<MemberInfo, List<GameObject>>();
		foreach (var child in children)
		{
			MemberInfo member = child.Item1 as MemberInfo;
			if (member == null || member is Type || named.ContainsKey(member))
				continue;
			Type asked = member is FieldInfo ? ((FieldInfo)member).FieldType : ((MethodInfo)member).ReturnType;
			named[member] = new List<GameObject>();
			foreach (Type owner in gameAssembly.GetTypes())
				if (member.DeclaringType.IsAssignableFrom(owner) && owner != member.DeclaringType && !typeof(Component).IsAssignableFrom(owner))
					foreach (string literal in CodeScan.Literals(owner))
					{
						GameObject found = GameObjectEx.Find(false, literal);
						if (found != null && !named[member].Contains(found))
						{
							named[member].Add(found);
							if (found.GetComponent(asked) == null)
								AddPlaceholder(found, asked);
						}
					}
		}

		var everything = new List<Component>();
		foreach (GameObject root in roots)
			everything.AddRange(root.GetComponentsInChildren<Component>(true));
		foreach (Component component in everything)
			foreach (var part in parts)
				if (part.Item1.IsInstanceOfType(component) && component.GetComponent(part.Item2) == null
					&& (part.Item2 == typeof(UIImageButton) || typeof(UIButton).IsAssignableFrom(part.Item2)))
					AddPlaceholder(component.gameObject, part.Item2);
		foreach (var child in children)
		{
			var targets = new List<GameObject>();
			if (!(child.Item1 is Type))
				targets.AddRange(named[(MemberInfo)child.Item1]);
			else
				foreach (Component component in everything)
					if (((Type)child.Item1).IsInstanceOfType(component))
						targets.Add(component.gameObject);
			foreach (GameObject target in targets)
			{
				GameObject at = target;
				foreach (string name in child.Item2)
				{
					Transform found = at.transform.Find(name);
					if (found == null)
					{
						found = new GameObject(name).transform;
						found.SetParent(at.transform, false);
					}
					at = found.gameObject;
				}
				if (child.Item3 == null || at.GetComponent(child.Item3) != null)
					continue;
				AddPlaceholder(at, child.Item3);
				if (child.Item3 == typeof(UIEEventDispatcher))
				{
					UIEEventDispatcher dispatcher = at.GetComponent<UIEEventDispatcher>();
					dispatcher.Base = child.Item4;
					dispatcher.PrependPanelPathEnabled = false;
				}
			}
		}
	}

	/// <summary>
	/// A stage scene "StageNNN" (LoadingController.LoadStage) holds the stage's template, which
	/// WaterTossController.FindStageTemplate finds by that name under its [SceneInjection] stage
	/// root: the scene's root is a blank, inactive object there. Its content is not rebuilt.
	/// </summary>
	public static void LoadLevel(string name)
	{
		if (!System.Text.RegularExpressions.Regex.IsMatch(name, "^Stage[0-9]{3}$"))
			return;
		FieldInfo field = gameAssembly.GetType("WaterTossController").GetField("stageRootTransform", Members);
		GameObject root = GameObjectEx.Find(false, field.GetCustomAttribute<SceneInjectionAttribute>(false).path);
		if (root == null || root.transform.FindChildByName(name) != null)
			return;
		GameObject stage = new GameObject(name);
		stage.SetActive(false);
		stage.transform.SetParent(root.transform, false);
	}

	/// <summary>
	/// NanaController.LoadClips finds under its base (its injected nanaBase) a child named after each
	/// AnimationType value, whose children's Animations hold one clip each: there, one blank clip per
	/// type, named after it.
	/// </summary>
	static void AddNanaClips()
	{
		Type nana = gameAssembly.GetType("NanaController");
		GameObject nanaBase = GameObjectEx.Find(false, nana.GetField("nanaBase", Members).GetCustomAttribute<SceneInjectionAttribute>(false).path);
		foreach (string name in Enum.GetNames(nana.GetNestedType("AnimationType")))
			if (nanaBase.transform.Find(name) == null)
				nanaBase.CreateChild(name).CreateChild(name).AddComponent<Animation>().AddClip(new AnimationClip { name = name }, name);
	}

	/// <summary>
	/// A list of names (StringList) loaded from Resources by a literal name (NanaCostumeList) lists
	/// the models its class then loads from Resources by those names: the literal names the class
	/// hands its own methods (its default model) and the costumes of the data table. Each is
	/// registered as a blank model with the component the class takes from it (NanaModel), its
	/// fields wired to blanks.
	/// </summary>
	static void AddListedModels(List<CodeScan.Call> calls, Transform holder)
	{
		foreach (CodeScan.Call list in calls)
		{
			if (!IsResourcesLoad(list.Callee, typeof(StringList)) || list.Literal == null)
				continue;
			Type owner = list.Caller.DeclaringType;
			Type model = typeof(GameObject);
			foreach (CodeScan.Call load in calls)
				if (IsResourcesLoad(load.Callee, typeof(GameObject)) && load.Caller.DeclaringType == owner)
					foreach (CodeScan.Call asked in calls)
						if (asked.Caller == load.Caller && asked.Callee.Name == "GetComponent" && asked.Callee.IsGenericMethod
							&& ((MethodInfo)asked.Callee).GetGenericArguments()[0].Assembly == gameAssembly)
							model = ((MethodInfo)asked.Callee).GetGenericArguments()[0];
			var modelNames = new List<string>();
			foreach (CodeScan.Call call in calls)
				if (call.Caller.DeclaringType == owner && call.Callee.DeclaringType == owner && call.Literal != null && call.Arguments.Contains(call.Literal))
					modelNames.Add(call.Literal);
			// The costumes the data table that GameData.Load reads names (resource_name of its nana rows).
			var table = (Dictionary<string, object>)MiniJSON.Json.Deserialize(((TextAsset)Resources.Load("WaterTossTable_retail")).text);
			foreach (Dictionary<string, object> row in (List<object>)table["nana"])
				modelNames.Add((string)row["resource_name"]);
			StringList names = ScriptableObject.CreateInstance<StringList>();
			names.name = list.Literal;
			foreach (string modelName in modelNames)
				if (!names.strList.Contains(modelName))
				{
					names.strList.Add(modelName);
					Resources.Register(modelName, MakeAsset(modelName, model, holder));
				}
			Resources.Register(list.Literal, names);
		}
	}

	static bool IsResourcesLoad(MethodBase callee, Type asset)
	{
		return callee.DeclaringType == typeof(Resources) && callee.Name == "Load" && callee.IsGenericMethod && ((MethodInfo)callee).GetGenericArguments()[0] == asset;
	}

	/// <summary>
	/// Every name the code compares with a raycast hit's collider ("WaterRingTossButton",
	/// "FrameBoxInput") is a collider on the layer its class raycasts on (LayerMask.NameToLayer), in
	/// front of the main camera: an injected one (a button) in the middle of the view, any other (an
	/// input frame) filling the view behind it.
	/// </summary>
	static void AddTouchColliders(List<CodeScan.Call> calls, GameObject mainCamera)
	{
		var layers = new Dictionary<Type, string>();
		foreach (CodeScan.Call call in calls)
			if (call.Callee.DeclaringType == typeof(LayerMask) && call.Callee.Name == "NameToLayer" && call.Literal != null)
				layers[call.Caller.DeclaringType] = layers.ContainsKey(call.Caller.DeclaringType) ? null : call.Literal;
		var names = new Dictionary<string, string>();
		for (int i = 2; i < calls.Count; i++)
			if (calls[i].Callee.Name == "op_Equality" && calls[i].Literal != null && calls[i - 1].Callee.Name == "get_name" && calls[i - 2].Callee.Name == "get_collider")
				if (!names.ContainsKey(calls[i].Literal) || names[calls[i].Literal] == null)
					names[calls[i].Literal] = layers.ContainsKey(calls[i].Caller.DeclaringType) ? layers[calls[i].Caller.DeclaringType] : null;
		if (mainCamera == null || names.Count == 0)
			return;
		// A camera at z -10, as GameItem_BlueStaff's depth comment takes it.
		mainCamera.transform.position = new Vector3(0f, 0f, -10f);
		foreach (var name in names)
		{
			GameObject target = GameObjectEx.Find(false, mainCamera.transform.parent.name, name.Key);
			bool injected = target != null;
			target = target ?? Ensure(new[] { mainCamera.transform.parent.name, name.Key });
			target.layer = name.Value == null ? 0 : LayerMask.NameToLayer(name.Value);
			BoxCollider box = target.GetComponent<BoxCollider>() ?? target.AddComponent<BoxCollider>();
			box.size = injected ? new Vector3(4f, 4f, 1f) : new Vector3(40f, 24f, 1f);
			target.transform.position = injected ? Vector3.zero : new Vector3(0f, 0f, 1f);
		}
	}

	/// <summary>
	/// For a call to a lookup (or a method that forwards to one): the lookup, with the name argument
	/// it gets here, a literal or the caller's parameter.
	/// </summary>
	static IEnumerable<KeyValuePair<MethodBase, object>> Lookups(CodeScan.Call call, Dictionary<MethodBase, Dictionary<int, MethodBase>> forwarders)
	{
		int count = call.Callee.GetParameters().Length;
		int first = count - call.Arguments.Count;
		if (call.Callee.DeclaringType == typeof(UIELayerManager) || IsPoolLookup(call.Callee) || IsAssetLookup(call.Callee))
		{
			// The name is the first argument; the literal loaded last stands for it where it is the only one.
			object name = first <= 0 && call.Arguments.Count > 0 ? call.Arguments[-first] : call.Literal;
			if (name != null)
				yield return new KeyValuePair<MethodBase, object>(call.Callee, name);
		}
		else if (forwarders.ContainsKey(call.Callee))
		{
			// Loaded values are taken as the last arguments, after any computed ones.
			foreach (var forward in forwarders[call.Callee])
				if (forward.Key >= first && forward.Key - first < call.Arguments.Count)
					yield return new KeyValuePair<MethodBase, object>(forward.Value, call.Arguments[forward.Key - first]);
		}
	}

	// An override answers for the method it overrides.
	static MethodBase Definition(MethodBase method)
	{
		return method is MethodInfo ? ((MethodInfo)method).GetBaseDefinition() : method;
	}

	static bool IsPoolLookup(MethodBase callee)
	{
		Type type = callee.DeclaringType;
		return callee.Name == "get_Item" && type != null && type.IsGenericType && type.GetGenericArguments().Length == 2 && typeof(SpawnPool).IsAssignableFrom(type.GetGenericArguments()[1]);
	}

	static bool IsAssetLookup(MethodBase callee)
	{
		return callee.DeclaringType == typeof(Repository) && callee.Name != "Contains" && callee.IsStatic;
	}

	static void Collect(MethodBase callee, string name, Type next, SortedSet<string> layers, SortedSet<string> pools, Dictionary<string, Type> assets)
	{
		if (callee.DeclaringType == typeof(UIELayerManager) && callee.Name != "Reposition")
			layers.Add(name);
		else if (IsPoolLookup(callee))
			pools.Add(name);
		else if (IsAssetLookup(callee))
		{
			Type asset = callee.IsGenericMethod ? ((MethodInfo)callee).GetGenericArguments()[0] : typeof(GameObject);
			if (asset == typeof(GameObject) || asset == typeof(UnityEngine.Object))
				asset = next ?? typeof(GameObject);
			if (!assets.ContainsKey(name) || assets[name] == typeof(GameObject))
				assets[name] = asset;
		}
	}

	/// <summary>
	/// A blank asset: a texture, or an object under the inactive holder (so it runs nothing until it
	/// is instantiated) with the component asked for, whose component fields point at blank children.
	/// </summary>
	static UnityEngine.Object MakeAsset(string name, Type type, Transform holder)
	{
		if (typeof(Texture).IsAssignableFrom(type))
			return new Texture2D(1, 1) { name = name };

		// A cell whose component the code reaches only through lists is the cell class named like it
		// ("FriendList_Cell": UIFriendListCustomCell).
		if (name.EndsWith("_Cell") && (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && type.Assembly == gameAssembly)))
		{
			string stem = name.Replace("_Cell", "").Replace("_", "");
			if (type == typeof(GameObject))
				type = typeof(MonoBehaviour);
			Type named = null;
			foreach (Type candidate in gameAssembly.GetTypes())
				if (type.IsAssignableFrom(candidate) && !candidate.IsAbstract && candidate.Name.Contains(stem) && (named == null || candidate.Name.Length < named.Name.Length))
					named = candidate;
			type = named ?? (type == typeof(MonoBehaviour) ? typeof(GameObject) : type);
		}

		GameObject asset = new GameObject(name);
		asset.transform.SetParent(holder, false);
		AddPlaceholder(asset, type);
		return asset;
	}

	/// <summary>
	/// The object at the path (made where missing), with a component of the type where it is one.
	/// The first name is found anywhere, each later one below the one before.
	/// </summary>
	public static GameObject Ensure(string[] path, Type componentType = null)
	{
		GameObject current = null;
		foreach (string name in path)
		{
			if (string.IsNullOrEmpty(name))
				continue;
			Transform found = current == null ? GameObjectEx.Find(false, name)?.transform : GameObjectEx.FindDescendant(current.transform, name, false);
			if (found == null)
			{
				found = new GameObject(name).transform;
				if (current != null)
					found.SetParent(current.transform, false);
				else
				{
					found.gameObject.SetActive(false);
					roots.Add(found.gameObject);
				}
			}
			current = found.gameObject;
		}

		if (current != null && componentType != null && current.GetComponent(componentType) == null)
			AddPlaceholder(current, componentType);
		return current;
	}

	/// <summary>
	/// Adds the component; a game component's empty public component fields point at blank children
	/// named after the fields.
	/// </summary>
	static void AddPlaceholder(GameObject target, Type type, int depth = 0)
	{
		if (!typeof(Component).IsAssignableFrom(type) || type == typeof(Transform) || type.IsAbstract)
			return;
		Component component = target.AddComponent(type);
		// NGUI delivers touches to a widget through its collider.
		if ((type == typeof(UIEEventDispatcher) || typeof(UIButton).IsAssignableFrom(type) || type == typeof(UIImageButton) || type == typeof(UIToggle)
			|| type == typeof(UIInput) || typeof(UIProgressBar).IsAssignableFrom(type)) && target.GetComponent<Collider>() == null)
			target.AddComponent<BoxCollider>();
		// The code reads a toggle's checkmark (UIToggle.activeSprite).
		if (type == typeof(UIToggle) && ((UIToggle)component).activeSprite == null)
		{
			GameObject checkmark = new GameObject("Checkmark");
			checkmark.transform.SetParent(target.transform, false);
			((UIToggle)component).activeSprite = checkmark.AddComponent<UISprite>();
		}
		if (type.Assembly != gameAssembly || depth > 1)
			return;
		foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type fieldType = field.FieldType;
			if (field.GetValue(component) != null && !fieldType.IsArray)
				continue;
			if (typeof(Texture).IsAssignableFrom(fieldType))
				field.SetValue(component, new Texture2D(1, 1) { name = field.Name });
			// An array of components (a row of cells) gets a few blank children.
			Type element = fieldType.IsArray ? fieldType.GetElementType() : null;
			if (element != null && typeof(Component).IsAssignableFrom(element) && element != typeof(Transform) && !element.IsAbstract
				&& ((field.GetValue(component) as Array)?.Length ?? 0) == 0)
			{
				Array row = Array.CreateInstance(element, ArrayPlaceholderLength);
				for (int i = 0; i < row.Length; i++)
				{
					GameObject cell = new GameObject(field.Name + i);
					cell.transform.SetParent(target.transform, false);
					AddPlaceholder(cell, element, depth + 1);
					row.SetValue(cell.GetComponent(element), i);
				}
				field.SetValue(component, row);
			}
			if (fieldType.IsAbstract || !(typeof(Component).IsAssignableFrom(fieldType) || fieldType == typeof(GameObject)))
				continue;
			GameObject child = new GameObject(field.Name);
			child.transform.SetParent(target.transform, false);
			if (fieldType != typeof(GameObject))
				AddPlaceholder(child, fieldType, depth + 1);
			field.SetValue(component, fieldType == typeof(GameObject) ? (object)child : fieldType == typeof(Transform) ? child.transform : child.GetComponent(fieldType));
		}
	}
}
