/*
 * Lets a Valheim player set the loudness and hearing range of building sounds by category. Awake
 * binds one general section and a volume and range setting per category, fills the lookup tables
 * and installs the Harmony postfixes below. Those postfixes catch sound sources as pieces,
 * windmills, shield generators and smelters start, or as registered effect lists spawn instances.
 * Each source gets a category, and its base volume and falloff distances go into a table keyed by
 * instance id. Apply always scales the recorded base values, so applying again never compounds.
 * Any setting change or mute toggle sweeps destroyed sources and reapplies every entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BaseVolumeControl;

[BepInPlugin(Guid, Name, Version)]
[BepInProcess("valheim.exe")]
public class BaseVolumeControlPlugin : BaseUnityPlugin
{
  /// <summary>
  /// Also used as the Harmony instance id in Awake.
  /// </summary>
  public const string Guid = "BaseVolumeControl";
  public const string Name = "Base Volume Control";
  public const string Version = "1.1.0";

  // Order is the order of the settings sections. The shield hum starts silent.
  private static readonly Category[] Categories =
  [
    new() { Key = "shield_hum", En = "Shield generator hum", Ru = "Гул защитного купола", Volume = 0, Prefabs = ["piece_shieldgenerator"] },
    new() { Key = "shield_hits", En = "Shield generator hits", Ru = "Удары по куполу", Volume = 100 },
    new() { Key = "portals", En = "Portals", Ru = "Порталы", Volume = 100 },
    new() { Key = "smelter", En = "Smelter", Ru = "Плавильня", Volume = 100, Prefabs = ["smelter"] },
    new() { Key = "blastfurnace", En = "Blast furnace", Ru = "Доменная печь", Volume = 100, Prefabs = ["blastfurnace"] },
    new() { Key = "kiln", En = "Charcoal kiln", Ru = "Угольная печь", Volume = 100, Prefabs = ["charcoal_kiln"] },
    new() { Key = "eitr", En = "Eitr refinery", Ru = "Очиститель эйтира", Volume = 100, Prefabs = ["eitrrefinery"] },
    new() { Key = "spinning", En = "Spinning wheel", Ru = "Прялка", Volume = 100, Prefabs = ["piece_spinningwheel"] },
    new() { Key = "windmill", En = "Windmill", Ru = "Мельница", Volume = 100, Prefabs = ["windmill"] },
    new() { Key = "beehive", En = "Beehives", Ru = "Ульи", Volume = 100 },
    new() { Key = "fermenter", En = "Fermenters", Ru = "Ферментёры", Volume = 100 },
    new() { Key = "sap", En = "Sap extractors", Ru = "Сокосборники", Volume = 100 },
    new() { Key = "obliterator", En = "Obliterators", Ru = "Утилизаторы", Volume = 100 },
    new() { Key = "ships", En = "Ships", Ru = "Корабли", Volume = 100 },
    new() { Key = "fires", En = "Fires and torches", Ru = "Костры и факелы", Volume = 100 },
    new() { Key = "cooking", En = "Cooking stations", Ru = "Готовка", Volume = 100 },
    new() { Key = "other", En = "Other buildings", Ru = "Остальные постройки", Volume = 100 },
  ];

  /// <summary>
  /// Filled in Awake from Categories; VolumeFactor and RangeFactor look up here and fall back to a
  /// factor of 1 for any key not found.
  /// </summary>
  private static readonly Dictionary<string, Category> byKey = [];
  /// <summary>
  /// Consulted before any component check in CategoryOf, so a listed prefab keeps its category
  /// whatever it carries; a prefab listed twice keeps the later category.
  /// </summary>
  private static readonly Dictionary<string, string> byPrefab = [];

  private static ConfigEntry<bool> modEnabled = null!;
  private static ConfigEntry<int> masterVolume = null!;
  private static ConfigEntry<KeyboardShortcut> muteKey = null!;

  /// <summary>
  /// Not stored in the config, so it starts false on every launch.
  /// </summary>
  private static bool muted;

  // Whether the game runs in Russian; the settings and messages then show in Russian.
  private static bool russian;

  // One entry per sound source. The game creates and destroys these constantly, so the table is swept now and then.
  private static readonly Dictionary<int, Entry> tracked = [];
  /// <summary>
  /// Counts new entries since the last sweep; Track triggers Purge at 512.
  /// </summary>
  private static int addedSincePurge;

  // An EffectList only knows its asset; the category is recorded when the list is created.
  private static readonly ConditionalWeakTable<EffectList, string> effectOwners = new();

  /// <summary>
  /// Reused buffer: keys are collected first because the dictionary cannot be changed while it is
  /// enumerated.
  /// </summary>
  private static readonly List<int> dead = [];

  private void Awake()
  {
    // Must run before the Describe calls below, which read this flag.
    russian = PlatformPrefs.GetString("language", "English") == "Russian";

    modEnabled = Config.Bind("1 - General", "Enabled", true, Describe("Apply the settings below. Off plays every sound at its normal volume and range.",
      "Включить", "Применять настройки ниже. Выключено: все звуки как в обычной игре.", order: 100, sectionRu: "1 - Общее"));
    masterVolume = Config.Bind("1 - General", "All buildings volume", 100, Describe("Volume of every building sound in percent, on top of each building's own volume.",
      "Громкость всех построек", "Общая громкость всех построек в процентах, поверх громкости каждой.", order: 99, sectionRu: "1 - Общее", range: new AcceptableValueRange<int>(0, 100)));
    muteKey = Config.Bind("1 - General", "Mute hotkey", new KeyboardShortcut(KeyCode.ScrollLock), Describe("Press to silence every building sound, press again to bring them back.",
      "Клавиша тишины", "Нажмите, чтобы заглушить все постройки, ещё раз — чтобы вернуть звук.", order: 98, sectionRu: "1 - Общее"));

    // Reapplying on every change makes edits take effect on sounds that are already playing.
    modEnabled.SettingChanged += (_, _) => ApplyAll();
    masterVolume.SettingChanged += (_, _) => ApplyAll();

    for (int index = 0; index < Categories.Length; index++)
    {
      Category category = Categories[index];
      // The numbered prefix keeps the sections in this order after the general one.
      string section = $"{index + 2:00} - {category.En}";
      string sectionRu = $"{index + 2:00} - {category.Ru}";
      // The default comes from Category.Volume, so the shield hum starts at 0; once a value is
      // saved in the config file, BepInEx uses that instead.
      category.VolumeEntry = Config.Bind(section, "Volume", category.Volume,
        Describe($"Volume of {category.En.ToLowerInvariant()} in percent (0 = silent, 100 = normal).", "Громкость", "Громкость в процентах: 0 — тишина, 100 — как в игре.", order: 2, sectionRu: sectionRu, range: new AcceptableValueRange<int>(0, 100)));
      // The range is limited to 10–100, so a sound can be made to carry less far, never further.
      category.RangeEntry = Config.Bind(section, "Hearing range", 100,
        Describe($"How far {category.En.ToLowerInvariant()} can be heard, in percent of the normal distance.", "Дальность слышимости", "На каком расстоянии слышно, в процентах от обычного.", order: 1, sectionRu: sectionRu, range: new AcceptableValueRange<int>(10, 100)));
      category.VolumeEntry.SettingChanged += (_, _) => ApplyAll();
      category.RangeEntry.SettingChanged += (_, _) => ApplyAll();

      byKey[category.Key] = category;

      foreach (string prefab in category.Prefabs)
        byPrefab[prefab] = category.Key;
    }

    // Patching only this type picks up the static methods marked with HarmonyPatch below.
    new Harmony(Guid).PatchAll(typeof(BaseVolumeControlPlugin));
  }

  // Shows the setting in Russian when the game runs in Russian, in English otherwise.
  private static ConfigDescription Describe(string en, string nameRu, string ru, int order, string? sectionRu, AcceptableValueBase? range = null)
  {
    ConfigurationManagerAttributes attributes = new()
    {
      Order = order,
    };

    if (russian)
    {
      attributes.DispName = nameRu;
      attributes.Description = ru;
      attributes.Category = sectionRu;
    }

    // The English text always goes into the config file; the Russian text only reaches
    // ConfigurationManager through the attributes.
    return new ConfigDescription(en, range, attributes);
  }

  private void Update()
  {
    // IsDown fires once on the frame the key goes down, so holding the key toggles only once.
    if (!muteKey.Value.IsDown() || Typing())
      return;

    muted = !muted;
    ApplyAll();

    string text = muted
      ? (russian ? "Звуки построек выключены" : "Building sounds muted")
      : (russian ? "Звуки построек включены" : "Building sounds back");

    // With no local player, for example in the main menu, the toggle still applies but no message
    // is shown.
    Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, text);
  }

  // A bare key is not a shortcut while someone is typing into the chat or the console.
  private static bool Typing()
  {
    return Chat.instance != null && Chat.instance.HasFocus() || Console.IsVisible() || TextInput.IsVisible();
  }

  private static float VolumeFactor(string category)
  {
    if (!modEnabled.Value || !byKey.TryGetValue(category, out Category entry))
      return 1f;

    // Example: general 50 and category 80 give 0.5 × 0.8 = 0.4. Mute gives 0, but only while the
    // mod is enabled.
    return muted ? 0f : masterVolume.Value / 100f * entry.VolumeEntry.Value / 100f;
  }

  private static float RangeFactor(string category)
  {
    if (!modEnabled.Value || !byKey.TryGetValue(category, out Category entry))
      return 1f;

    // Unlike volume, the range ignores mute.
    return entry.RangeEntry.Value / 100f;
  }

  // An instantiated piece is named after its prefab with "(Clone)" attached.
  private static string PrefabName(GameObject go)
  {
    string name = go.name;
    int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);

    // Example: "smelter(Clone)" becomes "smelter"; a name without the marker is returned
    // unchanged.
    return clone < 0 ? name : name.Substring(0, clone).TrimEnd();
  }

  private static string CategoryOf(Component piece)
  {
    // Checks run in order and the first match wins, so a piece with both a Fireplace and a
    // CookingStation counts as "fires".
    if (byPrefab.TryGetValue(PrefabName(piece.gameObject), out string category))
      return category;

    if (piece.GetComponent<ShieldGenerator>())
      return "shield_hum";

    if (piece.GetComponent<TeleportWorld>())
      return "portals";

    if (piece.GetComponent<Beehive>())
      return "beehive";

    if (piece.GetComponent<Fermenter>())
      return "fermenter";

    if (piece.GetComponent<SapCollector>())
      return "sap";

    if (piece.GetComponent<Incinerator>())
      return "obliterator";

    if (piece.GetComponent<Ship>())
      return "ships";

    if (piece.GetComponent<Fireplace>())
      return "fires";

    if (piece.GetComponent<CookingStation>())
      return "cooking";

    return "other";
  }

  // A sound source on a building piece takes the category of that piece.
  [HarmonyPostfix]
  [HarmonyPatch(typeof(ZSFX), "Awake")]
  private static void SfxAwake(ZSFX __instance)
  {
    // Sound sources without a Piece above them are never tracked and keep their game volume.
    Piece piece = __instance.GetComponentInParent<Piece>();
    if (piece != null)
      TrackSfx(__instance, CategoryOf(piece));
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(Windmill), "Start")]
  private static void WindmillStart(Windmill __instance)
  {
    // The windmill's base volume is m_maxVol as it is at Start; Apply then overwrites m_maxVol
    // with the scaled value.
    Track(__instance, __instance.m_maxVol, __instance.m_sfxLoops, "windmill");
  }

  // Hits on the shield get their own category; the other shield sounds and the dome count as the hum.
  [HarmonyPostfix]
  [HarmonyPatch(typeof(ShieldGenerator), "Start")]
  private static void ShieldStart(ShieldGenerator __instance)
  {
    // Only registers the lists; their sounds are tracked when EffectCreate runs for them later.
    Own(__instance.m_shieldHitEffects, "shield_hits");
    Own(__instance.m_shieldLowLoop, "shield_hum");
    Own(__instance.m_shieldStart, "shield_hum");
    Own(__instance.m_shieldStop, "shield_hum");

    if (__instance.m_shieldDome != null)
      foreach (ZSFX sfx in __instance.m_shieldDome.GetComponentsInChildren<ZSFX>(true))
        TrackSfx(sfx, "shield_hum");
  }

  // Smelter, furnace, kiln and refinery: the production sound takes the building's category.
  [HarmonyPostfix]
  [HarmonyPatch(typeof(Smelter), "Awake")]
  private static void SmelterAwake(Smelter __instance)
  {
    // The prefab table separates smelter, blast furnace, kiln and refinery; any other smelter-type
    // piece falls through to the component checks.
    Own(__instance.m_produceEffects, CategoryOf(__instance));
  }

  // Records the category for the sounds later created from this list.
  private static void Own(EffectList list, string category)
  {
    if (list is null)
      return;

    // ConditionalWeakTable.Add throws on an existing key, so a list registered again gets its
    // category replaced instead. The weak keys do not keep lists alive.
    effectOwners.Remove(list);
    effectOwners.Add(list, category);
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(EffectList), "Create")]
  private static void EffectCreate(EffectList __instance, GameObject[] __result)
  {
    // Only lists registered through Own are handled; every other effect list passes through
    // untouched.
    if (__result is null || !effectOwners.TryGetValue(__instance, out string category))
      return;

    foreach (GameObject effect in __result)
      if (effect != null)
        foreach (ZSFX sfx in effect.GetComponentsInChildren<ZSFX>(true))
          TrackSfx(sfx, category);
  }

  private static void TrackSfx(ZSFX sfx, string category)
  {
    AudioSource source = sfx.GetComponent<AudioSource>();
    // The current modifier becomes the base volume only when the source is new to the table.
    Track(sfx, sfx.GetVolumeModifier(), source != null ? [source] : [], category);
  }

  private static void Track(UnityEngine.Object target, float volume, AudioSource[] sources, string category)
  {
    int id = target.GetInstanceID();

    // An existing entry keeps its base volume and distances, so a second call does not treat an
    // already scaled value as the base. For example, a ZSFX first tracked in SfxAwake and then
    // spawned from an owned list only changes category.
    if (!tracked.TryGetValue(id, out Entry entry))
    {
      if (++addedSincePurge >= 512)
        Purge();

      sources ??= [];
      entry = new Entry
      {
        target = target,
        volume = volume,
        sources = sources,
        minDistance = new float[sources.Length],
        maxDistance = new float[sources.Length],
      };

      for (int index = 0; index < sources.Length; index++)
      {
        // A null source keeps zero distances and is skipped in Apply.
        if (sources[index] != null)
        {
          entry.minDistance[index] = sources[index].minDistance;
          entry.maxDistance[index] = sources[index].maxDistance;
        }
      }

      tracked[id] = entry;
    }

    // Set for both new and existing entries, so the last caller decides the category.
    entry.category = category;
    Apply(entry);
  }

  private static void Apply(Entry e)
  {
    // Example: base 0.8 with a factor of 0.4 gives a modifier of 0.32.
    float volume = e.volume * VolumeFactor(e.category);

    if (e.target is ZSFX sfx)
      sfx.SetVolumeModifier(volume);
    else if (e.target is Windmill windmill)
      windmill.m_maxVol = volume;

    float range = RangeFactor(e.category);
    for (int index = 0; index < e.sources.Length; index++)
    {
      AudioSource source = e.sources[index];
      if (source != null)
      {
        // Always scaled from the recorded originals: a max distance of 40 at 50% becomes 20, and
        // going back to 100% restores 40.
        source.minDistance = e.minDistance[index] * range;
        source.maxDistance = e.maxDistance[index] * range;
      }
    }
  }

  private static void Purge()
  {
    addedSincePurge = 0;
    dead.Clear();

    foreach (KeyValuePair<int, Entry> pair in tracked)
      if (pair.Value.target == null)
        dead.Add(pair.Key);

    foreach (int id in dead)
      tracked.Remove(id);
  }

  private static void ApplyAll()
  {
    // Sweeping first keeps Apply from touching destroyed targets.
    Purge();

    foreach (Entry entry in tracked.Values)
      Apply(entry);
  }

  private sealed class Category
  {
    // Prefab names that belong to this category whatever components they carry.
    public string[] Prefabs = [];
    public string Key = "";
    public string En = "";
    public string Ru = "";
    /// <summary>
    /// Default percent used when the config entry is first created.
    /// </summary>
    public int Volume;
    public ConfigEntry<int> VolumeEntry = null!;
    public ConfigEntry<int> RangeEntry = null!;
  }

  private sealed class Entry
  {
    // ZSFX is the game's own sound source: it keeps the settable volume. The windmill keeps its own maximum volume.
    // The falloff distances of the Unity audio sources are adjusted directly.
    public UnityEngine.Object target = null!;
    /// <summary>
    /// Base volume captured when the source was first tracked, before any scaling.
    /// </summary>
    public float volume;
    public AudioSource[] sources = [];
    /// <summary>
    /// Original falloff distances, parallel to sources by index.
    /// </summary>
    public float[] minDistance = [];
    public float[] maxDistance = [];
    public string category = "";
  }
}
