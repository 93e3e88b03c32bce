using System;
using System.IO;
using Umbraco.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/// <summary>
	/// Starts the example host once for all tests, with ~/ mapped to a site folder of the tests' own;
	/// Config writes the config there and gives the test's thread a request context.
	/// </summary>
	public static class Host
	{
		private static readonly string site = Path.Combine(Path.GetTempPath(), "uLoremsy-tests-" + Guid.NewGuid());
		public static readonly ContentService ContentService = Start();

		private static ContentService Start()
		{
			Directory.CreateDirectory(Path.Combine(site, "config"));
			Config("<uLoremsy />");
			return example.Program.Start(site);
		}

		public static void Config(string xml)
		{
			File.WriteAllText(Path.Combine(site, "config", "uLoremsy.config"), xml);
			example.Program.BeginRequest();
		}
	}
}
