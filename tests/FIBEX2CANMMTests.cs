/*
 * Calls the program's private static Main through reflection and checks exit codes, M-file and
 * log: 0 on success, 1 for wrong argument counts, 2 for a failed import or export.
 */
using System;
using System.IO;
using System.Reflection;
using torneTec.fibex.fibex2canmm;
using Xunit;

namespace tests
{
	/// <summary>
	/// Runs Main, each test in a folder of its own.
	/// </summary>
	public class FIBEX2CANMMTests
	{
		private String example = AppContext.BaseDirectory + "../../../../examples/network.xml";

		public FIBEX2CANMMTests()
		{
			// xUnit makes a new instance per test, so each test gets its own empty folder for its
			// relative file names.
			Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		}

		private int Main(params String[] args)
		{
			// The array is wrapped so it arrives as Main's single string[] argument.
			return (int)typeof(FIBEX2CANMM).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new Object[] { args });
		}

		[Fact]
		public void ConvertsOnlyCAN()
		{
			File.Copy(this.example, "net.xml");
			Assert.Equal(0, this.Main("net.xml", "net.m"));
			String m = File.ReadAllText("net.m");
			Assert.Contains("frame(1).id = 256;", m);
			Assert.Contains("frame(2).id = 512;", m);
			Assert.Contains("byteorder = 'intel';", m);
			Assert.Contains("byteorder = 'motorola';", m);
			Assert.DoesNotContain("Chassis", m);
			Assert.DoesNotContain("WheelSpeed", m);
			Assert.Contains("Chassis left out.", File.ReadAllText("net.log"));
		}

		[Fact]
		public void RefusesWrongArgumentCounts()
		{
			Assert.Equal(1, this.Main("a"));
			Assert.Equal(1, this.Main("a", "b", "c", "1", "e"));
		}

		[Fact]
		public void FailedImportIsLoggedWithinTheLogSize()
		{
			Assert.Equal(2, this.Main("no.xml", "m", "log", "x"));
			Assert.False(File.Exists("m"));
			Assert.Contains("No Data imported!", File.ReadAllText("log"));
			// Two more runs at a 150-byte limit must leave the log non-empty and within that size.
			this.Main("no.xml", "m", "log", "150");
			this.Main("no.xml", "m", "log", "150");
			Assert.InRange(new FileInfo("log").Length, 1, 150);
		}

		[Fact]
		public void FailedExportReturns2()
		{
			// Folder no is absent, so writing the M-file fails.
			Assert.Equal(2, this.Main(this.example, "no/m", "log"));
		}
	}
}
