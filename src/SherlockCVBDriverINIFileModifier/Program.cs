using Utilities.Classes;
using System;
using System.IO;
using System.Linq;

namespace SherlockCVBDriverINIFileModifier
{
  class Program
  {
    /// <summary>
    /// Calls the function that finds drivers.ini and modifies the Sherlock CVB driver's entry.
    /// </summary>
    /// <param name="args">args[0] is 1 if the driver is to be enabled and 0 if the driver is to be disabled, args[1] is 1 if all other drivers are to be disabled and 0 if other drivers do not have to be touched</param>
    static void Main (string[] args)
    {
      bool enableDriver = false;
      bool disableOtherDrivers = false;
      // Missing arguments leave both flags false. A non-numeric argument throws from int.Parse and
      // ends the program.
      if (args.Length > 0)
        enableDriver = int.Parse (args[0]) == 1;
      if (args.Length > 1)
        disableOtherDrivers = int.Parse (args[1]) == 1;
      string sp7data64, sp7data, sp7home;
      sp7data64 = Environment.GetEnvironmentVariable ("SP7DATA64");
      // The file under SP7DATA64 is modified in addition to any file found below, since no return
      // follows this call.
      if (sp7data64 != null)
      {
        sp7data64 = Environment.ExpandEnvironmentVariables ("%SP7DATA64%");
        if (File.Exists (sp7data64 + @"\Drivers\Drivers.ini"))
          ModifyIniFile (Environment.ExpandEnvironmentVariables (@"%SP7DATA64%\Drivers\") + "Drivers.ini", enableDriver, disableOtherDrivers);
      }
      sp7data = Environment.GetEnvironmentVariable ("SP7DATA");
      if (sp7data != null)
      {
        sp7data = Environment.ExpandEnvironmentVariables ("%SP7DATA%");
        if (File.Exists (sp7data + @"\Drivers\Drivers.ini"))
        {
          ModifyIniFile (Environment.ExpandEnvironmentVariables (@"%SP7DATA%\Drivers\") + "Drivers.ini", enableDriver, disableOtherDrivers);
          // Only one of SP7DATA or SP7HOME is ever used. SP7HOME is consulted only when SP7DATA is
          // not set at all, not when it is set but has no Drivers.ini.
          return;
        }
      }
      else
      {
        sp7home = Environment.GetEnvironmentVariable ("SP7HOME");
        if (sp7home != null)
        {
          sp7home = Environment.ExpandEnvironmentVariables ("%SP7HOME%");
          if (File.Exists (sp7home + @"\Drivers\Drivers.ini"))
          {
            ModifyIniFile (Environment.ExpandEnvironmentVariables (@"%SP7HOME%\Drivers\") + "Drivers.ini", enableDriver, disableOtherDrivers);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Finds drivers.ini and modifies the Sherlock CVB driver's entry
    /// </summary>
    /// <param name="driversIniString">The file path as a string to drivers.ini, assumes that the user has done their due diligence in finding this ini and passes a valid path</param>
    /// <param name="enableDriver">true if the driver is to be enabled and false if the driver is to be disabled</param>
    /// <param name="disableAllOtherDrivers">true if all other drivers are to be disabled and false if other drivers do not have to be touched</param>
    /// <returns>true if it succeeded, false if it failed</returns>
    static bool ModifyIniFile (string driversIniString, bool enableDriver, bool disableAllOtherDrivers)
    {
      IniConfiguration iniConfiguration = new IniConfiguration (driversIniString);
      int option = 0;
      int cvbOption = -1;
      IniConfiguration.Section section;
      // Sections are expected to run DRIVER0, DRIVER1 and so on without gaps. The first section
      // lacking NAME ends the scan, and its index is where a new entry is written.
      for (; option < 1000; option++)
      {
        section = iniConfiguration["DRIVER" + option];
        // The sentinel separates a section with no NAME key from one whose NAME is empty.
        if (section["NAME", "**NotFound**"] == "**NotFound**")
        {
          break;
        }
        else if (cvbOption < 0 && section["FILE"].Contains ("CVBDrv.dll"))
        {
          section["NAME"] = "Sherlock CVB Driver";
          section["CONFIG"] = "CVBDrv.ini";
          if (enableDriver)
          {
            section["ENABLED"] = "1";
          }
          else
          {
            section["ENABLED"] = "0";
          }
          //one driver per PC; the scan goes on only to disable the drivers after it
          cvbOption = option;
          if (!disableAllOtherDrivers)
            break;
        }
        else
        {
          if (disableAllOtherDrivers)
            section["Enabled"] = " 0";
        }
      }
      if (cvbOption >= 0)
        option = cvbOption;
      // If all 1000 slots are taken there is no free index, so nothing is added and false is
      // returned.
      if (option >= 1000)
      {
        return false;
      }
      // This point is reached either at the first free slot or at the CVB entry's own index. In
      // the second case the same section is rewritten with the same values.
      IniConfiguration.Section sectionNewDriver = iniConfiguration["DRIVER" + option];
      sectionNewDriver["NAME"] = "Sherlock CVB Driver";
      sectionNewDriver["FILE"] = "CVBDrv.dll";
      sectionNewDriver["CONFIG"] = "CVBDrv.ini";
      if (enableDriver)
      {
        sectionNewDriver["ENABLED"] = "1";
      }
      else
      {
        sectionNewDriver["ENABLED"] = "0";
      }
      return true;
    }
  }
}
