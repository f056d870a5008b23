using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

// The auto-update, and the start after it
public class UpdateTests
{
	const string version = "raw.githubusercontent.com/QuaroLia/SchoolApp/Data/version.txt";

	static byte[] Zip ()
	{
		var zip = new MemoryStream();
		using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
		{
			ZipArchiveEntry exe = archive.CreateEntry("SchoolApp-Data/SchoolApp.exe");
			// This puts Unix mode 100755, a regular file with rwxr-xr-x, into the upper 16 bits of
			// the entry's attributes, so the extracted script can run; 100755 in octal is 33261.
			exe.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
			using (var writer = new StreamWriter(exe.Open())) writer.Write("#!/bin/sh\ntouch started\n");
			archive.CreateEntry("SchoolApp-Data/SchoolApp_Data/");
		}
		// Disposing the archive first writes its central directory into the stream, and leaveOpen
		// keeps that stream open afterwards.
		return zip.ToArray();
	}

	[Fact]
	public void NewerVersionIsInstalledBesideAndStarted ()
	{
		App app = new App(s => { });
		// The temporary folder above the install serves as the home folder, so the Desktop files
		// and the new install land beside the test's own install.
		string home = Path.GetDirectoryName(app.install), before = Environment.GetEnvironmentVariable("HOME");
		Directory.CreateDirectory(Path.Combine(home, "Desktop"));
		File.WriteAllText(app.install + "/SchoolCalendarData.json", "{}");
		Environment.SetEnvironmentVariable("HOME", home);
		try
		{
			using (App.Serve(version, Encoding.UTF8.GetBytes("1.0.1\n")))
			using (App.Serve("github.com/QuaroLia/SchoolApp/archive/refs/heads/Data.zip", Zip()))
			{
				app.Start();
			}
		} finally
		{
			// HOME is restored even if Start throws, so later tests see the real home folder.
			Environment.SetEnvironmentVariable("HOME", before);
		}

		string installed = Path.Combine(home, "SchoolApp-1.0.1");
		Assert.True(Host.quitRequested);
		Assert.True(File.Exists(Path.Combine(installed, "SchoolApp_Data/Settings/userdata.json")));
		Assert.False(Directory.Exists(app.DataPath + "/Settings"));
		Assert.Equal(app.install, File.ReadAllText(Path.Combine(installed, "new.txt")));
		Assert.True(File.Exists(Path.Combine(installed, "SchoolCalendarData.json")) && File.Exists(Path.Combine(home, "Desktop/path.txt")));
		Assert.Contains("TargetPath=" + installed + "/SchoolApp.exe", File.ReadAllText(Path.Combine(home, "Desktop/SchoolApp.lnk")));
		// The script creates started in its working folder, so finding the file there shows it was
		// launched from the new install.
		Assert.True(app.scene.WaitFor(() => File.Exists(Path.Combine(installed, "started")), 30));
	}

	[Theory]
	[InlineData("1.0.0")]
	[InlineData("0.9.5")]
	[InlineData("1")]
	public void SameOrOlderVersionOnlyClosesTheUpdateScreen (string served)
	{
		App app = new App();
		using (App.Serve(version, Encoding.UTF8.GetBytes(served))) app.Start();

		Assert.False(app.Shown("autoUpdateScreen") || app.Shown("errorScreen") || Host.quitRequested);
		// Only the install's own folder exists in the parent, so nothing was installed beside it.
		Assert.Single(Directory.GetDirectories(Path.GetDirectoryName(app.install)));
	}

	[Fact]
	public void MissingVersionFileEndsInUpdatingFailed ()
	{
		App app = new App();
		using (App.Serve(version, null)) app.Start();

		Assert.True(app.Shown("errorScreen"));
		Assert.Equal("Update fehlgeschlagen", app.Text("txt_infoTitle"));
		Assert.False(app.Shown("autoUpdateScreen"));
	}

	[Fact]
	public void StartAfterAnUpdateDeletesTheOldInstall ()
	{
		App app = new App(), old = new App();
		File.WriteAllText(app.install + "/new.txt", old.install);
		// Both new.txt and the working-directory shortcut name the old install that this start is
		// expected to remove.
		File.WriteAllText("\\SchoolApp.lnk", old.install);
		app.Start();

		Assert.False(Directory.Exists(old.install));
		Assert.False(File.Exists(app.install + "/new.txt") || File.Exists("\\SchoolApp.lnk"));
		Assert.False(app.Shown("autoUpdateScreen"));
	}
}
