/*
 * Runs real requests through WebManager with only the statics that MainManager.Awake would
 * normally set. The constructor stands those statics up again for each test, with a fresh random
 * identity and bare UI objects for the loading and error handlers. Await drives host frames until
 * a request task finishes. The tests cover user creation and change, failure reporting to a
 * webhook record, and served password hashes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;
using static WebManager;

// the outside servers, through WebManager and HttpRequest, with only the statics MainManager.Awake sets
public class WebManagerTests
{
	public WebManagerTests ()
	{
		Host.Start();
		Application.dataPath = "/nowhere/SchoolApp_Data";
		AccountManager.settings = new AccountManager.Settings();
		// The "N" format gives 32 hex digits without hyphens, so each test registers a user id the
		// server has not seen before.
		AccountManager.settings.identity.id = Guid.NewGuid().ToString("N");
		AccountManager.settings.identity.signedUp = DateTime.Now.ToString();
		AccountManager.settings.userdata.username = "Lena";
		LoadingHandler.loadingScreen = new GameObject("loadingScreen");
		ExceptionHandler.errorScreen = new GameObject("errorScreen");
		ExceptionHandler.txt_infoTitle = new GameObject("txt_infoTitle", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		ExceptionHandler.txt_infoMessage = new GameObject("txt_infoMessage", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		ExceptionHandler.txt_exceptionMessage = new GameObject("txt_exceptionMessage", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
	}

	/// <summary>
	/// Polls with Host.Frame instead of blocking on Result, so frame-driven request work keeps
	/// moving until the task completes.
	/// </summary>
	static T Await<T> (Task<T> task)
	{
		while (!task.IsCompleted) Host.Frame();
		return task.Result;
	}

	[Fact]
	public void AddedUserIsReadBackAndModified ()
	{
		Assert.True(Await(AddUserRequest()).requestSuccess);
		RequestedUserData user = Await(GetUserRequest()).requestedUserData;
		Assert.Equal(("Lena", 0, AccountManager.settings.identity.signedUp, GetOperatingSystem()), (user.username, user.permission, user.signedup, user.os));

		// Both fields change in one request, and the permission is passed as a string.
		Await(ModifyUserRequest(false, false, new ModifyUserRequestParameter(ModifyUserRequestParameterName.username, "Lea"), new ModifyUserRequestParameter(ModifyUserRequestParameterName.permission, "2")));

		user = Await(GetUserRequest()).requestedUserData;
		Assert.Equal(("Lea", 2), (user.username, user.permission));
	}

	[Fact]
	public void AnswerFalseIsReportedToTheWebhook ()
	{
		// No AddUserRequest comes first, so the server does not know the id and answers false.
		HttpRequest answer = Await(ModifyUserRequest(false, false, new ModifyUserRequestParameter(ModifyUserRequestParameterName.username, "Ghost")));

		Assert.False(answer.requestSuccess);
		// The second element of the response array carries the server's error text.
		Assert.Equal("Unknown id: " + AccountManager.settings.identity.id, answer.requestResponseAsStringArray[1]);
		// The webhook report arrives asynchronously, so frames run until the record contains the
		// id, for at most 30 seconds.
		for (var wait = Stopwatch.StartNew(); !App.Record("discord.jsonl").Contains(AccountManager.settings.identity.id) && wait.Elapsed.TotalSeconds < 30;) Host.Frame();
		Assert.Contains("Web Request Error", App.Record("discord.jsonl"));
		Assert.Contains(AccountManager.settings.identity.id, App.Record("discord.jsonl"));
	}

	[Fact]
	public void PasswordHashIsServedWhole ()
	{
		// Comparing the whole string checks that the served hash is complete.
		Assert.Equal(Password.EncodeSha256("vertretung"), Await(GetString(Password.UrlVertretungsplan)).result);
		Assert.Equal(Password.EncodeSha256("klasse10b"), Await(GetString(Password.UrlSchoolCalendar)).result);
	}
}
