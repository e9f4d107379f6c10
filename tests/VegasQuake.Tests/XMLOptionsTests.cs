/*
 * Checks XMLOptions on a path with no file yet, and on a file written beforehand with a
 * declaration, a comment and an option nested two levels below the root.
 */
using System.IO;
using Xunit;

namespace VegasQuake.Tests
{
	public class XMLOptionsTests
	{
		[Fact]
		public void SavesReplacesAndLoadsFieldsWithDefaultsForWhatIsMissing()
		{
			XMLOptions.XMLOptions options = new XMLOptions.XMLOptions(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			// There is no file yet, so the default comes back.
			Assert.Equal("10", options.Load("Amount", "10"));

			options.Save("Amount", "20");
			options.Save("Mode", "Pump");
			// A second save of the same id replaces the first value instead of adding another.
			options.Save("Amount", "30");

			Assert.Equal("30", options.Load("Amount", "10"));
			Assert.Equal("Pump", options.Load("Mode", "Explosion"));
			Assert.Equal("False", options.Load("LinkTracks", "False"));
		}

		[Fact]
		public void SavesIntoAFileThatBeginsWithADeclarationAndNestsItsOptions()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			File.WriteAllText(path, "<?xml version=\"1.0\"?><!-- settings --><root><group><option id=\"Amount\">5</option></group></root>");
			XMLOptions.XMLOptions options = new XMLOptions.XMLOptions(path);

			options.Save("Amount", "20");
			options.Save("Mode", "Pump");

			Assert.Equal("20", options.Load("Amount", "10"));
			Assert.Equal("Pump", options.Load("Mode", "Explosion"));
		}
	}
}
