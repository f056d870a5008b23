using UnityEngine;
using Xunit;

// Errors, the connection pop-up, the loading screen
public class ErrorTests
{
	[Fact]
	public void LoggedErrorShowsThePopUpAndIsReported ()
	{
		App app = new App(s => { }).Start();
		Debug.LogError("Kaputt 4711");
		// Settle runs the scene before the pop-up and the records are checked.
		app.scene.Settle();

		Assert.True(app.Shown("errorScreen"));
		Assert.Equal(("Ein unbekannter Fehler ist aufgetreten", "Details: Kaputt 4711"), (app.Text("txt_infoTitle"), app.Text("txt_exceptionMessage")));
		Assert.Contains("Kaputt 4711", App.Record("discord.jsonl"));
	}

	[Fact]
	public void WithoutInternetTheConnectionPopUpShows ()
	{
		App app = new App(s => { }).Start();
		app.Run("internet false", "vertretungsplanScreen.SetActive true", "VertretungsplanManager.LoadVertretungsplan false");

		Assert.Equal(("Verbindung fehlgeschlagen", "Du musst für diese Aktion mit dem Internet verbunden sein."), (app.Text("txt_infoTitle"), app.Text("txt_infoMessage")));
		Assert.False(app.Shown("loadingScreen"));
	}

	[Fact]
	public void UnreachableAddressShowsWebRequestFailed ()
	{
		App app = new App(s => { }).Start();
		app.Await(WebManager.GetString("https://unreachable.example/"));
		Assert.Null(app.User());
		app.scene.Settle();

		Assert.True(app.Shown("errorScreen"));
		Assert.Equal("WebRequest fehlgeschalgen", app.Text("txt_infoTitle"));
		Assert.Contains("unreachable.example", App.Record("discord.jsonl"));
	}

	[Fact]
	public void LoadingScreenShowsDuringARequestAndErrorReportsArePosted ()
	{
		App app = new App(s => { }).Register().Start();
		var request = WebManager.GetUserRequest();
		// This is checked before Await runs the scene, so the loading screen must already be up
		// while the request is still pending.
		Assert.True(app.Shown("loadingScreen"));
		app.Await(request);
		Assert.False(app.Shown("loadingScreen"));

		var post = WebManager.PostErrorReport(new ExceptionData());
		app.scene.WaitFor(() => post.IsCompleted);
		Assert.Contains("testSample", App.Record("exceptions.txt"));
		Assert.Contains("true<br>Report received", app.log);
	}
}
