using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;

namespace DummyExecutable
{
  /// <summary>
  /// Main program entry class
  /// </summary>
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    public static void Main()
    {
      try
      {
        // Executable names expected in CLM installation folder
        List<string> allowedExes = new List<string>();
        allowedExes.Add("clmactwiz.exe");
        allowedExes.Add("clmactwizsvr.exe");
        allowedExes.Add("clmadmin.exe");
        allowedExes.Add("clmadminsvr.exe");
        allowedExes.Add("clmexp.exe");
        allowedExes.Add("clmexpsvr.exe");

        // A 32-bit registry view is read by default, so the install location is looked up where a
        // 32-bit installer writes it.
        string installPath = GetStringFromRegistry(RegistryHive.LocalMachine, @"Software\Alrinor Geosystems\Clm\CurrentVersion", "InstallLocation");
        if (!string.IsNullOrEmpty(installPath))
        {
          string currentExe = Process.GetCurrentProcess().MainModule.ModuleName;
          // The comparison is case-insensitive only on this side: the running name is lowered, so
          // the list entries must stay lower case.
          if (allowedExes.Contains(currentExe.ToLower()))
          {
            // The original casing of the running file name is kept, so the real tool is looked up
            // under the same name this launcher was started with.
            string exePath = Path.Combine(installPath, currentExe);

            // Get all command line arguments as a list
            List<string> argList = Environment.GetCommandLineArgs().ToList();

            if (File.Exists(exePath))
            {
              // Invoke new executable
              // Actual executable path is included as first parameter
              argList.RemoveAt(0);
              string arguments = string.Empty;
              foreach (string arg in argList)
              {
                // Arguments are rejoined with single spaces by the Windows command line rules: an
                // empty argument, or one holding a space, tab or quote, is wrapped in quotes, with
                // each embedded quote escaped and the backslashes before it or the closing quote
                // doubled.
                if (!string.IsNullOrEmpty(arguments)) { arguments += " "; }
                if (arg.Length == 0 || arg.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
                {
                  arguments += "\"" + Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)\z", "$1$1") + "\"";
                }
                else
                {
                  arguments += arg;
                }
              }
              string processName;
              if (LaunchApp(exePath, arguments, false, false, out processName))
              {
                // The pause before exiting gives the started tool a moment to come up before this
                // launcher's process ends.
                Thread.Sleep(1000);

                // Exit this process
                Environment.Exit(0);
              }
              else
              {
                // A tool that is there but cannot be started is reported, as any other failure is.
                MessageBox.Show(string.Format("{0} could not be started.", exePath), currentExe, MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
            }
            else
            {
              // The message box is shown only when the install location is registered but the tool
              // is absent there; a missing registry value ends silently.
              MessageBox.Show(string.Format("This application is only a placeholder.{0}CLM applications from version 1.5 on are installed in{0}\\Program Files (x86)\\Alrinor Geosystems\\CLM-Administration.{0}Please use the applications in that folder.", Environment.NewLine),
                              currentExe, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.StackTrace);
        MessageBox.Show(ex.Message, AppDomain.CurrentDomain.FriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Reads specified string registry entry, returns null if not existing.
    /// </summary>
    public static string GetStringFromRegistry(RegistryHive registryHive, string subKey, string entry, bool x64 = false)
    {
      string value;
      // The base key is opened with the chosen view so that a 64-bit system does not redirect the
      // lookup elsewhere.
      RegistryKey localKey = RegistryKey.OpenBaseKey(registryHive, x64 ? RegistryView.Registry64 : RegistryView.Registry32);

      // Read value
      using (RegistryKey key = localKey.OpenSubKey(subKey, false))
      {
        // A missing key gives null.
        value = key == null ? null : (string)key.GetValue(entry);
      }
      return value;
    }

    /// <summary>
    /// Starts process of specified executable with given arguments.
    /// </summary>
    /// <param name="executable">File name of the executable.</param>
    /// <param name="arguments">Arguments, may be null</param>
    /// <param name="waitForExit">If true, the function waits for app to exit</param>
    /// <param name="hidden">If true, application is launched in hidden mode.</param>
    /// <param name="processName">Name of the process if application is running in background when the function returns</param>
    /// <returns>true if application was started successfully, otherwise false.</returns>
    public static bool LaunchApp(string executable, string arguments, bool waitForExit, bool hidden, out string processName)
    {
      processName = string.Empty;
      try
      {
        if (string.IsNullOrEmpty(executable))
        {
          return false;
        }
        ProcessStartInfo startInfo = new ProcessStartInfo(executable, arguments);
        if (hidden)
        {
          // Output is redirected only in hidden mode, which also requires UseShellExecute to be
          // false.
          startInfo.RedirectStandardOutput = true;
          startInfo.UseShellExecute = false;
          startInfo.CreateNoWindow = true;
        }
        Process process = new Process { StartInfo = startInfo };

        if (process.Start())
        {
          if (waitForExit)
          {
            process.WaitForExit();
            process.StandardOutput.ReadToEnd();
          }
          else
          {
            // The name is read only while the process is alive, since reading it after exit would
            // throw.
            if (!process.HasExited)
            {
              processName = process.ProcessName;
            }
          }
          return true;
        }
        return false;
      }
      catch (Win32Exception)
      {
        // A file that cannot be started reports false instead of throwing.
        return false;
      }
    }
  }
}
