using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace DummyExecutable.Tests
{
  /// <summary>
  /// Runs the built launcher under one of the tools' names with mono, as a user does, against the
  /// stand-in installation of stubs/clm-install in a registry folder of its own.
  /// </summary>
  public class ProgramTests : IDisposable
  {
    private readonly string root = Path.Combine(Path.GetTempPath(), "clm-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string installFolder;
    private readonly string launcherFolder;
    private string registryFolder;

    public ProgramTests()
    {
      installFolder = Path.Combine(root, "install folder");
      launcherFolder = Path.Combine(root, "launcher");
      registryFolder = Path.Combine(root, "registry");
      Directory.CreateDirectory(launcherFolder);
    }

    public void Dispose()
    {
      Directory.Delete(root, true);
    }

    [Fact]
    public void ForwardsArgumentsToTheInstalledToolAndExits()
    {
      Install();
      Process launcher = StartLauncher("clmadmin.exe", "one \"two words\" three");

      string output = launcher.StandardOutput.ReadToEnd();
      Assert.True(launcher.WaitForExit(10000));
      Assert.Equal(0, launcher.ExitCode);
      string expected = string.Join("\n", Path.Combine(installFolder, "clmadmin.exe"), "one", "two words", "three") + "\n";
      Assert.Equal(expected, output);
    }

    [Fact]
    public void ShowsThePlaceholderNoticeWhenTheToolIsAbsent()
    {
      Install();
      File.Delete(Path.Combine(installFolder, "clmexp.exe"));
      Process launcher = StartLauncher("clmexp.exe", "one");
      try
      {
        bool shown = false;
        for (int i = 0; i < 100 && !shown; i++)
        {
          Thread.Sleep(200);
          shown = Run("xwininfo", "-root -tree").Contains("\"clmexp.exe\"");
        }
        Assert.True(shown, "no window titled clmexp.exe");
        Assert.False(launcher.HasExited);
      }
      finally
      {
        launcher.Kill();
      }
      Assert.Equal(string.Empty, launcher.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void EndsSilentlyWithoutRegistrationOrUnderAnotherName()
    {
      // Nothing registered: the installation exists, but the registry folder the launcher reads is empty.
      Install();
      string registered = registryFolder;
      registryFolder = Path.Combine(root, "empty registry");
      AssertEndsSilently(StartLauncher("clmadmin.exe", "one"));

      // Registered, but the launcher's name is not one of the six.
      registryFolder = registered;
      File.Copy(Path.Combine(installFolder, "clmadmin.exe"), Path.Combine(installFolder, "clmother.exe"));
      AssertEndsSilently(StartLauncher("clmother.exe", "one"));
    }

    [Fact]
    public void LaunchAppReportsFalseWhenNothingCanBeStarted()
    {
      string processName;
      Assert.False(Program.LaunchApp(string.Empty, null, false, false, out processName));
      Assert.False(Program.LaunchApp(Path.Combine(root, "missing.exe"), "one", false, false, out processName));
      Assert.Equal(string.Empty, processName);
    }

    /// <summary>
    /// Waits for the launcher and checks that it exited with 0 and printed nothing.
    /// </summary>
    private void AssertEndsSilently(Process launcher)
    {
      string output = launcher.StandardOutput.ReadToEnd();
      Assert.True(launcher.WaitForExit(10000));
      Assert.Equal(0, launcher.ExitCode);
      Assert.Equal(string.Empty, output);
    }

    /// <summary>
    /// Runs stubs/clm-install into the install folder, registered in this test's registry folder.
    /// </summary>
    private void Install()
    {
      string script = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(script, "stubs", "clm-install")))
      {
        script = Path.GetDirectoryName(script.TrimEnd('/'));
      }
      Process install = Start(Path.Combine(script, "stubs", "clm-install"), "\"" + installFolder + "\"");
      install.WaitForExit();
      Assert.Equal(0, install.ExitCode);
    }

    /// <summary>
    /// Copies the built launcher under the given name and starts it with mono.
    /// </summary>
    private Process StartLauncher(string name, string arguments)
    {
      string launcher = Path.Combine(launcherFolder, name);
      File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DummyExecutable.exe"), launcher, true);
      return Start("mono", "\"" + launcher + "\" " + arguments);
    }

    /// <summary>
    /// Runs a command to its end and returns what it printed.
    /// </summary>
    private string Run(string file, string arguments)
    {
      Process process = Start(file, arguments);
      string output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      return output;
    }

    /// <summary>
    /// Starts a command with its output read here and this test's registry folder.
    /// </summary>
    private Process Start(string file, string arguments)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo(file, arguments);
      startInfo.UseShellExecute = false;
      startInfo.RedirectStandardOutput = true;
      startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryFolder;
      return Process.Start(startInfo);
    }
  }
}
