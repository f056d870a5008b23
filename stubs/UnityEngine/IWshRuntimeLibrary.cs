// Stand-in for the Windows Script Host's shortcuts: Save() writes a small text file at the shortcut's path.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string Description { get; set; }
		string IconLocation { get; set; }
		string WorkingDirectory { get; set; }
		int WindowStyle { get; set; }
		void Save ();
	}

	public class WshShell
	{
		public object CreateShortcut (string pathLink) => new Shortcut(pathLink);

		class Shortcut : IWshShortcut
		{
			readonly string path;
			public string TargetPath { get; set; }
			public string Description { get; set; }
			public string IconLocation { get; set; }
			public string WorkingDirectory { get; set; }
			public int WindowStyle { get; set; } = 1;

			public Shortcut (string path) => this.path = path;

			/// <summary>
			/// Where the Windows Script Host writes a binary shell link, these lines can only be
			/// read back as text.
			/// </summary>
			public void Save () => File.WriteAllText(path, $"TargetPath={TargetPath}\nDescription={Description}\nIconLocation={IconLocation}\nWorkingDirectory={WorkingDirectory}\nWindowStyle={WindowStyle}\n");
		}
	}
}
