using System;
using System.Collections.Generic;
using System.IO;
using BaseVolumeControl;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plugin's state is static and its hooks are installed once a plugin wakes: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example host with the plugin loaded, in a working folder of its own, with what it prints.
/// </summary>
public sealed class Session : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = System.Console.Out;
    private readonly List<GameObject> made = new List<GameObject>();
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "bvc-test-" + Guid.NewGuid().ToString("N"));
    public readonly Game Game;

    /// <param name="cfg">The cfg as saved before the start, if any.</param>
    public Session(string cfg = null, string language = "English")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
        Environment.CurrentDirectory = Folder;
        if (cfg != null) File.WriteAllText(CfgPath, cfg);
        System.Console.SetOut(output);
        Game = new Game(language);
    }

    public string CfgPath => Path.Combine(Folder, "BepInEx", "config", "BaseVolumeControl.cfg");
    public string Output => output.ToString();

    /// <summary>Types the commands and gives back what they printed.</summary>
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands) Game.Run(command);
        return output.ToString().Substring(start);
    }

    /// <summary>A building that the example's commands cannot make, removed with the session.</summary>
    public GameObject Make(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (parent == null) made.Add(go);
        return go;
    }

    public void Dispose()
    {
        Game.Dispose();
        made.ForEach(UnityEngine.Object.Destroy);
        // The next session's plugin hooks the game again.
        new Harmony(BaseVolumeControlPlugin.Guid).UnpatchAll(BaseVolumeControlPlugin.Guid);
        System.Console.SetOut(console);
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(Folder, true);
    }
}
