using System;
using System.IO;
using System.Runtime.CompilerServices;
using TorvaTec.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaTec.Tests
{
	// Plays the game through the example's scene and commands, from a fresh scene and save folder,
	// with src/ as working directory.
	public abstract class Play
	{
		protected readonly string m_saveFolder;

		/// <summary>
		/// Every test gets its own save folder and the same working directory, so no save carries
		/// over from one test to another.
		/// </summary>
		protected Play()
		{
			// CallerFilePath gives this source file's path at compile time; scene and commands
			// resolve paths from src/.
			Directory.SetCurrentDirectory(Path.Combine(TestsFolder(), "..", "src"));
			m_saveFolder = Path.Combine(Path.GetTempPath(), "TorvaTecTest", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_saveFolder);
		}

		private static string TestsFolder([CallerFilePath] string _file = "")
		{
			return Path.GetDirectoryName(_file);
		}

		protected void Start(bool _debug = true)
		{
			Scene.Build(m_saveFolder, _debug);
		}

		protected void Run(params string[] _lines)
		{
			foreach (string line in _lines)
			{
				Commands.Run(line);
			}
		}
	}
}
