/*
 * Drives start-up and self-update. Awake sets every screen to its initial state, hands the error
 * and loading objects to ExceptionHandler and LoadingHandler, and then either loads saved settings
 * or opens the welcome screen. AfterStart finishes a previous update when a new.txt marker sits
 * beside the data folder; otherwise it runs CheckForUpdates. CheckForUpdates unpacks a downloaded
 * build into a sibling folder, moves user data there, writes the marker, starts the new executable
 * and quits. Start fills the credit placeholders, tags features not yet available, starts the
 * clock and reports the last-online time and operating system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static AccountManager;
using WshShortcut = IWshRuntimeLibrary;
using System.IO;
using System.Net;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using Directory = System.IO.Directory;

public class MainManager : MonoBehaviour
{
	[Header("Screens")]
	public GameObject mainMenuScreen;
	public GameObject schoolcalendarScreen, vertretungsplanScreen, settingsScreen, welcomeScreen, calculatorScreen, datetimeSubScreenScreen, autoUpdateScreen, oberstufenBeraterScreen, creditsScreen, exitButton, descriptionScreen, loadingScreen;

	[Header("SchoolCalendarScreens")]
	public GameObject calendar_NewEventScreen;
	public GameObject calendar_EventInformationScreen, calendar_EventSubjectScreen, calendar_EventTypeScreen;

	[Header("ErrorScreen")]
	public GameObject errorScreen;
	public TextMeshProUGUI txt_infoTitle;
	public TextMeshProUGUI txt_infoMessage, txt_exceptionMessage;

	[Header("CreditScreen")]
	public GameObject ScrollScreen;
	public GameObject CreditsScreen, DatenschutzerklärungScreen;

	[Header("Buttons")]
	public Button bt_calculator;
	public Button bt_vertretungsplan, bt_schoolcalendar;

	[Header("Sprites")]
	public Sprite image_btcalculator_enabled;
	public Sprite image_btcalculator_darkmode_enabled, image_btvetretungsplan_enabled, image_btvetretungsplan_darkmode_enabled;
	public Sprite image_btvetretungsplan_disabled, image_btvetretungsplan_darkmode_disabled, image_btschoolcalendar_enabled;
	public Sprite image_btschoolcalendar_darkmode_enabled, image_btschoolcalendar_disabled, image_btschoolcalendar_darkmode_disabled;

	[Header("Texts")]
	public TextMeshProUGUI txt_username;
	public TextMeshProUGUI txt_datetime;
	public TextMeshProUGUI txt_updateState;
	public TextMeshProUGUI[] txt_Credits_Replacements;

	[Header("Toogle")]
	public Toggle toggle_autostart;
	public Toggle toggle_showyesterday, toggle_showtoday, toggle_compactMode, toggle_fullVersion, toggle_fullScreen;

	[Header("Slider")]
	public Slider slider_maxDays;
	public Slider slider_maxEvents, slider_refreshTime;

	[Header("Scripts")]
	public AccountManager accountManager;
	public LanguageManager lanManager;
	public AppearanceManager appearanceManager;


	void Awake ()
	{
		#region loading Screens

		mainMenuScreen.SetActive(true);
		schoolcalendarScreen.SetActive(false);
		vertretungsplanScreen.SetActive(false);
		settingsScreen.SetActive(false);
		welcomeScreen.SetActive(false);
		datetimeSubScreenScreen.SetActive(false);
		exitButton.SetActive(false);

		//autoupdater will load after main managers loads all screens
		autoUpdateScreen.SetActive(false);

		creditsScreen.SetActive(false);
		oberstufenBeraterScreen.SetActive(false);
		calculatorScreen.SetActive(false);
		loadingScreen.SetActive(false);

		calendar_EventInformationScreen.SetActive(false);
		calendar_NewEventScreen.SetActive(false);
		calendar_EventSubjectScreen.SetActive(false);
		calendar_EventTypeScreen.SetActive(false);

		#endregion

		ScrollScreen.SetActive(true);
		CreditsScreen.SetActive(true);
		DatenschutzerklärungScreen.SetActive(false);

		// This must happen in Awake: ExceptionHandler.Start uses errorScreen, and Unity runs every
		// scene Awake before any Start.
		ExceptionHandler.errorScreen = errorScreen;
		ExceptionHandler.txt_infoTitle = txt_infoTitle;
		ExceptionHandler.txt_infoMessage = txt_infoMessage;
		ExceptionHandler.txt_exceptionMessage = txt_exceptionMessage;
		LoadingHandler.loadingScreen = loadingScreen;

		//Buttons that should be disabled of static for every in game session
		bt_vertretungsplan.enabled = false;
		bt_schoolcalendar.enabled = false;

		// Through using static AccountManager, this sets the shared settings that
		// LanguageManager.SetText reads. It is set even when no saved settings exist.
		settings = Settings.Get();
		if (Settings.Exist())
		{
			LoadSettings();
		} else
		{
			// On first run there are no saved settings, so the welcome screen replaces the main
			// menu in a 960 by 540 window.
			welcomeScreen.SetActive(true);
			mainMenuScreen.SetActive(false);
			accountManager.SetUpWelcomeScreen();
			Screen.SetResolution(960, 540, false);
		}

		autoUpdateScreen.SetActive(true);
		StartCoroutine(AfterStart());
	}

	private async void Start ()
	{
		LoadCredits();

		// FindObjectsOfTypeAll also returns inactive objects, so hidden panels tagged
		// AvailableSoon get the description too.
		foreach (RectTransform x in Resources.FindObjectsOfTypeAll<RectTransform>())
		{
			if (x.tag == "AvailableSoon")
			{
				GameobjectDescription description = x.gameObject.AddComponent<GameobjectDescription>();
				description.txtDeutsch = "Bald verfügbar";
				description.txtEnglisch = "Available soon";
			}
		}

		UpdateDatetime();

		// Only users with saved settings are reported. The quitting handler sends the last-online
		// time once more when the app closes.
		if (Settings.Exist())
		{
			Application.quitting += async () =>
			{
				await WebManager.ModifyUserRequest(false, false, new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.lastonline, DateTime.Now.ToString()));
			};

			await WebManager.ModifyUserRequest(false, false,
				new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.lastonline, DateTime.Now.ToString()),
				new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.os, WebManager.GetOperatingSystem())
			);
		}
		// Both lines log the folder two levels above the data folder: for "C:/A/B/App_Data" each
		// gives "C:/A", the second with the platform's separators.
		print(Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")).Remove(Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")).LastIndexOf("/")));
		print(Directory.GetParent(Path.GetDirectoryName(Application.dataPath)).FullName);
	}

	private IEnumerator AfterStart ()
	{
		autoUpdateScreen.SetActive(true);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// The marker is looked for in the folder that holds the data folder. For an updated build,
		// that is the destinationPath where CheckForUpdates wrote it.
		string absolutePath = Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")) + "/new.txt";

		if (File.Exists(absolutePath))
		{
			// The marker holds the old install folder. That folder is deleted with its contents,
			// then the marker is deleted, so the next start checks for updates again.
			string path = File.ReadAllText(absolutePath);
			DeleteFilesInFolder(path);
			File.Delete(absolutePath);

			// This shortcut lies in the Startup folder, the same one LoadSettings checks for the
			// autostart toggle, so after an update autostart is off.
			string shortcutDesktop = $"{Environment.GetFolderPath(Environment.SpecialFolder.Startup)}\\{Application.productName}.lnk";

			if (File.Exists(shortcutDesktop)) File.Delete(shortcutDesktop);

			autoUpdateScreen.SetActive(false);
		} else
		{
			CheckForUpdates();
		}
	}

	private async Task UpdateDatetime ()
	{
		while (true)
		{
			txt_datetime.text = DateTime.Now.ToShortTimeString() + "\n" + DateTime.Today.ToLongDateString();
			// Sleeps until the next full minute. At 10:15:42 it waits (60 - 42) * 1000 = 18000 ms.
			await Task.Delay((60 - DateTime.Now.Second) * 1000);
		}
	}

	public void LoadSettings ()
	{
		Settings settings = AccountManager.settings;

		SetMainMenuButtons();
		txt_username.text = settings.userdata.username;

		lanManager.SetLanguage(settings.userdata.language);

		if (settings.userdata.appearance != AppearanceManager.selectedAppearanceMode)
		{
			appearanceManager.SetAppearance();
		}

		if (settings.userdata.fullScreen)
		{
			// Full screen is forced to 1920 by 1080 and shows the clock panel and exit button.
			// Windowed mode keeps the current size and hides both.
			Screen.SetResolution(1920, 1080, true);

			datetimeSubScreenScreen.SetActive(true);
			exitButton.SetActive(true);
		} else
		{
			Screen.SetResolution(Screen.width, Screen.height, false);

			datetimeSubScreenScreen.SetActive(false);
			exitButton.SetActive(false);
		}

		// Autostart comes from whether the shortcut exists, not from saved settings, and the saved
		// flag is overwritten to match.
		toggle_autostart.isOn = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName + ".lnk"));
		settings.userdata.autoStart = toggle_autostart.isOn;

		toggle_showtoday.isOn = settings.schoolCalendar.showToday;
		toggle_showyesterday.isOn = settings.schoolCalendar.showYesterday;
		toggle_compactMode.isOn = settings.schoolCalendar.compactMode;
		toggle_fullVersion.isOn = settings.vertretungsplan.fullVersion;
		toggle_fullScreen.isOn = settings.userdata.fullScreen;
		slider_maxDays.value = settings.schoolCalendar.maxDays;
		slider_maxEvents.value = settings.schoolCalendar.maxEvents;
		slider_refreshTime.value = settings.schoolCalendar.calendarRefreshTimeSpan;
	}

	void LoadCredits ()
	{
		foreach (TextMeshProUGUI txt in txt_Credits_Replacements)
		{
			// Placeholders are replaced in place, so a second call finds none; with version 1.2.0,
			// "{version}" becomes "v1.2.0".
			txt.text = txt.text
			.Replace("{version}", "v" + Application.version)
			.Replace("{platform}", Application.platform.ToString());
		}
	}

	public void SetMainMenuButtons ()
	{
		bt_calculator.image.sprite = AppearanceManager.SetSprite(image_btcalculator_enabled, image_btcalculator_darkmode_enabled);

		// Both buttons start disabled. Permission state school enables only bt_vertretungsplan,
		// klasse enables both, and any other state leaves both disabled.
		bt_schoolcalendar.enabled = false;
		bt_schoolcalendar.image.sprite = AppearanceManager.SetSprite(image_btschoolcalendar_disabled, image_btschoolcalendar_darkmode_disabled);

		bt_vertretungsplan.enabled = false;
		bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_disabled, image_btvetretungsplan_darkmode_disabled);

		Settings settings = Settings.Get();
		if (settings.userdata.permissionState == PermissionState.school)
		{
			bt_vertretungsplan.enabled = true;
			bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_enabled, image_btvetretungsplan_darkmode_enabled);
		}

		if (settings.userdata.permissionState == PermissionState.klasse)
		{
			bt_vertretungsplan.enabled = true;
			bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_enabled, image_btvetretungsplan_darkmode_enabled);

			bt_schoolcalendar.enabled = true;
			bt_schoolcalendar.image.sprite = AppearanceManager.SetSprite(image_btschoolcalendar_enabled, image_btschoolcalendar_darkmode_enabled);
		}
	}

	public void Quit ()
	{
		Application.Quit();
	}

	public async Task CheckForUpdates ()
	{
		autoUpdateScreen.SetActive(true);
		txt_updateState.text = LanguageManager.SetText("Suche nach Updates", "Searching for Updates");

		try
		{
			// Returning here still runs the finally block, which hides the update screen.
			if (Application.isEditor) return;
			if (!ExceptionHandler.InternetAvailability()) return;

			using (var client = new WebClient())
			{
				string version = (await client.DownloadStringTaskAsync("https://raw.githubusercontent.com/QuaroLia/SchoolApp/Data/version.txt"));
				version = version.Trim();

				string[] appversion = Application.version.Split('.');
				string[] dataversion = version.Split('.');

				// Versions are compared part by part over their common length. The first larger
				// app part stops the check, and the first smaller one starts the update. App 1.2.3
				// against 1.3.0 updates at the second part; 1.4.0 against 1.3.9 stops there; 1.2
				// against 1.2.1 never updates, because the third part is not compared. A part that
				// is not a number throws into the catch.
				for (int i = 0; i < appversion.Length && i < dataversion.Length; i++)
				{
					if (int.Parse(appversion[i]) > int.Parse(dataversion[i])) break;
					if (int.Parse(appversion[i]) < int.Parse(dataversion[i]))
					{
						txt_updateState.text = LanguageManager.SetText("Installiere Updates", "Installing Updates");

						// A number from 1000 to 9999 gives the temporary desktop zip and folder
						// distinct names between attempts.
						int randomNumber = new System.Random().Next(1000, 10000);
						string currentApplicationPath = Path.GetDirectoryName(Application.dataPath);

						string sourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"SchoolAppBuild-{version}-zip{randomNumber}.zip");
						// The new build goes beside the current install: an install at C:/Apps/App
						// with version 1.3.0 goes to C:/Apps/SchoolApp-1.3.0.
						string destinationPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Application.dataPath)).FullName, $"SchoolApp-" + version);
						string copyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"SchoolAppBuild-{version}-folder{randomNumber}");
						File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "path.txt"), copyPath + "\n" + destinationPath);

						await client.DownloadFileTaskAsync("https://github.com/QuaroLia/SchoolApp/archive/refs/heads/Data.zip", sourcePath);
						ZipFile.ExtractToDirectory(sourcePath, copyPath);

						File.Delete(sourcePath);

						// The extracted SchoolApp-Data folder becomes the destination. The
						// non-recursive Directory.Delete then needs copyPath to be otherwise
						// empty.
						Directory.Move(Path.Combine(copyPath, "SchoolApp-Data"), destinationPath);
						Directory.Delete(copyPath);

						txt_updateState.text = LanguageManager.SetText("Kopiere Daten", "Copying files");

						// The marker tells the new build which old install folder AfterStart
						// should delete.
						File.Create(Path.Combine(destinationPath, "new.txt")).Close();
						File.WriteAllText(Path.Combine(destinationPath, "new.txt"), currentApplicationPath);
						// Calendar data and the settings folder are moved, not copied, so the old
						// install keeps none of them.
						if (File.Exists(Path.Combine(currentApplicationPath, @"SchoolCalendarData.json"))) File.Move(Path.Combine(currentApplicationPath, @"SchoolCalendarData.json"), Path.Combine(destinationPath, @"SchoolCalendarData.json"));
						if (Settings.Exist()) Directory.Move(AccountManager.FpSettings(), Path.Combine(destinationPath, @"SchoolApp_Data", "Settings"));

						string shortcutDesktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SchoolApp.lnk");

						if (File.Exists(shortcutDesktop)) File.Delete(shortcutDesktop);

						var shell = new WshShortcut.WshShell();
						var desktopShortcut = (WshShortcut.IWshShortcut) shell.CreateShortcut(shortcutDesktop);

						desktopShortcut.TargetPath = Path.Combine(destinationPath, "SchoolApp.exe");
						desktopShortcut.Description = "Quick link to SchoolApp to safe you some clicks";
						desktopShortcut.IconLocation = Path.Combine(destinationPath, "SchoolApp_Data", "ApplicationLogo.png");
						desktopShortcut.WorkingDirectory = destinationPath;
						desktopShortcut.Save();

						txt_updateState.text = LanguageManager.SetText("Starte neue Version", "Starting new version");
						// Starts the new build from its own folder and quits this one; the finally
						// block still runs on return.
						Process.Start(new ProcessStartInfo(Path.Combine(destinationPath, "SchoolApp.exe"))
						{
							WorkingDirectory = destinationPath,
						});
						Application.Quit();
						return;
					}
				}
			}
		} catch (Exception e)
		{
			// Logging opens the generic popup through ExceptionHandler's listener, and the next
			// call overwrites it with the update message. Outside the editor, each step sends a
			// report.
			ExceptionHandler.ThrowLogError(new ExceptionData() { exceptionMessage = e.Message, exceptionStackTrace = e.StackTrace });
			ExceptionHandler.ShowErrorScreen(
				new ExceptionData()
				{
				infoTitle = LanguageManager.SetText("Update fehlgeschlagen", "Updating failed"),
				infoMessage = LanguageManager.SetText("Überprüfe deine Internetverbindung oder kontaktiere Developer./n" + "Du kannst die neue Version auch manuell über unsere Website installieren.", "Check your connection to the internet or contact developers./n" + " You ccan also download the new version from our Website."),
				exceptionStackTrace = e.StackTrace,
				exceptionMessage = e.Message
				}
			);
			File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "test.txt"), e.StackTrace);
		} finally
		{
			autoUpdateScreen.SetActive(false);
		}
	}

	/// <summary>
	/// Deletes a folder tree depth first: files, then each subfolder recursively, then the
	/// now-empty folder. An exception at any level silently stops that level, leaving its remaining
	/// content in place; a null or missing path changes nothing.
	/// </summary>
	void DeleteFilesInFolder (string folderPath)
	{
		try
		{
			string[] files = Directory.GetFiles(folderPath);
			string[] subDirectories = Directory.GetDirectories(folderPath);

			foreach (string file in files)
			{
				File.Delete(file);
			}

			foreach (string subDirectory in subDirectories)
			{
				DeleteFilesInFolder(subDirectory);
			}

			Directory.Delete(folderPath);
		} catch (Exception _)
		{ }
	}
}
