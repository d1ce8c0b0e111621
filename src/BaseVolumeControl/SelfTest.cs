/*
 * Runs an unattended pass that builds the settings window on the start screen, captures two
 * screenshots and quits the game; it is active only when BVC_SELFTEST names the screenshot path.
 * The plugin applies the FejdStartup hook only if Requested is true, and the hook starts Run as a
 * coroutine on the plugin. Run can first log chosen localization keys in every language and switch
 * to the language in BVC_SELFTEST_LANG. The player's language and master volume are saved first
 * and written back before quitting.
 */
using System;
using System.Collections;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BaseVolumeControl
{
    internal static class SelfTest
    {
        /// <summary>
        /// Read once, when the class is first used; an empty or unset value turns the test off.
        /// </summary>
        private static readonly string shot = Environment.GetEnvironmentVariable("BVC_SELFTEST");
        private static readonly string language =
            Environment.GetEnvironmentVariable("BVC_SELFTEST_LANG");

        public static bool Requested => !string.IsNullOrEmpty(shot);

        [HarmonyPostfix, HarmonyPatch(typeof(FejdStartup), "Start")]
        private static void StartupStart(FejdStartup __instance)
        {
            // The coroutine runs on the plugin object because this class is static.
            BaseVolumeControlPlugin.Instance.StartCoroutine(Run(__instance));
        }

        private static IEnumerator Run(FejdStartup startup)
        {
            ManualLogSource log = BaseVolumeControlPlugin.Log;
            yield return new WaitForSeconds(8f);

            DumpLocalization(log);

            // The language and volume are remembered before they are changed, so they can be
            // restored at the end.
            string playerLanguage = Localization.instance.GetSelectedLanguage();
            int playerVolume = BaseVolumeControlPlugin.MasterVolume.Value;
            // The language changes only when BVC_SELFTEST_LANG is set.
            if (!string.IsNullOrEmpty(language))
                Localization.instance.SetLanguage(language);
            // When the start screen's settings prefab gives no templates, no window is built and
            // the screenshots show the screen as it is.
            SettingsWindow.Templates templates = SettingsWindow.Templates.From(startup.m_settingsPrefab);
            log.LogInfo("SELFTEST templates " + (templates == null ? "missing" : "found"));
            SettingsWindow window = null;
            if (templates != null)
            {
                startup.m_mainMenu.SetActive(false);
                Canvas canvas = startup.m_mainMenu.GetComponentInParent<Canvas>().rootCanvas;
                window = SettingsWindow.Create(canvas.transform, templates, null);
                log.LogInfo("SELFTEST window built");
            }

            yield return new WaitForSeconds(2f);
            if (window != null)
            {
                window.ShowHelp(Category.ShieldHum.Help);
                // Like any setting change, this raises the plugin's dirty flag.
                BaseVolumeControlPlugin.MasterVolume.Value = 80;
                window.UpdateStatus();
            }
            // Waiting one frame lets the changes be drawn before the capture.
            yield return null;
            ScreenCapture.CaptureScreenshot(shot);
            yield return new WaitForSeconds(1f);

            ScrollRect scroll = window != null
                ? window.GetComponentInChildren<ScrollRect>() : null;
            if (scroll != null)
                scroll.verticalNormalizedPosition = 0f;
            yield return null;
            // For shot.png the second capture is shot_bottom.png, taken with the list scrolled to
            // its end.
            ScreenCapture.CaptureScreenshot(shot.Replace(".png", "_bottom.png"));
            log.LogInfo("SELFTEST screenshots saved");
            yield return new WaitForSeconds(2f);

            // Restore the player's own language and volume before quitting.
            Localization.instance.SetLanguage(playerLanguage);
            BaseVolumeControlPlugin.MasterVolume.Value = playerVolume;
            Application.Quit();
        }

        /// <summary>
        /// BVC_DUMPLOC holds comma-separated keys without the $ sign: for the key piece_smelter,
        /// each language logs the text of $piece_smelter. The selected language is set back at the
        /// end.
        /// </summary>
        private static void DumpLocalization(ManualLogSource log)
        {
            string wanted = Environment.GetEnvironmentVariable("BVC_DUMPLOC");
            if (string.IsNullOrEmpty(wanted))
                return;
            Localization loc = Localization.instance;
            string current = loc.GetSelectedLanguage();
            log.LogInfo("LOC languages: " + string.Join(",", loc.GetLanguages()));
            foreach (string lang in loc.GetLanguages())
            {
                loc.SetLanguage(lang);
                foreach (string k in wanted.Split(','))
                    log.LogInfo("LOC " + lang + " | " + k + " | " + loc.Localize("$" + k));
            }
            loc.SetLanguage(current);
        }
    }
}
