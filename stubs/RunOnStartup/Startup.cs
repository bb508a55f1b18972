// Stand-in for the RunOnStartup library: records the running program in the current user's Run
// registry key, so that it starts at login.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace RunOnStartup;

public static class Startup
{
    const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>Records the calling program.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CheckRunOnStartup()
    {
        Assembly program = Assembly.GetCallingAssembly();
        string name = program.GetName().Name, path = program.Location;
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey);
        if (key.GetValue(name) as string != path)
            key.SetValue(name, path);
    }
}
