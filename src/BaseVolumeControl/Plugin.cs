/*
 * Scales the volume and hearing range of sounds that belong to built pieces, per category and
 * overall, and adds a hotkey that mutes them all. Awake binds the general settings and one volume
 * and range pair per Category, then hooks the game with Harmony. The hooks hand each sound to
 * Sounds, which stores its unscaled volume and distances once and rewrites them from the current
 * factors. Any setting change marks the state dirty, and Update reapplies every tracked sound on
 * the next frame. The menu hooks add a pause-menu button that opens SettingsWindow, and Snapshot,
 * ChangedSince, Restore and ResetToDefaults work on the same set of entries that window edits.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BaseVolumeControl
{
    /// <summary>
    /// BepInProcess limits loading to valheim.exe; Guid also serves as the Harmony id in Awake, so
    /// every patch this plugin applies shares that id.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("valheim.exe")]
    public class BaseVolumeControlPlugin : BaseUnityPlugin
    {
        public const string Guid = "BaseVolumeControl";
        public const string Name = "Base Volume Control";
        public const string Version = "1.2.0";

        /// <summary>
        /// The entries are static so the patches, Sounds and the settings window can read them
        /// without an instance; they stay null until Awake binds them, and Awake binds them before
        /// any hook is applied.
        /// </summary>
        internal static ConfigEntry<bool> ModEnabled;
        internal static ConfigEntry<int> MasterVolume;
        internal static ConfigEntry<KeyboardShortcut> MuteKey;

        /// <summary>
        /// Set in Awake; SaveConfig and the self-test coroutine reach the plugin's ConfigFile and
        /// coroutine runner through it.
        /// </summary>
        internal static BaseVolumeControlPlugin Instance;
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Mute state lives only in memory, so each start of the game begins unmuted; it overrides
        /// both the Enabled switch and all volume settings.
        /// </summary>
        private static bool muted;
        /// <summary>
        /// Raised by any SettingChanged of the ConfigFile and cleared by Update, so many changes in
        /// one frame lead to a single ApplyAll.
        /// </summary>
        private static bool dirty;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // With saving on each set turned off, edits stay in memory until Config.Save or
            // SaveConfig runs, so Restore can roll them back before anything is written.
            Config.SaveOnConfigSet = false;

            ModEnabled = Config.Bind("1 - General", "Enabled", true,
                "Apply the settings below. Off plays every building at its normal volume and range "
                + "(the mute hotkey still works).");
            MasterVolume = Config.Bind("1 - General", "All buildings volume", 100,
                new ConfigDescription("Volume of every building sound in percent, on top of each "
                    + "building's own volume.",
                    new AcceptableValueRange<int>(0, 100)));
            MuteKey = Config.Bind("1 - General", "Mute hotkey",
                new KeyboardShortcut(KeyCode.F11),
                "Press to silence every building sound, press again to bring them back.");

            // Sections are numbered from 2 because General is 1: ShieldHum, first in All, gets "02
            // - Shield generator hum", and Siege, the 24th, gets "25 - Siege engines".
            for (int i = 0; i < Category.All.Length; i++)
                Category.All[i].Bind(Config, i + 2);

            // A change of any entry only raises the flag; the reapply itself waits for Update.
            Config.SettingChanged += (_, __) => dirty = true;
            // This must follow all Bind calls: BepInEx keeps values read from the file but not yet
            // bound as orphans, so clearing earlier would throw away the saved values of entries
            // bound later. The Save after it rewrites the file with only the current entries.
            DropOrphans();
            Config.Save();

            Harmony harmony = new Harmony(Guid);
            // Each patch class is applied on its own, so a failing hook in one leaves the others
            // working.
            PatchSafely(harmony, typeof(SoundPatches), "building sounds");
            PatchSafely(harmony, typeof(MenuPatches), "pause menu button");
            // The self-test hooks are applied only when its environment variable is set.
            if (SelfTest.Requested)
                PatchSafely(harmony, typeof(SelfTest), "self-test");
        }

        /// <summary>
        /// PatchAll with a type applies only the Harmony attributes of that class; an exception is
        /// logged with the part's name instead of stopping Awake.
        /// </summary>
        void PatchSafely(Harmony harmony, Type patches, string what)
        {
            try { harmony.PatchAll(patches); }
            catch (Exception e)
            {
                Logger.LogError("Could not hook the " + what + ", that part is off: " + e);
            }
        }

        /// <summary>
        /// Drops the leftovers of old versions from the loaded cfg, so the
        /// next save leaves them out.
        /// </summary>
        private void DropOrphans()
        {
            try
            {
                // The orphan dictionary is reached by reflection; if the property does not exist,
                // the null-conditional chain makes this a no-op, and any other failure only logs a
                // warning.
                var property = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
                var orphans = property?.GetValue(Config)
                    as IDictionary;
                orphans?.Clear();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not drop old settings from the cfg: " + e.Message);
            }
        }

        /// <summary>
        /// Yields the three general entries, then volume and range for each category in the order
        /// of All; Snapshot, ChangedSince and ResetToDefaults all walk this sequence.
        /// </summary>
        internal static IEnumerable<ConfigEntryBase> AllEntries()
        {
            yield return ModEnabled;
            yield return MasterVolume;
            yield return MuteKey;
            foreach (Category c in Category.All)
            {
                yield return c.VolumeEntry;
                yield return c.RangeEntry;
            }
        }

        /// <summary>
        /// Writes the file on request; it is needed because automatic saving is off.
        /// </summary>
        internal static void SaveConfig() => Instance.Config.Save();

        /// <summary>Copy of every value, taken when the settings are opened.</summary>
        internal static Dictionary<ConfigEntryBase, object> Snapshot()
        {
            Dictionary<ConfigEntryBase, object> values =
                new Dictionary<ConfigEntryBase, object>();
            // Keyed by entry, so Restore can write each value back to the entry it came from.
            foreach (ConfigEntryBase entry in AllEntries())
                values[entry] = entry.BoxedValue;
            return values;
        }

        /// <summary>
        /// Returns true as soon as one entry differs, and an entry missing from the snapshot also
        /// counts as changed. object.Equals compares boxed ints and bools by value, so 80 saved and
        /// 80 now is no change.
        /// </summary>
        internal static bool ChangedSince(Dictionary<ConfigEntryBase, object> snapshot)
        {
            foreach (ConfigEntryBase entry in AllEntries())
            {
                object was;
                if (!snapshot.TryGetValue(entry, out was)
                    || !object.Equals(entry.BoxedValue, was))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes every saved value back; entries absent from the snapshot keep their current
        /// value.
        /// </summary>
        internal static void Restore(Dictionary<ConfigEntryBase, object> snapshot)
        {
            foreach (KeyValuePair<ConfigEntryBase, object> kv in snapshot)
                kv.Key.BoxedValue = kv.Value;
        }

        /// <summary>
        /// Resets the general settings as well, including the Enabled switch and the mute hotkey,
        /// not only the categories.
        /// </summary>
        internal static void ResetToDefaults()
        {
            foreach (ConfigEntryBase entry in AllEntries())
                entry.BoxedValue = entry.DefaultValue;
        }

        private void Update()
        {
            // Setting changes are applied once per frame instead of on every
            // single change.
            if (dirty)
            {
                dirty = false;
                Sounds.ApplyAll();
            }

            // While SettingsWindow.Current is set the hotkey is ignored, but pending setting
            // changes are still applied above.
            if (SettingsWindow.Current != null)
                return;
            // IsDown reports the shortcut only on the frame it is pressed, so holding the key
            // toggles once; the key is ignored while chat has focus or the console or a text input
            // is visible.
            if (!MuteKey.Value.IsDown() || Typing())
                return;

            // The toggle reapplies every tracked sound at once: VolumeFactor gives 0 while muted,
            // and unmuting scales again from the stored volumes.
            muted = !muted;
            Sounds.ApplyAll();
            // The message is skipped when there is no local player.
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft,
                Tr.Translate(muted ? "Building sounds muted" : "Building sounds back"));
        }

        private static bool Typing()
        {
            return (Chat.instance != null && Chat.instance.HasFocus())
                || Console.IsVisible() || TextInput.IsVisible();
        }

        /// <summary>
        /// Multiplies the master and category percentages: master 80 and category 50 give
        /// 80/100*50/100 = 0.4. Mute gives 0 whatever else is set, and with the mod disabled the
        /// factor is 1, which leaves the game's own volume.
        /// </summary>
        internal static float VolumeFactor(Category category) =>
            muted ? 0f : (ModEnabled.Value
                ? MasterVolume.Value / 100f * category.VolumeEntry.Value / 100f
                : 1f);

        /// <summary>
        /// Hearing range ignores mute; its setting runs from 10 to 100, so the factor runs from 0.1
        /// to 1, and it is 1 when the mod is disabled.
        /// </summary>
        internal static float RangeFactor(Category category) =>
            ModEnabled.Value ? category.RangeEntry.Value / 100f : 1f;

        private static class SoundPatches
        {
            /// <summary>
            /// Every ZSFX on or under a Piece is tracked in that piece's category; sounds outside
            /// built pieces are left alone.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(ZSFX), "Awake")]
            private static void SfxAwake(ZSFX __instance)
            {
                Piece piece = __instance.GetComponentInParent<Piece>();
                if (piece != null)
                    Sounds.TrackSfx(__instance, Category.Of(piece));
            }

            /// <summary>
            /// A windmill keeps its volume in m_maxVol rather than in a ZSFX, so it is tracked as
            /// one entry, with its loops used for range scaling. If any loop already carries a
            /// ZSFX, the ZSFX hook handles it and the windmill is skipped.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(Windmill), "Start")]
            private static void WindmillStart(Windmill __instance)
            {
                AudioSource[] loops = __instance.m_sfxLoops ?? Array.Empty<AudioSource>();
                foreach (AudioSource source in loops)
                {
                    if (source != null && source.GetComponent<ZSFX>() != null)
                        return; // already in the generic list
                }
                Sounds.Track(__instance, __instance.m_maxVol, loops, Category.Windmill);
            }

            /// <summary>
            /// The effect lists are only registered here; their sounds are tracked later, when the
            /// game creates them through EffectList.Create. Dome sounds are tracked directly,
            /// inactive children included; if the ZSFX hook already tracked one, Track keeps its
            /// stored volume and only moves it to ShieldHum.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(ShieldGenerator), "Start")]
            private static void ShieldStart(ShieldGenerator __instance)
            {
                Sounds.Own(__instance.m_shieldHitEffects, Category.ShieldHits);
                Sounds.Own(__instance.m_shieldLowLoop, Category.ShieldHum);
                Sounds.Own(__instance.m_shieldStart, Category.ShieldHum);
                Sounds.Own(__instance.m_shieldStop, Category.ShieldHum);
                if (__instance.m_shieldDome != null)
                {
                    foreach (ZSFX sfx in __instance.m_shieldDome.GetComponentsInChildren<ZSFX>(true))
                        Sounds.TrackSfx(sfx, Category.ShieldHum);
                }
            }

            // The smelter and the blast furnace share a component
            [HarmonyPostfix, HarmonyPatch(typeof(Smelter), "Awake")]
            private static void SmelterAwake(Smelter __instance)
            {
                // Category.Of tells the two apart by prefab name, smelter or blastfurnace. Any
                // other prefab with this component goes through the component table and ends in
                // Other unless one of the listed components matches.
                Sounds.Own(__instance.m_produceEffects, Category.Of(__instance));
            }

            /// <summary>
            /// Runs after every effect creation in the game; Sounds.Spawned returns at once for
            /// lists that were never registered with Own.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
            private static void EffectCreate(EffectList __instance, GameObject[] __result)
            {
                Sounds.Spawned(__instance, __result);
            }
        }

        // Adds a clone of the game's Settings button to the pause menu.

        private static class MenuPatches
        {
            /// <summary>
            /// The new button is a copy of the game's Settings button, so it takes the same look.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(Menu), "Start")]
            private static void MenuStart(Menu __instance)
            {
                try
                {
                    Button src = __instance.m_settingsButton;
                    if (src == null)
                    {
                        Log.LogWarning("The game's Settings button was not found, "
                            + "no menu button added.");
                        return;
                    }

                    GameObject copy = Instantiate(src.gameObject,
                        src.transform.parent, false);
                    Button button = copy.GetComponent<Button>();
                    button.name = "BaseVolumeControl_Button";
                    // Index + 1 places the copy directly after the original in the parent's child
                    // order.
                    button.transform.SetSiblingIndex(src.transform.GetSiblingIndex() + 1);
                    // A fresh click event replaces whatever listeners came with the copy, so
                    // pressing it runs only the listener added next.
                    button.onClick = new Button.ButtonClickedEvent();
                    button.onClick.AddListener(() => SettingsWindow.OpenFromMenu(__instance));

                    // The label search includes inactive children; a button without a TMP text
                    // keeps the copied caption.
                    TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
                    if (label != null)
                        label.text = Tr.Translate("Building sounds");
                }
                catch (Exception e)
                {
                    // A failure here only leaves the menu without the extra button.
                    Log.LogError("Could not add the menu button: " + e);
                }
            }

            /// <summary>
            /// Returning false from a prefix skips the game's Menu.Update, so it does not run while
            /// SettingsWindow.Current is set.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(Menu), "Update")]
            private static bool MenuUpdate() => SettingsWindow.Current == null;

            // Cancel when the menu closes for any other reason.
            [HarmonyPostfix, HarmonyPatch(typeof(Menu), "Hide")]
            private static void MenuHide()
            {
                if (SettingsWindow.Current != null)
                    SettingsWindow.Current.Cancel();
            }
        }
    }

    /// <summary>
    /// Keeps every sound this plugin scales. Track stores a sound's unscaled volume and distances
    /// the first time it is seen, and Apply always computes from those stored values, so repeated
    /// applies never compound.
    /// </summary>
    internal static class Sounds
    {
        /// <summary>
        /// The volume and distances here are the values at 100 percent; minDistance and maxDistance
        /// line up index by index with sources.
        /// </summary>
        private sealed class Entry
        {
            public UnityEngine.Object target;
            public float volume;
            public AudioSource[] sources;
            public float[] minDistance;
            public float[] maxDistance;
            public Category category;
        }

        /// <summary>
        /// Keyed by GetInstanceID, so a sound reported by two hooks maps to one entry.
        /// </summary>
        private static readonly Dictionary<int, Entry> tracked = new Dictionary<int, Entry>();
        /// <summary>
        /// Reused scratch list: Purge gathers keys first because removing from a dictionary while
        /// enumerating it throws.
        /// </summary>
        private static readonly List<int> dead = new List<int>();

        // Effect lists whose spawned sounds belong to a category.
        private static readonly ConditionalWeakTable<EffectList, Category> effectOwners =
            new ConditionalWeakTable<EffectList, Category>();

        /// <summary>
        /// ConditionalWeakTable.Add throws on an existing key, so any earlier owner is removed
        /// first and the latest call wins; the table does not keep the lists alive.
        /// </summary>
        internal static void Own(EffectList list, Category category)
        {
            if (list == null) return;
            effectOwners.Remove(list);
            effectOwners.Add(list, category);
        }

        /// <summary>
        /// Null objects in created are skipped; every ZSFX in each object and its children,
        /// inactive ones included, is tracked in the owning category.
        /// </summary>
        internal static void Spawned(EffectList list, GameObject[] created)
        {
            if (created == null || !effectOwners.TryGetValue(list, out Category category))
                return;
            foreach (GameObject go in created)
            {
                if (go == null) continue;
                foreach (ZSFX sfx in go.GetComponentsInChildren<ZSFX>(true))
                    TrackSfx(sfx, category);
            }
        }

        /// <summary>
        /// The ZSFX's current volume modifier is taken as its 100 percent volume; a ZSFX without an
        /// AudioSource gets an empty source list, so only its volume is scaled.
        /// </summary>
        internal static void TrackSfx(ZSFX sfx, Category category)
        {
            AudioSource source = sfx.GetComponent<AudioSource>();
            Track(sfx, sfx.GetVolumeModifier(),
                source != null ? new[] { source } : Array.Empty<AudioSource>(), category);
        }

        /// <summary>
        /// Remembers the sound as it sounds at 100 percent and applies the
        /// current settings to it.
        /// </summary>
        internal static void Track(UnityEngine.Object target, float volume, AudioSource[] sources,
            Category category)
        {
            // On first sight the base values are stored; later calls keep them and only change the
            // category, because the live volume modifier has already been scaled by an earlier
            // Apply.
            int key = target.GetInstanceID();
            Entry entry;
            if (!tracked.TryGetValue(key, out entry))
            {
                // Every 512th new entry triggers a Purge, which resets the counter, so entries of
                // destroyed objects do not pile up between ApplyAll calls.
                if (++addedSincePurge >= 512)
                    Purge();
                entry = new Entry
                {
                    target = target,
                    volume = volume,
                    sources = sources,
                    minDistance = new float[sources.Length],
                    maxDistance = new float[sources.Length]
                };
                for (int i = 0; i < sources.Length; i++)
                {
                    // A null source keeps 0 in both arrays, and Apply skips it as well.
                    if (sources[i] != null)
                    {
                        entry.minDistance[i] = sources[i].minDistance;
                        entry.maxDistance[i] = sources[i].maxDistance;
                    }
                }
                tracked[key] = entry;
            }
            // The category is set on every call, so a later hook can move a sound, as ShieldStart
            // does with dome sounds.
            entry.category = category;
            Apply(entry);
        }

        private static void Apply(Entry e)
        {
            // For example, base volume 0.6 with factor 0.4 sets 0.24. Only ZSFX and Windmill
            // targets get a volume; any other target has only its range scaled.
            float volume = e.volume * BaseVolumeControlPlugin.VolumeFactor(e.category);
            if (e.target is ZSFX sfx)
                sfx.SetVolumeModifier(volume);
            else if (e.target is Windmill wind)
                wind.m_maxVol = volume;

            // Range is scaled from the stored distances: min 2 and max 40 at 50 percent become 1
            // and 20, and return to 2 and 40 at 100.
            float range = BaseVolumeControlPlugin.RangeFactor(e.category);
            for (int i = 0; i < e.sources.Length; i++)
            {
                AudioSource source = e.sources[i];
                if (source == null) continue;
                source.minDistance = e.minDistance[i] * range;
                source.maxDistance = e.maxDistance[i] * range;
            }
        }

        /// <summary>
        /// Counts entries added since the last Purge; Track checks it.
        /// </summary>
        private static int addedSincePurge;

        /// <summary>Drops sounds that belonged to removed buildings.</summary>
        private static void Purge()
        {
            addedSincePurge = 0;
            dead.Clear();
            foreach (KeyValuePair<int, Entry> kv in tracked)
            {
                // Unity's == null is true for destroyed objects, which is how entries of removed
                // buildings are found.
                if (kv.Value.target == null)
                    dead.Add(kv.Key);
            }
            foreach (int key in dead)
                tracked.Remove(key);
        }

        /// <summary>
        /// Purges first so no destroyed target is written to, then reapplies the current factors to
        /// every remaining entry.
        /// </summary>
        internal static void ApplyAll()
        {
            Purge();
            foreach (Entry e in tracked.Values)
                Apply(e);
        }
    }

    /// <summary>
    /// The headed groups of the settings window, in the order of Category.Groups.
    /// </summary>
    internal enum Group
    {
        Protection,
        Travel,
        Production,
        FarmAndKitchen,
        FireAndLight,
        EverythingElse
    }

    /// <summary>
    /// One settings category holds its labels, default volume, cfg section name and the prefab
    /// names that map to it. The static instances form the full set; All fixes their order in the
    /// cfg, and Of maps a building to one of them.
    /// </summary>
    internal sealed class Category
    {
        public readonly string EnglishName;
        public readonly string HelpEn;
        public readonly Group Group;
        /// <summary>
        /// gameName is a localization key of the game and is used only for Name.
        /// </summary>
        private readonly string gameName;
        /// <summary>
        /// Only ShieldHum passes 0 here, so its hum is silent until raised; every other category
        /// starts at 100.
        /// </summary>
        private readonly int defaultVolume;
        private readonly string cfgName;
        /// <summary>
        /// Exact prefab names, without "(Clone)", that Of maps to this category.
        /// </summary>
        private readonly string[] prefabs;
        /// <summary>
        /// Both entries stay null until Bind runs from the plugin's Awake.
        /// </summary>
        public ConfigEntry<int> VolumeEntry;
        public ConfigEntry<int> RangeEntry;

        /// <summary>
        /// With no prefabs given, params makes an empty array, so Of can loop over it safely;
        /// cfgName defaults to the English name.
        /// </summary>
        private Category(string en, Group group, string helpEn, string gameName = null,
            int volume = 100, string cfgName = null, params string[] prefabs)
        {
            EnglishName = en;
            Group = group;
            HelpEn = helpEn;
            this.gameName = gameName;
            defaultVolume = volume;
            this.cfgName = cfgName ?? en;
            this.prefabs = prefabs;
        }

        /// <summary>
        /// Uses the game's own name of the thing when there is one, so every
        /// translation the game already ships is used as is.
        /// </summary>
        public string Name => gameName == null ? Tr.Translate(EnglishName) : Tr.GameText(gameName, EnglishName);

        public string Help => Tr.Translate(HelpEn);

        public void Bind(ConfigFile config, int number)
        {
            // Beehives, tenth in All, gets number 11 and the section "11 - Beehives". The section
            // text is the key in the file, so renaming cfgName or reordering All puts the values
            // under a new section.
            string section = string.Format("{0:00} - {1}", number, cfgName);
            VolumeEntry = config.Bind(section, "Volume", defaultVolume,
                new ConfigDescription(
                    "Volume of " + EnglishName.ToLowerInvariant() + " in percent (0 = silent, 100 = normal).",
                    new AcceptableValueRange<int>(0, 100)));
            // Range starts at 10 percent, not 0, so a sound's reach can be shortened but never cut
            // to zero; every category starts at 100.
            RangeEntry = config.Bind(section, "Hearing range", 100,
                new ConfigDescription(
                    "How far " + EnglishName.ToLowerInvariant() + " can be heard, in percent of the normal distance.",
                    new AcceptableValueRange<int>(10, 100)));
        }

        // The order of the list sets the section numbers in the cfg

        public static readonly Category ShieldHum = new Category("Shield generator hum",
            Group.Protection,
            "The constant hum of the shield generator and its dome, its start and stop, and the low fuel warning.",
            volume: 0, prefabs: "piece_shieldgenerator");
        public static readonly Category ShieldHits = new Category("Shield generator hits",
            Group.Protection,
            "The sound of enemies and projectiles hitting the dome.");
        public static readonly Category Portals = new Category("Portals", Group.Travel,
            "The hum of portals.");
        public static readonly Category Smelter = new Category("Smelter", Group.Production,
            "The roar of the smelter and the sound of each finished bar.",
            gameName: "piece_smelter", prefabs: "smelter");
        public static readonly Category BlastFurnace = new Category("Blast furnace",
            Group.Production,
            "The roar of the blast furnace and the sound of each finished bar.",
            gameName: "piece_blastfurnace", prefabs: "blastfurnace");
        public static readonly Category Kiln = new Category("Charcoal kiln", Group.Production,
            "The fire of the charcoal kiln and the sound of each piece of coal.",
            gameName: "piece_charcoalkiln", prefabs: "charcoal_kiln");
        public static readonly Category Eitr = new Category("Eitr refinery", Group.Production,
            "The eitr refinery at work and the sound of each finished eitr.",
            gameName: "piece_eitrrefinery", prefabs: "eitrrefinery");
        public static readonly Category Spinning = new Category("Spinning wheel",
            Group.Production,
            "The spinning wheel turning and the sound of each finished thread.",
            gameName: "piece_spinningwheel", prefabs: "piece_spinningwheel");
        public static readonly Category Windmill = new Category("Windmill", Group.Production,
            "The creaking sails of the windmill and the sound of each finished flour.",
            gameName: "piece_windmill", prefabs: "windmill");
        /// <summary>
        /// cfgName keeps the section as "Beehives", while the displayed name also mentions nests.
        /// </summary>
        public static readonly Category Beehives = new Category("Beehives and nests",
            Group.FarmAndKitchen,
            "The buzzing of bees in beehives and the birds of bird nests.",
            cfgName: "Beehives", prefabs: "piece_birdnest");
        public static readonly Category Fermenters = new Category("Fermenters",
            Group.FarmAndKitchen,
            "The bubbling of fermenters.");
        public static readonly Category Sap = new Category("Sap extractors",
            Group.FarmAndKitchen,
            "Sap extractors on Yggdrasil roots.");
        public static readonly Category Obliterators = new Category("Obliterators",
            Group.Production,
            "The obliterator and its lightning.");
        public static readonly Category Ships = new Category("Ships", Group.Travel,
            "Creaking hulls, sails and water around ships, also while sailing.");
        public static readonly Category Fires = new Category("Fires and torches",
            Group.FireAndLight,
            "The crackle of campfires, hearths, braziers, torches and sconces.",
            prefabs: "piece_EternalPyre");
        public static readonly Category Cooking = new Category("Cooking stations",
            Group.FarmAndKitchen,
            "Food sizzling on cooking stations and in the oven.");
        public static readonly Category Other = new Category("Other buildings",
            Group.EverythingElse,
            "Constant sounds of any other building that is not in the list above.");
        /// <summary>
        /// Several prefab names map to one category through the params array.
        /// </summary>
        public static readonly Category Crafting = new Category("Forges and tables",
            Group.Production,
            "The hum and fire of the forge, the black forge and the galdr table.",
            prefabs: new[] { "forge", "blackforge", "piece_magetable" });
        public static readonly Category Frost = new Category("Frost foundry and kiln",
            Group.Production,
            "The frost foundry and the frost kiln at work.",
            prefabs: new[] { "piece_FrostFoundry", "piece_FrostKiln" });
        public static readonly Category Wards = new Category("Wards", Group.Protection,
            "The hum of an active ward.",
            prefabs: new[] { "guard_stone", "dverger_guardstone" });
        public static readonly Category Cauldrons = new Category("Cauldrons",
            Group.FarmAndKitchen,
            "Bubbling cauldrons and mead cauldrons over the fire.",
            prefabs: new[] { "piece_cauldron", "piece_MeadCauldron" });
        public static readonly Category HotTub = new Category("Hot tub", Group.EverythingElse,
            "The water and the fire of the hot tub.",
            gameName: "piece_bathtub", prefabs: "piece_bathtub");
        public static readonly Category Carts = new Category("Carts and sleds", Group.Travel,
            "Wheels and runners of carts and sleds.",
            prefabs: new[] { "Cart", "Sled" });
        public static readonly Category Siege = new Category("Siege engines", Group.Protection,
            "The battering ram and the catapult.",
            prefabs: new[] { "BatteringRam", "Catapult" });

        /// <summary>
        /// A category left out of this array would never be bound, and its null entries would fail
        /// in VolumeFactor and RangeFactor.
        /// </summary>
        public static readonly Category[] All =
        {
            ShieldHum, ShieldHits, Portals,
            Smelter, BlastFurnace, Kiln, Eitr, Spinning, Windmill, Beehives,
            Fermenters, Sap, Obliterators, Ships, Fires, Cooking,
            Other, Crafting, Frost, Wards, Cauldrons, HotTub, Carts, Siege
        };

        /// <summary>
        /// The second value is the English heading text of each group.
        /// </summary>
        public static readonly (Group group, string key)[] Groups =
        {
            (Group.Protection, "Protection"),
            (Group.Travel, "Travel"),
            (Group.Production, "Production"),
            (Group.FarmAndKitchen, "Farm and kitchen"),
            (Group.FireAndLight, "Fire and light"),
            (Group.EverythingElse, "Everything else")
        };

        /// <summary>
        /// Built on the first call to Of from every prefab name in All; a name listed twice maps to
        /// the category that comes later in All.
        /// </summary>
        private static Dictionary<string, Category> byPrefab;

        /// <summary>
        /// Looks the building up by its prefab name first, then by its
        /// components, and falls back to the other buildings.
        /// </summary>
        public static Category Of(Component building)
        {
            if (byPrefab == null)
            {
                byPrefab = new Dictionary<string, Category>();
                foreach (Category c in All)
                {
                    foreach (string name in c.prefabs)
                        byPrefab[name] = c;
                }
            }
            // Names are compared exactly, case included, after "(Clone)" is cut:
            // "piece_cauldron(Clone)" finds Cauldrons.
            if (byPrefab.TryGetValue(PrefabName(building.gameObject), out Category category))
                return category;

            // The table is checked in array order and the first match wins; only components on the
            // building's own GameObject count.
            foreach ((Type type, Category c) in byComponent)
            {
                if (building.GetComponent(type) != null)
                    return c;
            }
            return Other;
        }

        private static readonly (Type type, Category c)[] byComponent =
        {
            (typeof(ShieldGenerator), ShieldHum),
            (typeof(TeleportWorld), Portals),
            (typeof(PrivateArea), Wards),
            (typeof(Beehive), Beehives),
            (typeof(Fermenter), Fermenters),
            (typeof(SapCollector), Sap),
            (typeof(Incinerator), Obliterators),
            (typeof(Ship), Ships),
            (typeof(Fireplace), Fires),
            (typeof(CookingStation), Cooking),
        };

        /// <summary>
        /// "forge(Clone)" gives "forge", and "Cart (Clone)" gives "Cart" after TrimEnd; a name
        /// without "(Clone)" is returned unchanged.
        /// </summary>
        private static string PrefabName(GameObject go)
        {
            string name = go.name;
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return clone < 0 ? name : name.Substring(0, clone).TrimEnd();
        }
    }
}
