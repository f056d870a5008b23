/*
 * Tests the substitution-plan screen against a served plan XML file for the next school day.
 * ServeTomorrow builds that file from a title and row markup and serves it under the URL the app
 * requests. Rows reads back the class cells of the rows currently shown. Loads run through app
 * commands with a boolean argument: false keeps a plan already on screen, and true replaces it.
 * The saved class filters the rows, and the full-version setting shows every class.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Tomorrow's plan
public class VertretungsplanTests
{
	static IDisposable ServeTomorrow (string title, string rows)
	{
		// DayOfWeek runs from Sunday = 0 to Saturday = 6, so a Saturday or Sunday tomorrow maps to
		// the Monday file. For example, on a Friday tomorrow is 6, which gives "Mo".
		string tag = new[] { "Mo", "Mo", "Di", "Mi", "Do", "Fr", "Mo" }[(int)DateTime.Today.AddDays(1).DayOfWeek];
		// The footer lines are later expected joined, each followed by a newline.
		string plan = $"<vp><kopf><titel>{title}</titel></kopf><haupt>{rows}</haupt><fuss><fusszeile>Aufsicht: Frau Lehmann</fusszeile><fusszeile>Hof gesperrt</fusszeile></fuss></vp>";
		return App.Serve($"cms.sachsen.schule/fileadmin/_special/gruppen/837/Vertretungsplan/p{tag}.xml", Encoding.UTF8.GetBytes(plan));
	}

	/// <summary>
	/// The 7a row leaves subject, teacher and room empty, and the screen shows "----" for the empty
	/// teacher.
	/// </summary>
	const string rows = "<aktion><klasse>7a</klasse><stunde>2</stunde><fach></fach><lehrer></lehrer><raum></raum><info>fällt aus</info></aktion><aktion><klasse>10b</klasse><stunde>4</stunde><fach>De</fach><lehrer>Kurz</lehrer><raum>12</raum><info>Raumwechsel</info></aktion>";

	/// <summary>
	/// FindObjectsOfTypeAll also returns inactive objects, so the activeInHierarchy filter keeps
	/// only the rows that are visible.
	/// </summary>
	static string[] Rows () => Resources.FindObjectsOfTypeAll<Transform>().Where(t => t.name == "Klasse" && t.gameObject.activeInHierarchy).Select(t => t.GetComponent<TMPro.TMP_Text>().text).ToArray();

	[Fact]
	public void ShowsTheClassRowsOfTomorrowAndKeepsThemUntilReloaded ()
	{
		App app = new App(s => s.userdata.klasse = "7a").Register().Start();
		using (ServeTomorrow("Plan A", rows))
		{
			app.Run("vertretungsplanScreen.SetActive true", "VertretungsplanManager.LoadVertretungsplan false");
		}
		Assert.Equal("7a - Plan A", app.Text("txt_VetretungsplanSpecification"));
		Assert.Equal(new[] { "7a" }, Rows());
		Assert.Equal(("----", "fällt aus"), (app.Text("Lehrer"), app.Text("Info")));
		Assert.Equal("Aufsicht: Frau Lehmann\nHof gesperrt\n", app.Text("txt_vertretungsplan_informationen(Clone)"));
		Assert.False(app.Shown("mainMenuScreen") || app.Shown("loadingScreen"));

		using (ServeTomorrow("Plan B", ""))
		{
			// With false the plan already on screen stays, and only true picks up Plan B.
			app.Run("VertretungsplanManager.LoadVertretungsplan false");
			Assert.Equal("7a - Plan A", app.Text("txt_VetretungsplanSpecification"));
			app.Run("VertretungsplanManager.LoadVertretungsplan true");
			Assert.Equal("7a - Plan B", app.Text("txt_VetretungsplanSpecification"));
			// A plan with no rows shows no class cells, only the "no changes" label.
			Assert.Empty(Rows());
			Assert.Equal("Keine Änderungen", app.Text("txt_vertretungsplan_keineänderungen(Clone)"));
		}

		using (ServeTomorrow("Plan C", rows))
		{
			app.Run("SettingsManager.SaveKlasse 10b", "VertretungsplanManager.LoadVertretungsplan false");
			Assert.Equal(new[] { "10b" }, Rows());
			// In the full version the title has no class prefix and rows of every class appear.
			app.Run("SettingsManager.SaveFullVersion true", "VertretungsplanManager.LoadVertretungsplan true");
			Assert.Equal("Plan C", app.Text("txt_VetretungsplanSpecification"));
			Assert.Equal(new[] { "7a", "10b" }, Rows());
		}
	}

	[Fact]
	public void AWeekdayLoadsAndOpensItsOwnPlan ()
	{
		App app = new App(s => { }).Register().Start().Run("vertretungsplanScreen.SetActive true");
		VertretungsplanManager manager = app.scene.Script<VertretungsplanManager>();
		var load = manager.SetVertretungsPlan(VertretungsplanManager.Wochentage.montag, "10b");
		app.scene.WaitFor(() => load.IsCompleted);

		Assert.Equal("10b - Montag", app.Text("txt_VetretungsplanSpecification"));
		Assert.Equal(new[] { "10b" }, Rows());
		// Opening a weekday in the browser throws here, and its message shows that Monday maps to
		// the pMo.xml file.
		Assert.Contains("/pMo.xml'", Assert.ThrowsAny<Exception>(() => manager.OpenVertretungsplanInWebMethod(VertretungsplanManager.Wochentage.montag)).Message);
	}
}
