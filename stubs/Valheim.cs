// Stand-in for Valheim's own classes that the plugin names: plain components with the fields that
// the plugin reads. Fields that the game fills before Awake have initialisers; the methods that the
// plugin patches are NoInlining, so that a patch holds whoever calls them. The menus, the chat and
// the message hud do only what the plugin and the host (example/) need of them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZSFX : MonoBehaviour
{
    private float m_volumeModifier = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    public float GetVolumeModifier() => m_volumeModifier;
    public void SetVolumeModifier(float volume) => m_volumeModifier = volume;
}

public class Piece : MonoBehaviour { }

public class Windmill : MonoBehaviour
{
    public AudioSource[] m_sfxLoops = new AudioSource[0];
    public float m_maxVol = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class ShieldGenerator : MonoBehaviour
{
    public GameObject m_shieldDome;
    public EffectList m_shieldHitEffects = new EffectList();
    public EffectList m_shieldLowLoop = new EffectList();
    public EffectList m_shieldStart = new EffectList();
    public EffectList m_shieldStop = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class Smelter : MonoBehaviour
{
    public EffectList m_produceEffects = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>Instantiates every prefab of the list under the parent and returns the copies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject[] Create(Transform baseParent)
    {
        GameObject[] created = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < created.Length; i++)
            created[i] = UnityEngine.Object.Instantiate(m_effectPrefabs[i].m_prefab, baseParent, false);
        return created;
    }
}

public class TeleportWorld : MonoBehaviour { }
public class PrivateArea : MonoBehaviour { }
public class Beehive : MonoBehaviour { }
public class Fermenter : MonoBehaviour { }
public class SapCollector : MonoBehaviour { }
public class Incinerator : MonoBehaviour { }
public class Ship : MonoBehaviour { }
public class Fireplace : MonoBehaviour { }
public class CookingStation : MonoBehaviour { }

/// <summary>The pause menu: open while its root is active.</summary>
public class Menu : MonoBehaviour
{
    public Button m_settingsButton;
    public GameObject m_settingsPrefab;
    public Transform m_root;
    public Transform m_menuDialog;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        // Esc closes the open menu.
        if (m_root.gameObject.activeSelf && Input.GetKeyDown(KeyCode.Escape))
            Hide();
    }

    public void Show()
    {
        m_root.gameObject.SetActive(true);
        m_menuDialog.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => m_root.gameObject.SetActive(false);
}

/// <summary>The main menu.</summary>
public class FejdStartup : MonoBehaviour
{
    public GameObject m_settingsPrefab;
    public GameObject m_mainMenu;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class Settings : MonoBehaviour
{
    public Button m_backButton;
    public GameObject m_settingsPanel;
}

namespace Valheim.SettingsGui
{
    public class AudioSettings : MonoBehaviour
    {
        public Slider m_sfxVolumeSlider;
        public TMP_Text m_sfxVolumeText;
        public Toggle m_continousMusic;
    }
}

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

public class PlatformSpecificLocalization : MonoBehaviour { }

/// <summary>The game's stored preferences, here kept in memory for the session.</summary>
public static class PlatformPrefs
{
    private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public static string GetString(string key, string defaultValue) =>
        values.TryGetValue(key, out string value) ? value : defaultValue;

    public static void SetString(string key, string value) => values[key] = value;
}

/// <summary>
/// The game's localisation, holding a few of the game's own words for buildings. A word it does
/// not have comes back as "[key]".
/// </summary>
public class Localization
{
    private static readonly Dictionary<string, Dictionary<string, string>> words =
        new Dictionary<string, Dictionary<string, string>>
        {
            ["English"] = new Dictionary<string, string>
            {
                ["piece_smelter"] = "Smelter", ["piece_blastfurnace"] = "Blast furnace",
                ["piece_charcoalkiln"] = "Charcoal kiln", ["piece_eitrrefinery"] = "Eitr refinery",
                ["piece_spinningwheel"] = "Spinning wheel", ["piece_windmill"] = "Windmill"
            },
            ["Russian"] = new Dictionary<string, string>
            {
                ["piece_smelter"] = "Плавильня", ["piece_blastfurnace"] = "Доменная печь",
                ["piece_charcoalkiln"] = "Угольная печь", ["piece_eitrrefinery"] = "Очиститель эйтра",
                ["piece_spinningwheel"] = "Прялка", ["piece_windmill"] = "Ветряная мельница"
            }
        };

    private string language;

    public static Localization instance { get; private set; }

    /// <summary>Made when the game starts, in the language of its preferences.</summary>
    public static void Initialize() =>
        instance = new Localization { language = PlatformPrefs.GetString("language", "English") };

    public string GetSelectedLanguage() => language;
    public void SetLanguage(string language) => this.language = language;
    public List<string> GetLanguages() => new List<string>(words.Keys);

    public string Localize(string text)
    {
        string key = text.TrimStart('$');
        return words.TryGetValue(language, out Dictionary<string, string> table)
            && table.TryGetValue(key, out string word) ? word : "[" + key + "]";
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance { get; private set; }

    private void Awake() => instance = this;

    /// <summary>With no screen to draw on, the message is printed.</summary>
    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine("[" + type + " message] " + text);
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    private void Awake() => m_localPlayer = this;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.instance?.ShowMessage(type, msg);
}

public class Chat : MonoBehaviour
{
    public static Chat instance { get; private set; }
    /// <summary>Set by the host.</summary>
    public bool m_focused;

    private void Awake() => instance = this;
    public bool HasFocus() => m_focused;
}

/// <summary>The game's console; the host sets whether it is open.</summary>
public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

/// <summary>The game's text input dialog; the host sets whether it is open.</summary>
public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class ZInput
{
    /// <summary>No gamepad is attached here, so no button is ever down.</summary>
    public static bool GetButtonDown(string name) => false;
}
