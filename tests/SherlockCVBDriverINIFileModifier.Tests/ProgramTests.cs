/*
 * Tests the built exe end to end: each test writes a Drivers.ini into a fresh temp folder, runs
 * the exe on it through Run, and compares the file text afterwards. Folder creates the input, and
 * Run passes the folders to the exe through the SP7 environment variables, checks for exit code 0,
 * and reads the result back.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SherlockCVBDriverINIFileModifier.Tests
{
  // Starts the built exe with mono as a user would and reads back the Drivers.ini it changed.
  public class ProgramTests
  {
    /// <summary>
    /// The lines the exe is expected to write for its own entry, minus ENABLED, whose place varies
    /// by case.
    /// </summary>
    const string Cvb = "NAME=Sherlock CVB Driver\nFILE=CVBDrv.dll\nCONFIG=CVBDrv.ini\n";

    // A new folder holding Drivers\Drivers.ini with the given text, or no Drivers.ini when it is null.
    static string Folder (string ini)
    {
      // A random name gives each call its own folder, so runs and tests never share a Drivers.ini.
      string folder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
      Directory.CreateDirectory (Path.Combine (folder, "Drivers"));
      if (ini != null)
        File.WriteAllText (Ini (folder), ini);
      return folder;
    }

    static string Ini (string folder)
    {
      return Path.Combine (folder, "Drivers", "Drivers.ini");
    }

    // Runs the exe with the SP7 variables given as name, folder pairs and returns the file under the last one.
    static string Run (string args, params string[] variables)
    {
      var start = new ProcessStartInfo ("mono", "SherlockCVBDriverINIFileModifier.exe " + args)
      {
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
        UseShellExecute = false,
      };
      // Removes any inherited SP7 values so only the pairs given here decide where the exe looks.
      foreach (string name in new[] { "SP7DATA64", "SP7DATA", "SP7HOME" })
        start.EnvironmentVariables.Remove (name);
      for (int i = 0; i < variables.Length; i += 2)
        start.EnvironmentVariables[variables[i]] = variables[i + 1];
      // MONO_IOMAP=all lets mono resolve Windows-style backslash paths and case differences.
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      using (Process process = Process.Start (start))
      {
        process.WaitForExit ();
        Assert.Equal (0, process.ExitCode);
      }
      string ini = Ini (variables[variables.Length - 1]);
      // Null means the exe finished with exit code 0 but left no Drivers.ini.
      return File.Exists (ini) ? File.ReadAllText (ini) : null;
    }

    [Fact]
    public void EnableAddsTheEntryAtTheFirstFreeSlotOrRewritesTheOneThere ()
    {
      string other = "[DRIVER0]\nNAME=Frame Grabber\nFILE=Grab.dll\nENABLED=0\n";
      Assert.Equal (other + "[DRIVER1]\n" + Cvb + "ENABLED=1\n", Run ("1", "SP7DATA", Folder (other)));
      string old = other + "[DRIVER1]\nNAME=Old Name\nFILE=CVBDrv.dll\nENABLED=0\n";
      // An existing CVBDrv.dll entry keeps its slot but gets the new NAME, with ENABLED=1 before
      // CONFIG.
      Assert.Equal (other + "[DRIVER1]\n" + Cvb.Replace ("CONFIG", "ENABLED=1\nCONFIG"), Run ("1", "SP7DATA", Folder (old)));
    }

    [Fact]
    public void DisableWithZeroOrNoArgument ()
    {
      string ini = "[DRIVER0]\n" + Cvb + "ENABLED=1\n";
      Assert.Equal (ini.Replace ("ENABLED=1", "ENABLED=0"), Run ("0", "SP7DATA", Folder (ini)));
      Assert.Equal (ini.Replace ("ENABLED=1", "ENABLED=0"), Run ("", "SP7DATA", Folder (ini)));
    }

    [Fact]
    public void DisableOtherDriversBeforeAndAfterTheEntry ()
    {
      string ini = "[DRIVER0]\nNAME=Frame Grabber\nFILE=Grab.dll\nEnabled = 1\n"
        + "[DRIVER1]\nNAME=Old Name\nFILE=CVBDrv.dll\nENABLED=0\n"
        + "[DRIVER2]\nNAME=Camera Link\nFILE=CL.dll\nENABLED=1\n";
      // A second argument of 1 sets every other driver to 0, keeping the key text up to '=' as
      // written.
      Assert.Equal ("[DRIVER0]\nNAME=Frame Grabber\nFILE=Grab.dll\nEnabled =0\n"
        + "[DRIVER1]\n" + Cvb.Replace ("CONFIG", "ENABLED=1\nCONFIG")
        + "[DRIVER2]\nNAME=Camera Link\nFILE=CL.dll\nENABLED=0\n", Run ("1 1", "SP7DATA", Folder (ini)));
    }

    [Fact]
    public void FindsDriversIniThroughTheEnvironment ()
    {
      string ini = "[DRIVER0]\nNAME=Frame Grabber\nFILE=Grab.dll\nENABLED=1\n";
      string changed = ini + "[DRIVER1]\n" + Cvb + "ENABLED=1\n";
      string data64 = Folder (ini);
      // Both folders must end up changed, and SP7HOME alone is also enough.
      Assert.Equal (changed, Run ("1", "SP7DATA64", data64, "SP7DATA", Folder (ini)));
      Assert.Equal (changed, File.ReadAllText (Ini (data64)));
      Assert.Equal (changed, Run ("1", "SP7HOME", Folder (ini)));
      Assert.Null (Run ("1", "SP7DATA64", Folder (null), "SP7HOME", Folder (null)));
    }
  }
}
