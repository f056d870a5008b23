using UnityEngine;
using Xunit;

// Credits, tooltips, zoom, animations, PDFs, quitting
public class UiTests
{
	[Fact]
	public void CreditsShowThePrivacyStatementAndOpenTheLinks ()
	{
		App app = new App(s => { }).Start().Run("CreditsManager.OpenCreditsUnity", "CreditsManager.ContactDeveloper ElviLix");

		string text = app.Text("txt_credits");
		Assert.StartsWith("<b><smallcaps><size=50>Datenschutzerklärung</b></smallcaps></size>", text);
		Assert.Contains("<b><cspace=-2><size=28>Wozu</b></cspace></size>", text);
		Assert.Contains("<smallcaps>ID</smallcaps>", text);
		Assert.Contains("<uppercase>", text);
		Assert.Equal("SchoolApp v1.0.0 (LinuxPlayer)", app.Text("txt_Credits_Replacements[0]"));
		// Opening a link shows up only as a logged message that names the address in quotes.
		Assert.Contains(app.log, l => l.Contains("'https://unity.com/'"));
		Assert.Contains(app.log, l => l.Contains("'discord://discord.com/users/200000000000000001'"));
	}

	[Fact]
	public void AvailableSoonTooltipStaysWhileHovered ()
	{
		App app = new App(s => { }).Start().Run("hover bt_calculator");

		Assert.Equal("Bald verfügbar", app.Text("txt_description"));
		// The tooltip is a clone of descriptionScreen, placed under the Canvas.
		Assert.Equal("Canvas", app.Object("descriptionScreen(Clone)").transform.parent.name);

		app.Run("hover Background");
		// FindObjectsOfTypeAll also lists inactive objects, so this waits until the clone is
		// removed, not merely hidden. The result of WaitFor is asserted, so the test fails if the
		// clone stays.
		Assert.True(app.scene.WaitFor(() => !System.Array.Exists(Resources.FindObjectsOfTypeAll<Transform>(), t => t.name == "descriptionScreen(Clone)")));
	}

	[Fact]
	public void ZoomIsClampedAndAnimationsFollowTheirCalls ()
	{
		App app = new App(s => { }).Start().Run("scroll DatenschutzerklärungScreen 3");
		// Each scroll step adds 0.1 to the scale, starting from 1, so 3 steps give 1.3; the
		// comparison uses three decimal places.
		Assert.Equal(1.3f, app.Object("DatenschutzerklärungScreen").transform.localScale.x, 3);
		app.Run("scroll DatenschutzerklärungScreen 1000");
		// The scale is clamped to the range 1 to 10 in both directions.
		Assert.Equal(10, app.Object("DatenschutzerklärungScreen").transform.localScale.x);
		app.Run("scroll DatenschutzerklärungScreen -1000");
		Assert.Equal(1, app.Object("DatenschutzerklärungScreen").transform.localScale.x);

		app.Run("UiAnimationManager.ToggleFullscren_SwitchOn Switch_Fullscreen");
		Assert.True(app.Object("Switch_Fullscreen").GetComponent<Animator>().GetBool("on"));
		app.Run("UiAnimationManager.ToggleFullscren_SwitchOn Switch_Fullscreen");
		Assert.False(app.Object("Switch_Fullscreen").GetComponent<Animator>().GetBool("on"));

		Animator scroll = app.Run("UiAnimationManager.PlayCreditsScreenScroll CreditsScroll").Object("CreditsScroll").GetComponent<Animator>();
		Assert.Equal(("Scroll", 1f), (scroll.state, scroll.speed));
		app.Run("key Space");
		Assert.Equal(100, scroll.speed);
	}

	[Fact]
	public void PdfOpensFromTheDataFolderAndQuitSendsLastOnline ()
	{
		App app = new App(s => { }).Register().Start().Run("PDFManager.showPDF 1");
		// PDF 1 is opened as a path inside the data folder, where the file was copied along with
		// the install.
		Assert.Contains("OpenURL " + app.DataPath + "/PDF/LineareFunktionen.pdf", app.log);
		Assert.True(System.IO.File.Exists(app.DataPath + "/PDF/LineareFunktionen.pdf"));

		// Setting lastonline to x first means that a changed value can only have come from Quit.
		app.Await(WebManager.ModifyUserRequest(false, false, new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.lastonline, "x")));
		app.Run("MainManager.Quit");
		Assert.True(Host.quitRequested);
		Assert.NotEqual("x", app.User().lastonline);
	}
}
