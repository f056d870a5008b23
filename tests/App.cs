using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh install of SchoolApp in a temporary folder, started through the example's scene; and the server stand-in's folders.</summary>
public class App
{
	public static readonly string Www = Environment.GetEnvironmentVariable("SCHOOLAPP_WWW");
	public static readonly string Records = Environment.GetEnvironmentVariable("SCHOOLAPP_RECORDS");
	public readonly string install = Path.Combine(Path.GetTempPath(), "SchoolAppTest-" + Guid.NewGuid().ToString("N"), "SchoolApp");
	public string DataPath => install + "/SchoolApp_Data";
	public Scene scene;
	public string id;
	public readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();

	public App (Action<AccountManager.Settings> saved = null)
	{
		CopyFolder(Path.Combine(AppContext.BaseDirectory, "SchoolApp_Data"), DataPath);
		if (saved != null)
		{
			Application.dataPath = DataPath;
			AccountManager.settings = new AccountManager.Settings();
			AccountManager.settings.identity.id = id = Guid.NewGuid().ToString("N");
			AccountManager.settings.userdata.username = "Erika";
			saved(AccountManager.settings);
			foreach (AccountManager.Settings.Type type in Enum.GetValues(typeof(AccountManager.Settings.Type))) AccountManager.Settings.Save(type);
		}
	}

	public App Start ()
	{
		scene = new Scene(DataPath);
		Application.logMessageReceived += (condition, stackTrace, type) => log.Add(condition);
		return this;
	}

	/// <summary>Adds the saved user on the server stand-in, as an earlier sign-up did.</summary>
	public App Register ()
	{
		using var client = new System.Net.Http.HttpClient();
		client.GetStringAsync($"https://homepage.example/Request/ModifyUser.php?method=addUser&id={id}&signedup=x&lastonline=x&username=Erika&permission=0&os=x").Wait();
		return this;
	}

	public T Await<T> (System.Threading.Tasks.Task<T> task)
	{
		// The scene is run until the task is complete, so Result returns at once, or throws if the
		// task failed.
		scene.WaitFor(() => task.IsCompleted);
		return task.Result;
	}

	public RequestedUserData User () => Await(WebManager.GetUserRequest()).requestedUserData;

	public App Run (params string[] commands)
	{
		foreach (string command in commands) scene.Run(command);
		return this;
	}

	public GameObject Object (string name) => scene.Find(name);
	public string Text (string name) => Object(name).GetComponent<TMPro.TMP_Text>().text;
	public bool Shown (string name) => Object(name).activeInHierarchy;

	public static string Record (string file) => File.Exists(Path.Combine(Records, file)) ? File.ReadAllText(Path.Combine(Records, file)) : string.Empty;

	/// <summary>Serves the content at that path of the served folder (null: none) until disposed.</summary>
	public static IDisposable Serve (string path, byte[] content)
	{
		string file = Path.Combine(Www, path);
		// When nothing was there, before is null and Dispose deletes the file again. For example,
		// Serve(version, "1.0.1") on an empty folder leaves no version file behind.
		byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
		Write(file, content);
		return new Served(() => Write(file, before));
	}

	static void Write (string file, byte[] content)
	{
		// The folder is created even when the file is being deleted, because File.Delete throws
		// when the folder is missing.
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		if (content == null) File.Delete(file);
		else File.WriteAllBytes(file, content);
	}

	class Served : IDisposable
	{
		readonly Action restore;
		public Served (Action restore) => this.restore = restore;
		public void Dispose () => restore();
	}

	public static void CopyFolder (string from, string to)
	{
		// Only files are listed, so empty folders are not copied. File.Copy throws on an existing
		// target, which the freshly named install folder never has.
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
	}
}
