using System.IO;
using UnityEngine;
using Xunit;
using static AccountManager;

// The settings screen
public class SettingsTests
{
	static App Open () => new App(s => { }).Register().Start().Run("settingsScreen.SetActive true", "SettingsManager.SetUpSettingsScreen");

	[Fact]
	public void EachHandlerSavesItsSetting ()
	{
		App app = Open().Run("SettingsManager.SaveUsername Moritz", "SettingsManager.SaveKlasse 10b", "SettingsManager.SaveShowToday true",
			"SettingsManager.SaveShowYesterday true", "SettingsManager.SaveCompactMode true", "SettingsManager.SaveMaxDays 6.6",
			"SettingsManager.SaveMaxEvents 3.2", "SettingsManager.SaveRefreshTime 15", "SettingsManager.SaveFullVersion true",
			"SettingsManager.SaveFullScreen true", "SettingsManager.OpenSubScreen 2");

		Settings saved = Settings.Get();
		Assert.Equal(("Moritz", "10b", true, true, true), (saved.userdata.username, saved.userdata.klasse, saved.schoolCalendar.showToday, saved.schoolCalendar.showYesterday, saved.schoolCalendar.compactMode));
		// Slider values are rounded to the nearest whole number, so 6.6 is stored as 7 and 3.2 as
		// 3.
		Assert.Equal((7, 3, 15, true, true), (saved.schoolCalendar.maxDays, saved.schoolCalendar.maxEvents, saved.schoolCalendar.calendarRefreshTimeSpan, saved.vertretungsplan.fullVersion, saved.userdata.fullScreen));
		// Full screen switches to 1920 by 1080, whereas a first start runs in a 960 by 540 window.
		Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
		Assert.Equal("Moritz", app.User().username);
		Assert.True(app.Shown("subScreens[2]") && !app.Shown("subScreens[0]"));

		// With no argument the name is empty, so it is refused and the saved name stays as it was.
		app.Run("SettingsManager.SaveUsername");
		Assert.Equal("Benutzername zu kurz", app.Text("txt_username_description"));
		Assert.Equal("Moritz", Settings.Get().userdata.username);

		app.Run("SettingsManager.SaveAutostart true");
		// On Linux the backslash is part of the file name, so the shortcut lands in the working
		// directory and has to be deleted at the end.
		Assert.Contains("TargetPath=" + app.install + "/SchoolApp.exe", File.ReadAllText("\\SchoolApp.lnk"));
		Assert.True(Settings.Get().userdata.autoStart);
		File.Delete("\\SchoolApp.lnk");
	}

	[Fact]
	public void DarkAndEnglishApplyThroughLoadSettingsAndSwitchBack ()
	{
		// Mode 1 is dark and language 1 is English, and MainManager.LoadSettings applies both to
		// the screen.
		App app = Open().Run("SettingsManager.SetAppearanceMode 1", "SettingsManager.SetLanguage 1", "MainManager.LoadSettings");

		Assert.Equal(AppearanceMode.dark, AppearanceManager.selectedAppearanceMode);
		Assert.Equal(Color.black, app.Object("Background").GetComponent<UnityEngine.UI.Image>().color);
		Assert.Equal(Color.white, app.Object("txt_username").GetComponent<TMPro.TMP_Text>().color);
		Assert.Equal("image_btcalculator_darkmode_enabled", app.Object("bt_calculator").GetComponent<UnityEngine.UI.Image>().sprite.name);
		Assert.Equal(("Settings", "Hello!", "Access to general features of SchoolApp"), (app.Text("txt_settingsTitle"), app.Text("texts[0]"), LanguageManager.SetText("Zugriff auf allgemeine Funktionen der App", "Access to general features of SchoolApp")));

		// Mode 0 and language 0 go back to light and German, and the colours, the sprite and the
		// texts follow.
		app.Run("SettingsManager.SetAppearanceMode 0", "SettingsManager.SetLanguage 0", "MainManager.LoadSettings");

		Assert.Equal(Color.white, app.Object("Background").GetComponent<UnityEngine.UI.Image>().color);
		Assert.Equal(Color.black, app.Object("txt_username").GetComponent<TMPro.TMP_Text>().color);
		Assert.Equal("image_btcalculator_enabled", app.Object("bt_calculator").GetComponent<UnityEngine.UI.Image>().sprite.name);
		Assert.Equal(("Einstellungen", "Hallo!"), (app.Text("txt_settingsTitle"), app.Text("texts[0]")));
	}

	[Fact]
	public void SchoolNeedsTheRightPassword ()
	{
		App app = Open().Run("SettingsManager.OpenSubScreen 3", "SettingsManager.SetPermissionsState 1", "type IF_Password falsch", "SettingsManager.SavePermissionsState");
		Assert.Equal("Falsches Passwort", app.Text("txt_Error"));
		// A wrong password turns the save button red and keeps the basic level.
		Assert.Equal(new Color(1, 0, 0), app.Object("Image_btSavePerms").GetComponent<UnityEngine.UI.Image>().color);
		Assert.Equal(PermissionState.basic, Settings.Get().userdata.permissionState);

		app.Run("type IF_Password vertretung", "SettingsManager.SavePermissionsState", "MainManager.LoadSettings");

		Assert.Equal(PermissionState.school, Settings.Get().userdata.permissionState);
		Assert.Equal(1, app.User().permission);
		Assert.True(app.Object("txt_Success").GetComponent<TMPro.TMP_Text>().enabled);
		Assert.True(app.Object("bt_vertretungsplan").GetComponent<UnityEngine.UI.Button>().enabled);

		// Return in the password field saves just as the save button does, and a successful save
		// clears the earlier error text.
		app.Run("SettingsManager.SetPermissionsState 2", "type IF_Password klasse10b", "key Return");
		Assert.Equal(("", PermissionState.klasse), (app.Text("txt_Error"), Settings.Get().userdata.permissionState));
	}

	[Fact]
	public void EnterSavesKlasseALowerLevelNeedsNoPasswordAndAdvancedInformationIsShown ()
	{
		// Starting at the school level shows that Return raises it to klasse, which is stored as
		// permission 2.
		App app = new App(s => s.userdata.permissionState = PermissionState.school).Register().Start()
			.Run("settingsScreen.SetActive true", "SettingsManager.SetUpSettingsScreen", "SettingsManager.OpenSubScreen 3", "SettingsManager.SetPermissionsState 2", "type IF_Password klasse10b", "key Return");
		Assert.Equal(PermissionState.klasse, Settings.Get().userdata.permissionState);
		Assert.Equal(2, app.User().permission);

		// Going down to basic hides the password field and needs no password.
		app.Run("SettingsManager.SetPermissionsState 0");
		Assert.False(app.Shown("IF_Password"));
		app.Run("SettingsManager.SavePermissionsState");
		Assert.Equal(PermissionState.basic, Settings.Get().userdata.permissionState);
		// Return pressed after switching to sub-screen 0 is expected to save nothing, so the level
		// stays basic despite the right password.
		app.Run("SettingsManager.SetPermissionsState 1", "type IF_Password vertretung", "SettingsManager.OpenSubScreen 0", "key Return");
		Assert.Equal(PermissionState.basic, Settings.Get().userdata.permissionState);

		string Field (string name) => app.Object(name).GetComponent<TMPro.TMP_InputField>().text;
		Assert.Equal((app.id, "v1.0.0"), (Field("txt_Id"), Field("txt_Version")));
		Assert.Contains(System.Environment.OSVersion.VersionString, Field("txt_OS"));
		// The connection field holds a whole number of milliseconds, a line break and then Low.
		Assert.Matches(@"^\d+ms\nLow$", Field("txt_Connection"));
	}
}
