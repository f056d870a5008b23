/*
 * The tests cover three kinds of start: with no saved settings, through sign-up, and with saved
 * settings for a registered user.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AccountManager;

// First start, sign-up, later start
public class StartTests
{
	[Fact]
	public void FirstStartShowsTheWelcomeScreenInAWindow ()
	{
		// There is no callback, so no settings are saved and the app treats this as a first start.
		App app = new App().Start();

		Assert.True(app.Shown("welcomeScreen"));
		Assert.False(app.Shown("mainMenuScreen"));
		Assert.Equal((960, 540, false), (Screen.width, Screen.height, Screen.fullScreen));
	}

	[Fact]
	public void SignUpRefusesAnEmptyNameThenSavesRegistersAndAnnounces ()
	{
		App app = new App().Start().Run("AccountManager.SignUp");
		Assert.Equal("Benutzername zu kurz", app.Text("txt_WelcomeDescription"));
		// A refused sign-up must not leave saved settings behind.
		Assert.False(Settings.Exist());

		app.Run("type IF_WelcomeUsername Max", "AccountManager.SignUp");

		Settings saved = Settings.Get();
		Assert.Equal("Max", saved.userdata.username);
		// signedUp is stored as a parseable date and time that falls on the sign-up day.
		Assert.Equal(DateTime.Today, DateTime.Parse(saved.identity.signedUp).Date);
		Assert.True(app.Shown("mainMenuScreen") && !app.Shown("welcomeScreen"));
		Assert.Equal("Max", app.Text("txt_username"));
		Assert.Equal("Max", app.User().username);
		Assert.Contains(saved.identity.id, App.Record("discord.jsonl"));
	}

	/// <summary>
	/// Each permission level enables one more menu button: basic enables neither, school the
	/// Vertretungsplan, and klasse the school calendar as well.
	/// </summary>
	[Theory]
	[InlineData(PermissionState.basic, false, false)]
	[InlineData(PermissionState.school, true, false)]
	[InlineData(PermissionState.klasse, true, true)]
	public void LaterStartLoadsTheSettingsAndSetsTheMenuByPermission (PermissionState permission, bool vertretungsplan, bool schoolcalendar)
	{
		App app = new App(s =>
		{
			s.userdata.permissionState = permission;
			s.userdata.fullScreen = true;
			s.userdata.language = Languages.english;
			s.schoolCalendar.maxDays = 7;
			s.vertretungsplan.fullVersion = true;
		}).Register().Start();

		Assert.Equal(vertretungsplan, app.Object("bt_vertretungsplan").GetComponent<Button>().enabled);
		Assert.Equal(schoolcalendar, app.Object("bt_schoolcalendar").GetComponent<Button>().enabled);
		Assert.Equal("Erika", app.Text("txt_username"));
		Assert.Equal("Hello!", app.Text("texts[0]"));
		Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
		Assert.True(app.Shown("txt_datetime") && app.Shown("exitButton"));
		Assert.Contains(DateTime.Today.ToLongDateString(), app.Text("txt_datetime"));
		Assert.Equal(7, app.Object("slider_maxDays").GetComponent<Slider>().value);
		Assert.True(app.Object("toggle_fullVersion").GetComponent<Toggle>().isOn);
		RequestedUserData user = app.User();
		Assert.Equal(WebManager.GetOperatingSystem(), user.os);
		// Register stored lastonline as x, so any other value shows that the start sent a new one.
		Assert.NotEqual("x", user.lastonline);
	}
}
