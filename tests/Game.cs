using System.Diagnostics;

namespace ModConfigMenu.Tests;

/// <summary>A game folder of its own, and the example run on it as a process: one load per run.</summary>
internal sealed class Game : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("mcm-").FullName;

    /// <param name="withMods">The test plug-ins of this assembly go into the plugins folder.</param>
    public Game(bool withMods = false)
    {
        var plugins = Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "plugins", "TestMods")).FullName;
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        if (withMods)
        {
            var self = typeof(Game).Assembly.Location;
            File.Copy(self, Path.Combine(plugins, Path.GetFileName(self)));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "manifest.json"), Path.Combine(plugins, "manifest.json"));
        }
    }

    public string ConfigPath(string guid) => Path.Combine(Folder, "BepInEx", "config", guid + ".cfg");

    public string Config(string guid = "galteno.sotf.modconfigmenu") => File.ReadAllText(ConfigPath(guid));

    public void WriteConfig(string guid, string text) => File.WriteAllText(ConfigPath(guid), text);

    /// <summary>The value of one key in a settings file.</summary>
    public string Value(string guid, string section, string key)
    {
        var inSection = false;
        foreach (var line in File.ReadAllLines(ConfigPath(guid)))
        {
            if (line.StartsWith('['))
            {
                inSection = line == $"[{section}]";
            }
            else if (inSection && line.StartsWith(key + " = "))
            {
                return line[(key.Length + 3)..];
            }
        }
        return null;
    }

    /// <summary>Everything the example printed for these commands.</summary>
    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Example.dll"), Folder])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + error.Result;
    }

    /// <summary>The trimmed lines of the last screen that show printed.</summary>
    public static List<string> LastScreen(string output) =>
        output.Split("Canvas\n").Last().Split('\n').Select(l => l.Trim()).ToList();

    public void Dispose() => Directory.Delete(Folder, true);
}
