/*
 * Drives the example host through Session, one test per job. Each test seeds config text, types
 * commands through Run, and compares the printed lines, the saved config file or component values
 * against figures worked out from the section percentages. A volume is the master percentage times
 * the category's, and a range scales the default 5-40 distance by the hearing range percentage.
 * Commands within one Session share the host's state, so their order inside a test matters. The
 * last test instead starts the host as its own process and reads its standard output and the files
 * it writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>One test a job of ../shared/JOBS.md, each typed into the example host as a user would.</summary>
public class JobTests
{
    /// <summary>
    /// Expected text is built with the platform's line ending, since every line printed by Run ends
    /// with it.
    /// </summary>
    private static readonly string NL = Environment.NewLine;

    [Fact]
    public void Job01_StartKeepsSavedValuesDropsOldSectionsAndSavesEverySection()
    {
        using Session s = new Session("[1 - General]\nAll buildings volume = 55\n\n[19 - Old category]\nVolume = 30\n");
        // The file is read after the Session has started, so it shows what was saved back rather
        // than the seeded text.
        string cfg = File.ReadAllText(s.CfgPath);
        Assert.Contains("[1 - General]", cfg);
        Assert.Contains("All buildings volume = 55", cfg);
        Assert.DoesNotContain("Old category", cfg);
        // Sections 2 to 25 are written with a two-digit number, while the seeded General section
        // keeps its one-digit header.
        for (int section = 2; section <= 25; section++)
            Assert.Contains($"[{section:00} - ", cfg);
        Assert.Contains("[02 - Shield generator hum]", cfg);
        Assert.Contains("[25 - Siege engines]", cfg);
        Assert.DoesNotContain("Could not", s.Output);
    }

    [Fact]
    public void Job02_BuildingSoundsPlayAtMasterTimesCategory()
    {
        using Session s = new Session("[1 - General]\nAll buildings volume = 80\n[05 - Smelter]\nVolume = 50\nHearing range = 50\n"
            + "[16 - Fires and torches]\nVolume = 25\n[18 - Other buildings]\nHearing range = 20\n");
        // Master 80% times Smelter 50% gives 0.4, and a range of 50% halves 5-40 to 2.5-20. The
        // fireplace falls under Fires and torches, 0.8 × 0.25 = 0.2. The box falls under Other
        // buildings, 0.8 at a 20% range, which gives 1-8.
        Assert.Equal("smelter(Clone) sfx: volume 0.4, distance 2.5-20" + NL, s.Run("build smelter Smelter"));
        Assert.Equal("campfire(Clone) sfx: volume 0.2, distance 5-40" + NL, s.Run("build campfire Fireplace"));
        Assert.Equal("box(Clone) sfx: volume 0.8, distance 1-8" + NL, s.Run("build box"));

        // A sound under no piece is left alone.
        UnityEngine.GameObject loose = s.Make("loose");
        loose.AddComponent<UnityEngine.AudioSource>();
        // A modifier of 1 shows that no category was applied.
        Assert.Equal(1f, loose.AddComponent<ZSFX>().GetVolumeModifier());
        Assert.DoesNotContain("Error", s.Output);
    }

    [Fact]
    public void Job03_SpecialSourcesTakeTheirOwnCategories()
    {
        using Session s = new Session("[03 - Shield generator hits]\nVolume = 50\n[05 - Smelter]\nVolume = 50\n"
            + "[06 - Blast furnace]\nVolume = 25\n[10 - Windmill]\nVolume = 40\n");
        // Windmill 40% with the master at its default of 100% is written into m_maxVol itself, and
        // the default range is kept.
        Assert.Equal("windmill(Clone) Windmill: m_maxVol 0.4, distance 5-40" + NL, s.Run("build windmill Windmill"));

        // A loop that carries its own ZSFX is scaled there, not through m_maxVol as well.
        UnityEngine.GameObject mill = s.Make("windmill(Clone)");
        mill.AddComponent<Piece>();
        UnityEngine.GameObject loop = s.Make("loop", mill.transform);
        UnityEngine.AudioSource source = loop.AddComponent<UnityEngine.AudioSource>();
        ZSFX loopSfx = loop.AddComponent<ZSFX>();
        mill.AddComponent<Windmill>().m_sfxLoops = new[] { source };
        s.Run("sounds");
        // m_maxVol stays at 1 while the loop's own modifier carries the 0.4, so the volume is not
        // applied twice (0.4 × 0.4).
        Assert.Equal(1f, mill.GetComponent<Windmill>().m_maxVol);
        Assert.Equal(0.4f, loopSfx.GetVolumeModifier());

        // The loop and the dome are the hum, silent by default; hits have their own volume.
        Assert.Equal(2, s.Run("build piece_shieldgenerator ShieldGenerator").Split(NL).Count(l => l.EndsWith("volume 0, distance 5-40")));
        // The hits list reads 50%, and the low loop reads 0, as the hum does.
        Assert.Contains("volume 0.5,", s.Run("effect piece_shieldgenerator m_shieldHitEffects"));
        Assert.Contains("volume 0,", s.Run("effect piece_shieldgenerator m_shieldLowLoop"));

        // Both are built with the Smelter component, so only the prefab name tells the blast
        // furnace (25%) from the smelter (50%).
        s.Run("build smelter Smelter", "build blastfurnace Smelter");
        Assert.Contains("volume 0.5,", s.Run("effect smelter m_produceEffects"));
        Assert.Contains("volume 0.25,", s.Run("effect blastfurnace m_produceEffects"));
    }

    [Fact]
    public void Job04_ChangedSettingsReachEveryTrackedSoundOnTheNextFrame()
    {
        using Session s = new Session();
        // Slider 1 of a row is its volume and slider 2 its range. Both change the live settings
        // before any save, here to 50%.
        s.Run("build smelter Smelter", "build box", "menu", "click Building sounds", "slide Smelter 1 50", "slide Smelter 2 50");
        Assert.Contains("smelter(Clone) sfx: volume 0.5, distance 2.5-20", s.Run("sounds"));

        // With Enabled off, every tracked sound returns to volume 1 and the default 5-40 range,
        // the box included.
        s.Run("toggle Enabled");
        Assert.Equal("smelter(Clone) sfx: volume 1, distance 5-40" + NL + "box(Clone) sfx: volume 1, distance 5-40" + NL, s.Run("sounds"));

        // The destroyed box drops out of the tracked sounds, and master 50% times Smelter 50%
        // gives 0.25.
        s.Run("toggle Enabled", "destroy box", "slide All buildings volume 1 50");
        Assert.Equal("smelter(Clone) sfx: volume 0.25, distance 2.5-20" + NL, s.Run("sounds"));
        Assert.DoesNotContain("Error", s.Output);
    }

    [Fact]
    public void Job05_MuteHotkeyTogglesExceptWhileTypingOrInTheWindow()
    {
        using Session s = new Session();
        s.Run("build box");
        Assert.Equal("[TopLeft message] Building sounds muted" + NL, s.Run("key F11"));
        Assert.Contains("volume 0,", s.Run("sounds"));
        Assert.Equal("[TopLeft message] Building sounds back" + NL, s.Run("key F11"));
        Assert.Contains("volume 1,", s.Run("sounds"));

        // With chat open, or with the settings window showing, F11 prints nothing and the box
        // keeps volume 1.
        Assert.Equal("", s.Run("chat on", "key F11", "chat off"));
        Assert.Equal("", s.Run("menu", "click Building sounds", "key F11", "click Cancel"));
        Assert.Contains("volume 1,", s.Run("sounds"));
    }

    [Fact]
    public void Job06_PauseMenuButtonOpensTheWindowInPlaceOfTheDialog()
    {
        using Session s = new Session();
        string menu = "Settings" + NL + "Building sounds" + NL;
        // The pause menu lists the game's Settings and the plugin's Building sounds button.
        Assert.Equal(menu, s.Run("menu", "screen"));

        string window = s.Run("click Building sounds", "screen");
        Assert.StartsWith("Building sounds" + NL + "Enabled", window);
        // The window takes the place of the settings dialog, so Settings is not shown while it is
        // open.
        Assert.DoesNotContain("Settings", window);

        // Esc cancels the window only; the menu stays, with its dialog back.
        Assert.Equal(menu, s.Run("key Escape", "screen"));

        // The menu closing cancels the window.
        s.Run("click Building sounds", "slide All buildings volume 1 40");
        // Hiding the menu from code, with no key pressed, is enough to cancel the window, so the
        // 40% change is gone when it is opened again.
        s.Game.Menu.Hide();
        Assert.Equal("", s.Run("screen"));
        Assert.Contains("All buildings volume" + NL + "100%", s.Run("menu", "click Building sounds", "screen"));
    }

    [Fact]
    public void Job07_SettingsWindowShowsEveryRowAndReactsAtOnce()
    {
        using Session s = new Session();
        string[] lines = s.Run("menu", "click Building sounds", "screen").Split(NL);
        // The header rows come first, then the Protection group with its first row: the name,
        // volume 0% and range 100%.
        Assert.Equal(new[] { "Building sounds", "Enabled", "[x]", "All buildings volume", "100%", "Mute hotkey", "F11",
            "Building", "Volume", "Range", "Protection", "   Shield generator hum", "0%", "100%" }, lines.Take(14));
        string[] groups = { "Protection", "Travel", "Production", "Farm and kitchen", "Fire and light", "Everything else" };
        Assert.Equal(groups, lines.Where(groups.Contains));
        // Rows are indented by three spaces, and there are 24 of them, one per section from 02 to
        // 25.
        Assert.Equal(24, lines.Count(l => l.StartsWith("   ")));
        // Other buildings ends the list: its name, volume and range lines sit just above the hint
        // text.
        Assert.Equal("   Other buildings", lines[Array.IndexOf(lines, "Point at a row to see what it does.") - 3]);

        string moved = s.Run("slide Smelter 1 50", "screen");
        Assert.Contains("   Smelter" + NL + "50%" + NL + "100%", moved);
        Assert.Contains("You have unsaved changes", moved);

        // Hovering a row replaces the hint with that row's description followed by help for its
        // columns, and an empty hover brings the hint back.
        Assert.Contains("The roar of the smelter and the sound of each finished bar." + NL + "Volume: how loud",
            s.Run("hover Smelter", "screen"));
        string left = s.Run("hover", "screen");
        Assert.Contains("Point at a row to see what it does.", left);
        Assert.DoesNotContain("The roar of the smelter", left);
    }

    [Fact]
    public void Job08_KeyCaptureBindsTheNextKeyButNoMouseButtonAndEscBindsNothing()
    {
        using Session s = new Session();
        // The mouse button press is ignored, so the capture is still waiting when the screen is
        // printed.
        Assert.Contains("Press a key…", s.Run("menu", "click Building sounds", "click F11", "key Mouse0", "screen"));
        Assert.Contains("Mute hotkey" + NL + "F5" + NL, s.Run("key F5", "screen"));

        // Esc ends the capture and leaves the window open.
        Assert.Contains("Mute hotkey" + NL + "F5" + NL, s.Run("click F5", "key Escape", "screen"));
        // Saving writes the bound key into the config under Mute hotkey.
        s.Run("click Save");
        Assert.Contains("Mute hotkey = F5", File.ReadAllText(s.CfgPath));
    }

    [Fact]
    public void Job09_SaveCancelAndReset()
    {
        using Session s = new Session();
        // Saving with nothing changed prints no message, while a changed value prints one and
        // reaches the file.
        Assert.Equal("", s.Run("menu", "click Building sounds", "click Save"));
        Assert.Equal("[TopLeft message] Building sounds saved" + NL,
            s.Run("click Building sounds", "slide All buildings volume 1 70", "click Save"));
        Assert.Contains("All buildings volume = 70", File.ReadAllText(s.CfgPath));

        string master70 = "All buildings volume" + NL + "70%";
        // Cancel and Esc both drop the 30% change, so the reopened window shows the saved 70%.
        Assert.Contains(master70, s.Run("click Building sounds", "slide All buildings volume 1 30", "click Cancel",
            "click Building sounds", "screen"));
        Assert.Contains(master70, s.Run("slide All buildings volume 1 30", "key Escape", "click Building sounds", "screen"));

        // Reset puts the defaults into the window only, and the file keeps 70 until a save.
        string reset = s.Run("click Reset", "screen");
        Assert.Contains("All buildings volume" + NL + "100%", reset);
        Assert.Contains("You have unsaved changes", reset);
        Assert.Contains("All buildings volume = 70", File.ReadAllText(s.CfgPath));
    }

    [Fact]
    public void Job10_RussianWhereTheLanguageHasAColumnElseEnglish()
    {
        using (Session s = new Session(language: "Russian"))
        {
            string window = s.Run("menu", "click Звуки построек", "screen");
            Assert.StartsWith("Звуки построек" + NL + "Включить", window);
            // The game's own word, else the plugin's.
            Assert.Contains("   Ветряная мельница" + NL, window);
            Assert.Contains("   Горячая ванна" + NL, window);
            // Cancel and then Esc leave the window and the menu, so F11 reaches the mute toggle
            // and prints its Russian text. The second F11 unmutes again.
            Assert.Equal("[TopLeft message] Звуки построек выключены" + NL, s.Run("click Отмена", "key Escape", "key F11"));
            s.Run("key F11");
        }
        // German has no column of its own, so the English texts are shown.
        using (Session s = new Session(language: "German"))
        {
            string window = s.Run("menu", "click Building sounds", "screen");
            Assert.Contains("   Windmill" + NL, window);
            Assert.Contains("Point at a row to see what it does.", window);
        }
    }

    [Fact]
    public void Job11_SelfTestTakesBothScreenshotsAndQuits()
    {
        // The host runs in a fresh temporary folder so the files it writes can be found there and
        // the folder deleted afterwards.
        string folder = Directory.CreateTempSubdirectory("bvc-selftest-").FullName;
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        // These variables name the first screenshot, set the language, and ask for the
        // piece_windmill names to be printed, as the LOC lines below check.
        start.Environment["BVC_SELFTEST"] = "shot.png";
        start.Environment["BVC_SELFTEST_LANG"] = "Russian";
        start.Environment["BVC_DUMPLOC"] = "piece_windmill";
        using Process game = Process.Start(start);
        // Once the game has quit, the second line is never read.
        game.StandardInput.Write("wait 15\nnot read\n");
        // Closing input marks the end of the script, and ReadToEnd returns only once the process
        // closes its output.
        game.StandardInput.Close();
        string output = game.StandardOutput.ReadToEnd();
        // The wait is bounded to 60 seconds, so a host that never quits fails the test.
        Assert.True(game.WaitForExit(60000));

        Assert.Contains("LOC English | piece_windmill | Windmill", output);
        Assert.Contains("LOC Russian | piece_windmill | Ветряная мельница", output);
        Assert.DoesNotContain("Unknown command", output);
        // The screenshot files are read as text here: the first holds the top of the window, and
        // shot_bottom.png holds the end of the list.
        string top = File.ReadAllText(Path.Combine(folder, "shot.png"));
        Assert.StartsWith("Звуки построек" + NL, top);
        Assert.Contains("Постоянный гул генератора щита", top);
        Assert.Contains("Есть несохранённые изменения", top);
        Assert.Contains("   Остальные постройки", File.ReadAllText(Path.Combine(folder, "shot_bottom.png")));
        Directory.Delete(folder, true);
    }
}
