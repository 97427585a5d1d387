using System;
using System.Collections.Generic;
using System.IO;

namespace TorvaTec.Example
{
	// The start: does Unity's part for the game (the scene, its frames and input) and reads the player's
	// commands, one a line, from a file or standard input. Runs with src/ as working directory.
	public static class Program
	{
		public static int Main(string[] _args)
		{
			bool debug = false;
			var files = new List<string>();
			foreach (string arg in _args)
			{
				if (arg == "--debug")
				{
					debug = true;
				}
				else
				{
					files.Add(arg);
				}
			}
			if (files.Count < 1 || files.Count > 2)
			{
				Console.Error.WriteLine("usage (in src/): dotnet run --project ../example -- [--debug] SAVEDIR [COMMANDFILE]");
				return 1;
			}

			string saveFolder = Path.GetFullPath(files[0]);
			Directory.CreateDirectory(saveFolder);
			Scene.Build(saveFolder, debug);

			TextReader input = files.Count > 1 ? File.OpenText(files[1]) : Console.In;
			string line;
			while (!Commands.Finished && (line = input.ReadLine()) != null)
			{
				if (line.Trim().Length > 0)
				{
					Console.WriteLine("> " + line.Trim());
				}
				Commands.Run(line);
			}
			Commands.Quit();
			return 0;
		}
	}
}
