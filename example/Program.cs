using System;
using System.IO;
using UnityEngine;

// Starts SchoolApp and reads commands, one a line, until `quit` or the end of input.
public static class Program
{
	public static void Main (string[] args)
	{
		var scene = new Scene(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SchoolApp_Data"));
		Console.WriteLine(scene.Print());
		string line;
		while (!Host.quitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim().Length == 0) continue;
			Console.WriteLine("> " + line);
			scene.Run(line);
			if (!Host.quitRequested) Console.WriteLine(scene.Print());
		}
		if (!Host.quitRequested) scene.Run("quit");
	}
}
