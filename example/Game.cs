// Plays the plugin's host. As BepInEx it creates the plugin; as the game it builds the objects that
// the plugin meets (a GUI canvas with the pause menu, the main menu and the settings prefab; the
// player, the message hud and the chat; buildings with their sounds); as the engine it runs one
// frame after each typed command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public sealed class Game : IDisposable
{
    /// <summary>Every object made here with no parent, so that Dispose removes the whole scene.</summary>
    private readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>Inactive holder of the objects that stand in for the game's prefabs.</summary>
    private readonly GameObject prefabs;
    private readonly List<GameObject> buildings = new List<GameObject>();
    private GameObject hovered;

    public Menu Menu { get; }

    public Game(string language = "English")
    {
        PlatformPrefs.SetString("language", language);
        Localization.Initialize();
        prefabs = Root("Prefabs");
        prefabs.SetActive(false);

        // As BepInEx's chainloader: each plugin class of the assembly on one new game object.
        GameObject manager = Root("BepInEx_Manager");
        foreach (Type type in typeof(BaseVolumeControl.BaseVolumeControlPlugin).Assembly.GetTypes())
            if (type.IsDefined(typeof(BepInPlugin))) manager.AddComponent(type);

        GameObject canvas = Root("GUI", typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        GameObject settings = SettingsPrefab();

        Menu = Ui(canvas.transform, "Menu").AddComponent<Menu>();
        GameObject menuRoot = Ui(Menu.transform, "Root");
        ((RectTransform)menuRoot.transform).sizeDelta = new Vector2(1920f, 1080f);
        Menu.m_root = menuRoot.transform;
        Menu.m_menuDialog = Ui(menuRoot.transform, "Dialog").transform;
        Menu.m_settingsButton = MakeButton(Menu.m_menuDialog, "Settings");
        Menu.m_settingsPrefab = settings;
        menuRoot.SetActive(false);

        FejdStartup startup = Ui(canvas.transform, "FejdStartup").AddComponent<FejdStartup>();
        startup.m_mainMenu = Ui(startup.transform, "MainMenu");
        startup.m_settingsPrefab = settings;
        Ui(canvas.transform, "MessageHud").AddComponent<MessageHud>();
        Root("Player").AddComponent<Player>();
        Root("Chat").AddComponent<Chat>();
        // The game's first frame: the menus start.
        EngineLoop.RunFrame();
    }

    /// <summary>The game's settings window, of which the plugin clones the controls.</summary>
    private GameObject SettingsPrefab()
    {
        GameObject prefab = Ui(prefabs.transform, "Settings");
        Settings settings = prefab.AddComponent<Settings>();
        settings.m_backButton = MakeButton(prefab.transform, "Back");
        settings.m_backButton.gameObject.AddComponent<UIGamePad>().m_hint =
            MakeText(settings.m_backButton.transform, "(B)").gameObject;
        settings.m_settingsPanel = Ui(prefab.transform, "Panel");
        settings.m_settingsPanel.AddComponent<Image>();

        var audio = Ui(prefab.transform, "Audio").AddComponent<Valheim.SettingsGui.AudioSettings>();
        audio.m_sfxVolumeSlider = Ui(audio.transform, "SfxVolume").AddComponent<Slider>();
        MakeText(audio.m_sfxVolumeSlider.transform, "Sound effects");
        audio.m_sfxVolumeText = MakeText(audio.transform, "100%");
        audio.m_continousMusic = Ui(audio.transform, "ContinuousMusic").AddComponent<Toggle>();
        MakeText(audio.m_continousMusic.transform, "Continuous music");
        Ui(prefab.transform, "Scrollbar").AddComponent<Scrollbar>();
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>Runs one command, then a frame.</summary>
    public void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Whatever follows a what-to-do is printed after the frame, so it shows the frame's work.
        Action after = Execute(words, string.Join(" ", words.Skip(1)));
        EngineLoop.RunFrame();
        after?.Invoke();
    }

    private Action Execute(string[] words, string rest)
    {
        switch (words[0])
        {
            case "build" when words.Length > 1:
                return Build(words[1], words.Length > 2 ? words[2] : null);
            case "effect" when words.Length > 2:
                return Effect(words[1], words[2]);
            case "sounds":
                return () => buildings.ForEach(PrintSounds);
            case "destroy" when words.Length > 1:
                GameObject building = Building(words[1]);
                if (building == null) return Say("No building " + words[1]);
                buildings.Remove(building);
                roots.Remove(building);
                Say("Removed " + building.name);
                Object.Destroy(building);
                return null;
            case "key" when words.Length > 1:
                if (!Enum.TryParse(words[1], out KeyCode key)) return Say("Unknown key: " + words[1]);
                Input.PressKey(key);
                return null;
            case "chat" when words.Length > 1:
                Chat.instance.m_focused = words[1] == "on";
                return null;
            case "menu":
                Menu.Show();
                return null;
            case "click":
                Button button = Active<Button>().FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>()?.text == rest);
                if (button == null) return Say("No button labelled " + rest);
                button.onClick.Invoke();
                return null;
            case "toggle":
                Toggle toggle = Row(rest)?.GetComponentInChildren<Toggle>();
                if (toggle == null) return Say("No row with a toggle labelled " + rest);
                toggle.isOn = !toggle.isOn;
                return null;
            case "slide" when words.Length > 3:
                return Slide(string.Join(" ", words[1..^2]), words[^2], words[^1]);
            case "hover":
                return Hover(rest);
            case "screen":
                return () => System.Console.Write(ScreenCapture.ScreenText());
            case "wait" when words.Length > 1:
                if (!float.TryParse(words[1], out float seconds)) return Say("Not a number of seconds: " + words[1]);
                float end = Time.time + seconds;
                while (Time.time < end && !Application.quitRequested) EngineLoop.RunFrame();
                return null;
            default:
                return Say("Unknown command: " + string.Join(" ", words) + " (build PREFAB [COMPONENT], effect PREFAB FIELD, "
                    + "sounds, destroy PREFAB, key KEY, chat on|off, menu, click TEXT, toggle ROW, slide ROW N VALUE, "
                    + "hover [ROW], screen, wait SECONDS)");
        }
    }

    /// <summary>
    /// Places "PREFAB(Clone)", copied from a prefab as the game places a piece: a Piece, the game
    /// component when given, and a looping sound.
    /// </summary>
    private Action Build(string prefab, string componentName)
    {
        Type component = null;
        if (componentName != null)
        {
            component = typeof(Piece).Assembly.GetType(componentName);
            if (component == null || component.Namespace != null || !component.IsSubclassOf(typeof(MonoBehaviour)))
                return Say("Unknown building component: " + componentName);
        }

        GameObject template = new GameObject(prefab);
        template.transform.SetParent(prefabs.transform, false);
        template.AddComponent<Piece>();
        MonoBehaviour part = component != null ? (MonoBehaviour)template.AddComponent(component) : null;
        // A windmill's loop is a plain AudioSource that it drives itself.
        AudioSource loop = Sound(template.transform, "sfx", !(part is Windmill));
        if (part is Windmill windmill) windmill.m_sfxLoops = new[] { loop };
        if (part is ShieldGenerator shield)
        {
            shield.m_shieldDome = new GameObject("dome");
            shield.m_shieldDome.transform.SetParent(template.transform, false);
            shield.m_shieldDome.SetActive(false);
            Sound(shield.m_shieldDome.transform, "sfx", true);
        }
        // Each effect list holds one sound prefab.
        foreach (FieldInfo field in component?.GetFields().Where(f => f.FieldType == typeof(EffectList)) ?? new FieldInfo[0])
        {
            GameObject sound = Sound(prefabs.transform, "sfx " + field.Name, true).gameObject;
            ((EffectList)field.GetValue(part)).m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = sound } };
        }

        GameObject building = Object.Instantiate(template);
        Object.Destroy(template);
        buildings.Add(building);
        roots.Add(building);
        return () => PrintSounds(building);
    }

    private static AudioSource Sound(Transform parent, string name, bool zsfx)
    {
        GameObject go = new GameObject(name);
        // Under the inactive prefab before the ZSFX is added, so that it wakes only in the copy.
        go.transform.SetParent(parent, false);
        AudioSource source = go.AddComponent<AudioSource>();
        source.minDistance = 5f;
        source.maxDistance = 40f;
        if (zsfx) go.AddComponent<ZSFX>();
        return source;
    }

    private Action Effect(string prefab, string field)
    {
        GameObject building = Building(prefab);
        if (building == null) return Say("No building " + prefab);
        EffectList list = building.GetComponentsInChildren<MonoBehaviour>(true)
            .Select(c => c.GetType().GetField(field)?.GetValue(c)).OfType<EffectList>().FirstOrDefault();
        if (list == null) return Say("No effect list " + field + " on " + building.name);
        GameObject[] created = list.Create(building.transform);
        return () => Array.ForEach(created, PrintSounds);
    }

    private GameObject Building(string prefab) => buildings.LastOrDefault(b => b.name == prefab + "(Clone)");

    /// <summary>The sounds on and under the object: a building, or what an effect list created in one.</summary>
    private static void PrintSounds(GameObject scope)
    {
        Piece piece = scope.GetComponentInParent<Piece>(true);
        foreach (Windmill mill in scope.GetComponentsInChildren<Windmill>(true))
            Print(piece, "Windmill", "m_maxVol " + mill.m_maxVol, mill.m_sfxLoops[0]);
        foreach (ZSFX sfx in scope.GetComponentsInChildren<ZSFX>(true))
            Print(piece, sfx.name, "volume " + sfx.GetVolumeModifier(), sfx.GetComponent<AudioSource>());
    }

    private static void Print(Piece piece, string sound, string volume, AudioSource source) =>
        System.Console.WriteLine((piece != null ? piece.name : "-") + " " + sound + ": " + volume
            + ", distance " + source.minDistance + "-" + source.maxDistance);

    private Action Slide(string label, string number, string value)
    {
        Slider[] sliders = Row(label)?.GetComponentsInChildren<Slider>() ?? new Slider[0];
        if (!int.TryParse(number, out int n) || n < 1 || n > sliders.Length)
            return Say("No slider " + number + " in a row labelled " + label);
        if (!float.TryParse(value, out float position)) return Say("Not a number: " + value);
        sliders[n - 1].value = position;
        return null;
    }

    /// <summary>The pointer leaves the row it was over and enters the row labelled so, if any.</summary>
    private Action Hover(string label)
    {
        if (hovered != null) hovered.GetComponent<IPointerExitHandler>()?.OnPointerExit(new PointerEventData());
        hovered = null;
        if (label.Length == 0) return null;
        hovered = Row(label);
        if (hovered == null) return Say("No row labelled " + label);
        hovered.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(new PointerEventData());
        return null;
    }

    /// <summary>A row of the settings window: the one that holds this label and takes the pointer.</summary>
    private GameObject Row(string label) =>
        Active<TMP_Text>().Where(t => t.text.Trim() == label).Select(t => t.transform.parent?.gameObject)
            .FirstOrDefault(row => row?.GetComponent<IPointerEnterHandler>() != null);

    private IEnumerable<T> Active<T>() => roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>());

    private static Action Say(string text)
    {
        System.Console.WriteLine(text);
        return null;
    }

    private GameObject Root(string name, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        roots.Add(go);
        return go;
    }

    private static GameObject Ui(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TMP_Text MakeText(Transform parent, string text)
    {
        TMP_Text label = Ui(parent, "Text").AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Button MakeButton(Transform parent, string label)
    {
        Button button = Ui(parent, label).AddComponent<Button>();
        MakeText(button.transform, label);
        return button;
    }

    /// <summary>Removes the scene, the plugin's object with it.</summary>
    public void Dispose()
    {
        foreach (GameObject root in roots) Object.Destroy(root);
    }
}
