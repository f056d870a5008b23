/*
 * Builds every object from the layout table, then gives each inspector field that a script leaves
 * null an object named after the field, before Awake and Start run on the scripts. Host runs the
 * frames until the work the scripts started settles. Run turns one text line into input, a
 * property change or a reflected method call, then settles again. Print walks the active tree
 * under the Canvas. Objects are looked up by name in the objects map, so the first Make for a name
 * fixes that object's parent, and later uses of the name reuse it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>The engine's part: builds SchoolApp's scene in code, calls Awake and Start, runs frames, turns commands into calls.</summary>
public class Scene
{
	/// <summary>
	/// These are the components of the one Scripts object, and a field whose type is in this list
	/// gets the holder's component instead of a new object.
	/// </summary>
	static readonly Type[] scripts = { typeof(MainManager), typeof(AccountManager), typeof(LanguageManager), typeof(AppearanceManager), typeof(SettingsManager), typeof(VertretungsplanManager), typeof(CreditsManager), typeof(ExceptionHandler), typeof(PDFManager), typeof(UiAnimationManager), typeof(WebManager) };

	// where the objects stand; a script's other fields go under its screen
	static readonly string[] layout =
	{
		"Canvas: Background mainMenuScreen schoolcalendarScreen vertretungsplanScreen settingsScreen welcomeScreen calculatorScreen autoUpdateScreen oberstufenBeraterScreen creditsScreen loadingScreen errorScreen",
		"mainMenuScreen: txt_username datetimeSubScreenScreen bt_vertretungsplan bt_schoolcalendar bt_calculator exitButton",
		"datetimeSubScreenScreen: txt_datetime",
		"schoolcalendarScreen: calendar_NewEventScreen calendar_EventInformationScreen calendar_EventSubjectScreen calendar_EventTypeScreen",
		"settingsScreen: txt_settingsTitle Switch_Fullscreen Switch_Autostart",
		"welcomeScreen: txt_welcomeTitle",
		"autoUpdateScreen: txt_updateState",
		"creditsScreen: ScrollScreen CreditsScreen DatenschutzerklärungScreen CreditsScroll",
		"CreditsScreen: txt_Credits_Replacements[0]",
		"errorScreen: txt_infoTitle txt_infoMessage txt_exceptionMessage",
		"Templates: descriptionScreen field_Änderungen txt_vertretungsplan_subtitle txt_vertretungsplan_informationen txt_vertretungsplan_keineänderungen scrollviewLayoutGroupPrefab_vertretungsplan",
		"descriptionScreen: txt_description",
		"field_Änderungen: Klasse Stunde Fach Lehrer Raum Info",
	};
	/// <summary>
	/// This gives the parent screen for objects made for a script's fields, and a script not listed
	/// puts them under Canvas; only the first script to name a field decides, because Make reuses
	/// an existing name.
	/// </summary>
	static readonly Dictionary<Type, string> screenOf = new Dictionary<Type, string> { { typeof(MainManager), "settingsScreen" }, { typeof(AccountManager), "welcomeScreen" }, { typeof(SettingsManager), "settingsScreen" }, { typeof(VertretungsplanManager), "vertretungsplanScreen" }, { typeof(CreditsManager), "DatenschutzerklärungScreen" }, { typeof(LanguageManager), "mainMenuScreen" } };
	/// <summary>
	/// A field named like a key takes the object of its value, so MainMenuScreen and mainMenuScreen
	/// share one GameObject.
	/// </summary>
	static readonly Dictionary<string, string> aliases = new Dictionary<string, string> { { "MainMenuScreen", "mainMenuScreen" }, { "VertretungsplanScreen", "vertretungsplanScreen" } };
	/// <summary>
	/// Array fields listed here get this many elements, named field[i], so toggles_permission gets
	/// toggles_permission[0] to [2]; any other null array field stays null.
	/// </summary>
	static readonly Dictionary<string, int> sizes = new Dictionary<string, int> { { "subScreens", 4 }, { "toggles_permission", 3 }, { "toggles_appearance", 2 }, { "toggles_language", 2 }, { "txt_Credits_Replacements", 1 }, { "texts", 1 } };
	// the toggle group whose toggle calls a handler with its index
	static readonly Dictionary<string, string> toggleGroups = new Dictionary<string, string> { { "SetPermissionsState", "toggles_permission" }, { "SetAppearanceMode", "toggles_appearance" }, { "SetLanguage", "toggles_language" } };

	/// <summary>
	/// This holds every object Make created, keyed by the name it was made with; a toggle's
	/// checkmark is keyed as toggles_language[0].Checkmark although the object itself is renamed
	/// Checkmark.
	/// </summary>
	readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
	readonly GameObject canvas, holder;

	public Scene (string dataPath)
	{
		// a fresh start: the scripts' statics as a new process has them
		foreach (FieldInfo f in typeof(MainManager).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
		{
			// Only mutable value-type statics go back to their defaults, so
			// CalendarManager.lastRefresh becomes DateTime.MinValue; reference-type statics such
			// as AccountManager.settings keep what they hold.
			if (f.FieldType.IsValueType && !f.IsInitOnly && !f.IsLiteral) f.SetValue(null, Activator.CreateInstance(f.FieldType));
		}
		// Host.Start removes every object in the scene, so it must run before the first Make.
		Host.Start();
		Application.dataPath = dataPath;
		Application.version = typeof(MainManager).Assembly.GetName().Version.ToString(3);

		canvas = Make("Canvas", null, typeof(Canvas));
		// Templates is inactive and outside the Canvas, so Print never shows its children and Find
		// prefers an active object of the same name.
		Make("Templates", null).SetActive(false);
		Make("EventSystem", null, typeof(EventSystem));
		holder = Make("Scripts", null, scripts);
		foreach (string line in layout)
		{
			string[] parts = line.Split(':');
			// Each line's parent must already be in objects, so a screen's own line comes after
			// the line that makes it, as datetimeSubScreenScreen follows mainMenuScreen;
			// RemoveEmptyEntries drops the space after the colon.
			foreach (string child in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)) Make(child, objects[parts[0]].transform);
		}
		// Wiring runs after the layout, so a field named like a layout object reuses that object
		// instead of making a new one under the script's screen.
		foreach (MonoBehaviour script in Scripts()) Wire(script);

		// what the inspector holds beyond one object per field
		Add<Image>("Background").color = Color.white;
		Add<Appearance_Image>("Background");
		// Through Add, each of these texts is also coloured black and given an Appearance_Text.
		foreach (string text in new[] { "txt_description", "Klasse", "Stunde", "Fach", "Lehrer", "Raum", "Info", "txt_settingsTitle", "txt_welcomeTitle" }) Add<TextMeshProUGUI>(text);
		// The object starts with the German text, while its Language component keeps both texts.
		Language("txt_settingsTitle", "Einstellungen", "Settings");
		Language("txt_welcomeTitle", "Willkommen bei SchoolApp", "Welcome to SchoolApp");
		Script<LanguageManager>().deutsch = new[] { "Hallo!" };
		Script<LanguageManager>().english = new[] { "Hello!" };
		Script<SettingsManager>().colorSelected = new Color(0, 0.5f, 1);
		Text("txt_Success", "Gespeichert");
		Text("txt_permissions_basic", "Basis");
		Text("txt_permissions_school", "Schule");
		Text("txt_permissions_class", "Klasse");
		Text("txt_vertretungsplan_keineänderungen", "Keine Änderungen");
		Text("txt_Credits_Replacements[0]", "SchoolApp {version} ({platform})");
		objects["bt_calculator"].tag = "AvailableSoon";
		// The stub's RaycastAll matches objects whose position equals the pointer's, so hover
		// bt_calculator moves the pointer to (100, 200, 0), where this object is found.
		objects["bt_calculator"].transform.position = new Vector3(100, 200, 0);
		Add<UI>("DatenschutzerklärungScreen");
		foreach (string animator in new[] { "Switch_Fullscreen", "Switch_Autostart", "CreditsScroll" }) Add<Animator>(animator);

		// Every MonoBehaviour gets Awake before any gets Start. Settle then lets what Start began
		// finish, and the wait ends once autoUpdateScreen is hidden or the app quits, at most
		// after 60 seconds.
		Call("Awake");
		Call("Start");
		Settle();
		WaitFor(() => Host.quitRequested || !objects["autoUpdateScreen"].activeSelf);
	}

	public T Script<T> () where T : MonoBehaviour => holder.GetComponent<T>();

	IEnumerable<MonoBehaviour> Scripts () => Resources.FindObjectsOfTypeAll<MonoBehaviour>().ToList();

	void Call (string method)
	{
		foreach (MonoBehaviour script in Scripts())
		{
			try
			{
				// Only parameterless methods match, so a script without one is skipped; a script
				// that throws is logged with its own exception, and the remaining scripts still
				// run.
				script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(script, null);
			} catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	GameObject Make (string name, Transform parent, params Type[] components)
	{
		// A name that already exists returns its object unchanged, so the parent and components of
		// the later call are ignored.
		if (objects.TryGetValue(name, out GameObject existing)) return existing;
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		foreach (Type type in components) Add(go, type);
		return objects[name] = go;
	}

	Component Add (GameObject go, Type type)
	{
		Component c = go.AddComponent(type);
		// Texts, buttons and toggles bring companion components: a text gets black colour and
		// Appearance_Text, a button gets an Image and Appearance_Button, and a toggle gets
		// Appearance_Toggle and a Checkmark child with an Image.
		if (c is TMP_Text text)
		{
			text.color = Color.black;
			Add(go, typeof(Appearance_Text));
		}
		if (c is Button)
		{
			Add(go, typeof(Image));
			Add(go, typeof(Appearance_Button));
		}
		if (c is Toggle)
		{
			Add(go, typeof(Appearance_Toggle));
			// The child is registered under the toggle's name plus .Checkmark so that its key
			// stays unique, and only then is it renamed Checkmark.
			Add(Make(go.name + ".Checkmark", go.transform), typeof(Image)).name = "Checkmark";
		}
		return c;
	}

	T Add<T> (string name) where T : Component => (T)Add(objects[name], typeof(T));

	// every field the scripts leave to the inspector gets an object named after it
	void Wire (MonoBehaviour script)
	{
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type type = f.FieldType;
			// Fields the script fills itself and value-type fields are left alone, so only null
			// reference fields are wired.
			if (f.GetValue(script) != null || type.IsValueType) continue;
			if (type.IsArray && sizes.TryGetValue(f.Name, out int size))
			{
				Array array = Array.CreateInstance(type.GetElementType(), size);
				for (int i = 0; i < size; i++) array.SetValue(Value($"{f.Name}[{i}]", type.GetElementType(), script), i);
				f.SetValue(script, array);
			} else if (!type.IsArray)
			{
				// An alias makes the field reuse the object of that other name.
				f.SetValue(script, Value(aliases.TryGetValue(f.Name, out string alias) ? alias : f.Name, type, script));
			}
		}
	}

	object Value (string name, Type type, MonoBehaviour script)
	{
		// A sprite is a bare object named after the field, and Print shows that name on the Image
		// holding it.
		if (type == typeof(Sprite)) return new Sprite { name = name };
		if (scripts.Contains(type)) return ComponentOf(holder, type);
		// References that are not engine objects, such as strings, stay null.
		if (!typeof(Object).IsAssignableFrom(type)) return null;
		// A field named X_Placeholder goes under the object X, which must already exist, so
		// IF_WelcomeUsername_Placeholder loses its last 12 characters and lands under
		// IF_WelcomeUsername; any other field goes under its script's screen from screenOf, else
		// under Canvas.
		string parent = name.EndsWith("_Placeholder") ? name.Remove(name.Length - 12) : screenOf.GetValueOrDefault(script.GetType(), "Canvas");
		GameObject go = Make(name, objects[parent].transform);
		if (type == typeof(GameObject)) return go;
		// A component of that type already on the object is reused before a new one is added.
		return ComponentOf(go, type) ?? Add(go, type);
	}

	/// <summary>
	/// This searches every component in the scene, so it also finds components on inactive objects.
	/// </summary>
	static Component ComponentOf (GameObject go, Type type) => Resources.FindObjectsOfTypeAll<Component>().FirstOrDefault(c => c.gameObject == go && type.IsInstanceOfType(c));

	void Text (string name, string text) => objects[name].GetComponent<TMP_Text>().text = text;

	void Language (string name, string deutsch, string englisch)
	{
		Language language = Add<Language>(name);
		language.deutsch = deutsch;
		language.englisch = englisch;
		Text(name, deutsch);
	}

	/// <summary>The active object of that name in the scene, else any.</summary>
	public GameObject Find (string name)
	{
		GameObject[] named = Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject).Where(g => g.name == name).ToArray();
		// With nothing of that name it throws ArgumentException, which Run reports on standard
		// error.
		return named.FirstOrDefault(g => g.activeInHierarchy) ?? named.FirstOrDefault() ?? throw new ArgumentException("no object " + name);
	}

	public void Run (string command)
	{
		// A command splits into at most three words: the command, the object and the rest with its
		// spaces, so type IF_WelcomeUsername Max Muster sets the text to Max Muster.
		string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (words[0])
			{
				case "quit":
					Application.Quit();
					break;
				case "type":
					Find(words[1]).GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : string.Empty;
					break;
				case "internet":
					Application.internetReachability = bool.Parse(words[1]) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
					break;
				case "key":
					Input.Press(Enum.Parse<KeyCode>(words[1]));
					// The key counts as down for exactly this frame, because Frame releases it at
					// its end.
					Host.Frame();
					break;
				case "hover":
					GameObject hovered = Find(words[1]);
					Input.mousePosition = hovered.transform.position;
					// Only the object's first pointer-enter handler gets the event, and an object
					// without one just moves the pointer.
					hovered.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(new PointerEventData(EventSystem.current) { position = Input.mousePosition });
					break;
				case "scroll":
					Find(words[1]).GetComponent<IScrollHandler>()?.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, float.Parse(words[2], CultureInfo.InvariantCulture)) });
					break;
				default:
					// Any other command is a reflected call: the text after the first word and one
					// space is the argument, or null when nothing follows.
					Invoke(words[0], command.Trim().Length > words[0].Length ? command.Trim().Substring(words[0].Length + 1) : null);
					break;
			}
		} catch (TargetInvocationException e)
		{
			// An exception thrown inside the called method is logged through Debug.LogException,
			// so logMessageReceived listeners see it.
			Debug.LogException(e.InnerException);
		} catch (Exception e)
		{
			// A malformed command, such as an empty one or an unknown name, only gets a message on
			// standard error.
			Console.Error.WriteLine($"cannot run \"{command}\": {e.Message}");
		}
		// Settling after every command, even a failed one, lets the async work and coroutines it
		// started finish before the next Print.
		Settle();
	}

	// <Script>.<Method> [argument], or <object>.SetActive true|false
	void Invoke (string call, string argument)
	{
		string[] parts = call.Split('.', 2);
		// The part before the first dot names a script on the holder by its type name, else an
		// object found by name; a call without a dot throws on parts[1], and Run reports that.
		object target = holder.GetComponentsInChildren<MonoBehaviour>().FirstOrDefault(s => s.GetType().Name == parts[0]) ?? (object)Find(parts[0]);
		// The first public method with that name and parameter count wins, so
		// AccountManager.SignUp takes no argument and mainMenuScreen.SetActive true takes one.
		MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1))
			// no argument for a method that takes one string: an input field passes its empty text
			?? (argument == null ? target.GetType().GetMethod(parts[1], new[] { typeof(string) }) : null)
			?? throw new MissingMethodException(target.GetType().Name, parts[1]);
		if (argument == null && method.GetParameters().Length == 1)
			argument = "";
		if (argument == null)
		{
			method.Invoke(target, null);
			return;
		}
		Type type = method.GetParameters()[0].ParameterType;
		// The argument text becomes the parameter type: an object by name, that object's
		// component, an enum member by name, or a value converted with invariant culture, such as
		// true for bool or 1.5 for float.
		object value = type == typeof(string) ? argument
			: type == typeof(GameObject) ? Find(argument)
			: typeof(Component).IsAssignableFrom(type) ? ComponentOf(Find(argument), type)
			: type.IsEnum ? Enum.Parse(type, argument)
			: Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
		// Before a SettingsManager toggle handler runs, the group's toggles are set so that only
		// the toggle at index value is on, as a click would leave them; SetAppearanceMode 1 turns
		// toggles_appearance[1] on and [0] off.
		if (target is SettingsManager && toggleGroups.TryGetValue(parts[1], out string group))
		{
			var toggles = (Toggle[])typeof(SettingsManager).GetField(group).GetValue(target);
			for (int i = 0; i < toggles.Length; i++) toggles[i].isOn = i == (int)value;
		}
		method.Invoke(target, new[] { value });
	}

	/// <summary>Runs frames until nothing that was started is still under way.</summary>
	public void Settle (int quietMilliseconds = 300, int timeoutSeconds = 60)
	{
		Stopwatch quiet = Stopwatch.StartNew(), all = Stopwatch.StartNew();
		// It returns once Busy has stayed false for quietMilliseconds in a row, or after
		// timeoutSeconds in all; even with no work at all it runs about 300 ms of frames.
		while (quiet.ElapsedMilliseconds < quietMilliseconds && all.Elapsed.TotalSeconds < timeoutSeconds)
		{
			Host.Frame();
			if (Host.Busy) quiet.Restart();
			Thread.Sleep(2);
		}
	}

	/// <summary>Runs frames until the condition holds; false after the time-out.</summary>
	public bool WaitFor (Func<bool> condition, int timeoutSeconds = 60)
	{
		// A frame runs before every check, so a condition that already holds still costs one
		// frame.
		for (Stopwatch all = Stopwatch.StartNew(); all.Elapsed.TotalSeconds < timeoutSeconds; Thread.Sleep(2))
		{
			Host.Frame();
			if (condition()) return true;
		}
		return false;
	}

	/// <summary>The renderer's stand-in: every active object under the Canvas, indented by depth, with what it shows.</summary>
	public string Print ()
	{
		var screen = new StringBuilder();
		Print(canvas.transform, 0, screen);
		return screen.ToString();
	}

	static void Print (Transform t, int depth, StringBuilder screen)
	{
		GameObject go = t.gameObject;
		// An inactive object hides its whole subtree.
		if (!go.activeSelf) return;
		screen.Append(' ', 2 * depth).Append(go.name);
		TMP_Text text = go.GetComponent<TMP_Text>();
		// A text shows only when it is enabled and non-empty, with line breaks printed as " / "
		// and its colour after it.
		if (text != null && text.enabled && text.text.Length > 0) screen.Append($" \"{text.text.Replace("\n", " / ")}\" {Hex(text.color)}");
		TMP_InputField input = go.GetComponent<TMP_InputField>();
		if (input != null) screen.Append($" [{input.text}]");
		Toggle toggle = go.GetComponent<Toggle>();
		if (toggle != null) screen.Append(toggle.isOn ? " (on)" : " (off)");
		Slider slider = go.GetComponent<Slider>();
		if (slider != null) screen.Append(" = " + slider.value.ToString(CultureInfo.InvariantCulture));
		Button button = go.GetComponent<Button>();
		if (button != null && !button.enabled) screen.Append(" (disabled)");
		Image image = go.GetComponent<Image>();
		if (image?.sprite != null) screen.Append(" " + image.sprite.name);
		if (image != null) screen.Append(" " + Hex(image.color));
		Animator animator = go.GetComponent<Animator>();
		if (animator != null) screen.Append($" on={animator.GetBool("on")} state={animator.state} speed={animator.speed}");
		if (t.localScale.x != 1) screen.Append(" scale " + t.localScale);
		screen.AppendLine();
		for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1, screen);
	}

	/// <summary>
	/// Only red, green and blue are printed, and alpha is dropped. Math.Round sends halves to the
	/// even number, so 0.5 × 255 = 127.5 gives 128 (80), and Color(0, 0.5, 1) prints #0080FF.
	/// </summary>
	static string Hex (Color c) => "#" + string.Concat(new[] { c.r, c.g, c.b }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")));
}
