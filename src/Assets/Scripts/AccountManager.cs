/*
 * Keeps the user's settings in one static Settings object made of four parts, each stored as its
 * own JSON file in the Settings folder under Application.dataPath. Settings.Get builds a new
 * object from whichever files exist, and Save writes one part of the static object. SignUp on the
 * welcome screen fills in the identity and username, saves every part and switches to the main
 * menu before its web calls.
 */
using System;
using System.IO;
using UnityEngine;
using TMPro;

public class AccountManager : MonoBehaviour
{
	/// <summary>
	/// Save and SignUp read this object, so it must be assigned before either runs.
	/// </summary>
	public static Settings settings;

	public enum PermissionState { basic, school, klasse }
	public enum AppearanceMode { light, dark }
	public enum Languages { deutsch, english }

	[Header("WelcomeScreen")]
	public TMP_InputField IF_WelcomeUsername;
	public TextMeshProUGUI txt_WelcomeDescription;
	public MainManager mainManager;

	public static string FpSettings ()
	{
		return Path.Combine(Application.dataPath, "Settings");
	}

	public void SetUpWelcomeScreen ()
	{
		IF_WelcomeUsername.text = string.Empty;
		txt_WelcomeDescription.text = LanguageManager.SetText("Wie sollen wir dich nennen?", "What should we call you?");
	}

	public async void SignUp ()
	{
		string username = IF_WelcomeUsername.text;
		// Only an empty name is refused, so a name made of spaces passes.
		if (username.Length < 1)
		{
			txt_WelcomeDescription.text = LanguageManager.SetText("Benutzername zu kurz", "Username too short");
			return;
		}

		// Guid format N gives 32 hex digits without hyphens, and the sign-up time uses the current
		// culture's date format.
		settings.identity.id = Guid.NewGuid().ToString("N");
		settings.identity.signedUp = DateTime.Now.ToString();
		settings.userdata.username = username;
		foreach (Settings.Type type in Enum.GetValues(typeof(Settings.Type))) Settings.Save(type);

		// The screens switch and the settings load before the awaited web calls, so neither waits
		// on the network.
		mainManager.welcomeScreen.SetActive(false);
		mainManager.mainMenuScreen.SetActive(true);
		mainManager.LoadSettings();

		await WebManager.AddUserRequest();
		await DiscordWebhook.SendLogMessage("New user signed up", username, settings.identity.id, WebManager.GetOperatingSystem(), "65280");
	}

	public class Settings
	{
		public enum Type { userdata, schoolcalendar, vertretungsplan, identity }

		public Userdata userdata = new Userdata();
		public SchoolCalendar schoolCalendar = new SchoolCalendar();
		public Vertretungsplan vertretungsplan = new Vertretungsplan();
		public Identity identity = new Identity();

		public class Userdata
		{
			public string username = string.Empty;
			public string klasse = string.Empty;
			public Languages language;
			public AppearanceMode appearance;
			public PermissionState permissionState;
			public bool fullScreen, autoStart;
		}

		public class SchoolCalendar
		{
			public bool showToday, showYesterday, compactMode;
			public int maxDays, maxEvents, calendarRefreshTimeSpan;
		}

		public class Vertretungsplan
		{
			public bool fullVersion;
		}

		public class Identity
		{
			public string id = string.Empty;
			public string signedUp = string.Empty;
		}

		/// <summary>
		/// The order here must match the Type enum, because Get and Save index this array with
		/// (int)type, so identity is index 3.
		/// </summary>
		object[] Parts ()
		{
			return new object[] { userdata, schoolCalendar, vertretungsplan, identity };
		}

		static string FilePath (Type type)
		{
			return Path.Combine(FpSettings(), type + ".json");
		}

		public static Settings Get ()
		{
			Settings saved = new Settings();
			foreach (Type type in Enum.GetValues(typeof(Type)))
			{
				// A missing file leaves that part at its defaults.
				if (File.Exists(FilePath(type))) JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath(type)), saved.Parts()[(int)type]);
			}
			return saved;
		}

		/// <summary>
		/// Only the folder is checked, so it can exist while some part files are missing.
		/// </summary>
		public static bool Exist ()
		{
			return Directory.Exists(FpSettings());
		}

		public static void Save (Type type)
		{
			Directory.CreateDirectory(FpSettings());
			File.WriteAllText(FilePath(type), JsonUtility.ToJson(settings.Parts()[(int)type]));
		}
	}
}
