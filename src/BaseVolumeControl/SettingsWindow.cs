/*
 * Builds a volume settings window at runtime out of copies of Valheim's own settings controls, and
 * binds each control directly to a BepInEx config entry. OpenFromMenu collects the template pieces
 * from the menu's settings prefab, Create adds the window under the menu root and records it in
 * Current, and Build lays out the rows and then takes a snapshot of the config. Every control
 * writes its entry as soon as it changes and calls UpdateStatus, which compares the config against
 * that snapshot. Save calls the plugin's SaveConfig and closes, Cancel restores the snapshot, and
 * Reset loads the defaults and re-reads every control through the refreshers list. Each frame,
 * Update either captures a hotkey, cancels on Esc or gamepad B, or drives the mouse-wheel
 * scrolling of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BaseVolumeControl
{
    /// <summary>
    /// Lives on the window's own root object, and Current tracks at most one instance at a time.
    /// </summary>
    internal class SettingsWindow : MonoBehaviour
    {
        /// <summary>
        /// References to components inside the game's settings prefab. They are used only as
        /// sources for clones and for copying the panel's look, and are never edited in place.
        /// </summary>
        internal class Templates
        {
            public Slider slider;
            public TMP_Text text;
            public Toggle toggle;
            public Button button;
            public Image panel;
            public Scrollbar scrollbar;

            /// <summary>
            /// Copies the pieces of Valheim's own settings window that this mod uses, so the new window looks like it
            /// belongs there. If any of them are missing (the game was updated), this returns null.
            /// </summary>
            public static Templates From(GameObject settingsPrefab)
            {
                // A missing prefab gives no templates, and the caller then refuses to build the
                // window.
                if (settingsPrefab == null) return null;

                // Passing true also searches inactive children, because parts of the prefab may be
                // disabled when it is not shown.
                Valheim.SettingsGui.AudioSettings audio = settingsPrefab.GetComponentInChildren<Valheim.SettingsGui.AudioSettings>(true);
                Settings settings = settingsPrefab.GetComponentInChildren<Settings>(true);
                if (audio == null || settings == null) return null;

                Slider slider = Field<Slider>(audio, "m_sfxVolumeSlider");
                TMP_Text text = Field<TMP_Text>(audio, "m_sfxVolumeText");
                Button button = Field<Button>(settings, "m_backButton");
                // Only the slider, the text and the button are required. The toggle, panel and
                // scrollbar may be null, and ToggleFor, Build and ScrollList each check for that.
                if (slider == null || text == null || button == null) return null;

                // The settings panel field holds a GameObject, so its Image is looked up
                // separately and stays null when the object is missing.
                GameObject panel = Field<GameObject>(settings, "m_settingsPanel");
                return new Templates
                {
                    slider = slider,
                    text = text,
                    toggle = Field<Toggle>(audio, "m_continousMusic"),
                    button = button,
                    panel = panel != null ? panel.GetComponent<Image>() : null,
                    scrollbar = settingsPrefab.GetComponentInChildren<Scrollbar>(true)
                };
            }

            /// <summary>
            /// Reads a field by name on the owner's runtime type. The result is null when the field
            /// does not exist or when its value is not a T.
            /// </summary>
            private static T Field<T>(object owner, string name) where T : class
            {
                return AccessTools.Field(owner.GetType(), name)?.GetValue(owner) as T;
            }
        }

        /// <summary>
        /// Non-null while a window is open, which makes a second OpenFromMenu call do nothing.
        /// CloseWindow and OnDestroy clear it.
        /// </summary>
        public static SettingsWindow Current { get; private set; }

        /// <summary>
        /// The column headers reuse these widths so they line up with the rows. Each Volume or
        /// Range header spans slider plus gap plus value label: 240 + 16 + 60 = 316.
        /// </summary>
        private const float LabelWidth = 280f;
        private const float SliderWidth = 240f;
        private const float ValueWidth = 60f;
        /// <summary>
        /// Also the spacing between children in every row, which is why it is part of the header
        /// widths.
        /// </summary>
        private const float Gap = 16f;
        private const float RowHeight = 38f;
        /// <summary>
        /// Multiplied by 44 in Wheel, so one notch of the wheel moves the list 88 pixels.
        /// </summary>
        private const float RowsPerNotch = 2f;
        private static readonly Color Orange = new Color(1f, 0.631f, 0.235f);
        private static readonly Color HelpColor = new Color(0.86f, 0.82f, 0.74f);
        private static readonly Color Highlight = new Color(1f, 0.8f, 0.5f, 0.08f);
        /// <summary>
        /// The unscaled size; Build shrinks the window uniformly when the parent is smaller than
        /// this.
        /// </summary>
        private static readonly Vector2 WindowSize = new Vector2(1080f, 920f);
        private Templates t;
        /// <summary>
        /// Each entry copies one config value back into its control. ResetAll runs them all,
        /// because the controls do not watch their entries for changes.
        /// </summary>
        private readonly List<Action> refreshers = new List<Action>();
        private Action onClosed;
        /// <summary>
        /// Config values as they were when Build finished. UpdateStatus and Save compare against
        /// it, and Cancel restores from it.
        /// </summary>
        private Dictionary<ConfigEntryBase, object> opened;
        private TMP_Text help, status, keyText;
        private string helpDefault;
        /// <summary>
        /// Set by BeginKeyCapture. While it is true, Update does nothing but CaptureKey.
        /// </summary>
        private bool waitingForKey;
        /// <summary>
        /// Every KeyCode value, filled in on the first capture and then shared by all windows.
        /// </summary>
        private static KeyCode[] allKeys;
        private RectTransform listArea;
        private ScrollRect listScroll;
        /// <summary>
        /// The content offset that Wheel is easing toward; -1 means no wheel scroll is in progress.
        /// </summary>
        private float wheelTarget = -1f;
        /// <summary>
        /// Null for overlay canvases, which is what the screen-point test in Wheel expects.
        /// </summary>
        private Camera canvasCamera;

        public static void OpenFromMenu(Menu menu)
        {
            if (Current != null) return;

            Templates templates = Templates.From(menu.m_settingsPrefab);
            if (templates == null)
            {
                BaseVolumeControlPlugin.Log.LogError("The game's settings window has changed, the window cannot be built.");
                return;
            }

            try
            {
                // The close callback re-shows the game's menu dialog, and checks for null in case
                // the menu has been destroyed by the time the window closes.
                Create(menu.m_root, templates, () =>
                {
                    if (menu != null && menu.m_menuDialog != null) menu.m_menuDialog.gameObject.SetActive(true);
                });
                // The menu dialog is hidden only after Build has succeeded, so if it throws, the
                // dialog simply stays visible.
                menu.m_menuDialog.gameObject.SetActive(false);
            }
            catch (Exception e)
            {
                BaseVolumeControlPlugin.Log.LogError("Could not build the settings window: " + e);
                // Create sets Current before calling Build, so a window that failed halfway
                // through building can still be found and destroyed here.
                if (Current != null) Destroy(Current.gameObject);
                menu.m_menuDialog.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Current is assigned before Build runs. That lets the caller's error handling reach a
        /// partly built window, and it also means a second open attempt during Build is refused.
        /// </summary>
        public static SettingsWindow Create(Transform parent, Templates templates, Action onClosed = null)
        {
            GameObject go = new GameObject("BaseVolumeControl_Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            SettingsWindow window = go.AddComponent<SettingsWindow>();
            window.t = templates;
            window.onClosed = onClosed;
            Current = window;
            window.Build();
            return window;
        }

        public void Save()
        {
            // Compared before saving and closing, so the message appears only when something
            // differs from what was open when the window opened.
            bool changed = BaseVolumeControlPlugin.ChangedSince(opened);
            BaseVolumeControlPlugin.SaveConfig();
            CloseWindow();
            if (changed) MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, Tr.Translate("Building sounds saved"));
        }

        public void Cancel()
        {
            // Puts every entry back to its snapshot value, which undoes the changes the controls
            // have already written live.
            BaseVolumeControlPlugin.Restore(opened);
            CloseWindow();
        }

        /// <summary>
        /// Clears Current, destroys the window, and then calls the callback that re-shows the menu.
        /// </summary>
        private void CloseWindow()
        {
            if (Current == this) Current = null;
            Destroy(gameObject);
            onClosed?.Invoke();
        }

        /// <summary>
        /// Also covers the window being destroyed by other means, such as its parent going away, so
        /// Current never points at a dead window.
        /// </summary>
        private void OnDestroy()
        {
            if (Current == this) Current = null;
        }

        // ---- building ----

        private void Build()
        {
            // The game's settings window is its own size. This one is bigger, and scales down only when the game
            // window itself is smaller than it.
            RectTransform rect = (RectTransform)transform;
            // Anchors and pivot at the centre of the parent, so sizeDelta is the window's full
            // size.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = WindowSize;

            // Leaves a 20 px margin on each side. For example, a 1000×800 parent gives 960×760,
            // and the scale is min(1, 0.889, 0.826) = 0.826.
            Vector2 available = ((RectTransform)transform.parent).rect.size - new Vector2(40f, 40f);
            float scale = Mathf.Min(1f, available.x / WindowSize.x, available.y / WindowSize.y);
            // Skipped when the parent is 40 px or smaller, so the scale can never become zero or
            // negative.
            if (scale > 0f) transform.localScale = new Vector3(scale, scale, 1f);

            Canvas canvas = GetComponentInParent<Canvas>();
            canvasCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;

            Image panel = gameObject.AddComponent<Image>();
            // Copies the look of the game's panel when there is one; otherwise it falls back to a
            // plain dark colour.
            if (t.panel != null)
            {
                panel.sprite = t.panel.sprite;
                panel.type = t.panel.type;
                panel.color = t.panel.color;
                panel.material = t.panel.material;
                panel.pixelsPerUnitMultiplier = t.panel.pixelsPerUnitMultiplier;
            }
            else
            {
                panel.color = new Color(0.12f, 0.1f, 0.08f, 0.96f);
            }

            // Stacks the title, the fixed rows, the scroll list, the help text, the status line
            // and the button row from top to bottom, at full width.
            VerticalLayoutGroup root = gameObject.AddComponent<VerticalLayoutGroup>();
            root.padding = new RectOffset(48, 48, 32, 32);
            root.spacing = 10;
            root.childControlWidth = root.childControlHeight = true;
            root.childForceExpandWidth = true;
            root.childForceExpandHeight = false;

            // A width of 0 still ends up full width, because the root forces its children to
            // expand horizontally.
            TMP_Text title = Text(transform, Tr.Translate("Building sounds"), 0f, 46f);
            title.fontSize = t.text.fontSize * 1.5f;
            title.alignment = TextAlignmentOptions.Center;
            title.color = Orange;

            RectTransform row = Row(transform, 40f, Tr.Translate("Turn off to play every building as in the normal game again."));
            Text(row, Tr.Translate("Enabled"), LabelWidth, 40f);
            // When the game has no toggle template, ToggleFor adds nothing, and the row shows only
            // its label.
            ToggleFor(row, BaseVolumeControlPlugin.ModEnabled);
            Spacer(row);

            row = Row(transform, 40f, Tr.Translate("Volume of all buildings at once, together with each building's own slider below."));
            Text(row, Tr.Translate("All buildings volume"), LabelWidth, 40f);
            SliderFor(row, BaseVolumeControlPlugin.MasterVolume, 0, 100);
            Spacer(row);

            row = Row(transform, 44f, Tr.Translate("Press this key in game to silence every building at once, again to bring the sound back. Click the button to pick another key."));
            Text(row, Tr.Translate("Mute hotkey"), LabelWidth, 44f);
            // The button's label is kept so that key capture and the refreshers can rewrite it.
            keyText = ButtonFor(row, KeyName(), 260f, BeginKeyCapture).GetComponentInChildren<TMP_Text>(true);
            refreshers.Add(() => keyText.text = KeyName());
            Spacer(row);

            // Shown on two lines for the header row. Category rows show the same text flattened
            // onto one line after their own help.
            string columnHelp = Tr.Translate("Volume: how loud it is. 0% is silent, 100% is the normal game volume.") +
                                "\n" + Tr.Translate("Range: how far away it can be heard. 100% is the normal distance, less means you only hear it up close.");
            row = Row(transform, 34f, columnHelp);
            Header(row, Tr.Translate("Building"), LabelWidth);
            Header(row, Tr.Translate("Volume"), SliderWidth + ValueWidth + Gap);
            Header(row, Tr.Translate("Range"), SliderWidth + ValueWidth + Gap);

            // ScrollList returns the content transform, so every category header and row is placed
            // inside the scrolling area.
            Transform list = ScrollList(transform);
            foreach ((Group group, string name) in Category.Groups)
            {
                // OrderBy on a bool puts false first, so Other sorts last while the other
                // categories keep their order, since OrderBy is stable.
                List<Category> categories = Category.All.Where(c => c.Group == group).OrderBy(c => c == Category.Other).ToList();
                // A group with no categories gets no header either.
                if (categories.Count == 0) continue;

                TMP_Text header = Text(list, Tr.Translate(name), -1f, 34f);
                header.color = Orange;
                header.fontStyle = FontStyles.Bold;

                foreach (Category category in categories)
                {
                    row = Row(list, RowHeight, category.Help + "\n" + columnHelp.Replace("\n", " "));
                    // The leading spaces indent each category under its group header.
                    Text(row, "   " + category.Name, LabelWidth, RowHeight);
                    SliderFor(row, category.VolumeEntry, 0, 100);
                    // Range cannot go below 10%, unlike volume.
                    SliderFor(row, category.RangeEntry, 10, 100);
                }
            }

            helpDefault = Tr.Translate("Point at a row to see what it does.");
            help = Text(transform, helpDefault, -1f, 58f);
            // What a row does can be longer than one line, and it has to be seen whole next to the row it describes.
            help.textWrappingMode = TextWrappingModes.Normal;
            help.overflowMode = TextOverflowModes.Overflow;
            help.alignment = TextAlignmentOptions.TopLeft;
            help.fontSize = t.text.fontSize * 0.9f;
            help.color = HelpColor;

            // Empty until UpdateStatus finds a difference from the snapshot.
            status = Text(transform, "", -1f, 30f);
            status.alignment = TextAlignmentOptions.Center;
            status.color = Orange;

            row = Row(transform, 52f, Tr.Translate("Save keeps your changes and closes the window. Cancel (or Esc) puts everything back as it was when the window opened. Reset brings back the defaults."));
            // Spacers on both sides absorb the free width, which centres the three buttons.
            Spacer(row);
            ButtonFor(row, Tr.Translate("Reset"), 200f, ResetAll);
            ButtonFor(row, Tr.Translate("Cancel"), 200f, Cancel);
            ButtonFor(row, Tr.Translate("Save"), 200f, Save);
            Spacer(row);

            // Taken last. The controls were initialised with SetValueWithoutNotify, so building
            // them wrote nothing to the config before this snapshot.
            opened = BaseVolumeControlPlugin.Snapshot();
            UpdateStatus();
        }

        internal void UpdateStatus()
        {
            status.text = BaseVolumeControlPlugin.ChangedSince(opened) ? Tr.Translate("You have unsaved changes") : "";
        }

        internal void ShowHelp(string text)
        {
            // Null or empty text, as sent when the pointer leaves a row, brings back the default
            // hint.
            help.text = string.IsNullOrEmpty(text) ? helpDefault : text;
        }

        private void ResetAll()
        {
            // The controls are not notified by the reset, so each refresher pushes the new value
            // into its control without firing any listeners.
            BaseVolumeControlPlugin.ResetToDefaults();
            foreach (Action refresh in refreshers) refresh();
            UpdateStatus();
        }

        private void Update()
        {
            // Key capture comes first, so Esc during capture only abandons the capture and does
            // not close the window.
            if (waitingForKey)
            {
                CaptureKey();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("JoyButtonB"))
            {
                // Esc or the gamepad B button counts as Cancel, which restores the snapshot.
                Cancel();
            }
            else
            {
                // Runs every frame even with no wheel input, so an eased scroll keeps moving until
                // it finishes.
                Wheel();
            }
        }

        /// <summary>
        /// The mouse wheel over the list scrolls the list. ScrollRect reads the wheel only while its own list area
        /// is under the mouse, and the mouse is over the rows first, so it never gets a turn. This does the job
        /// instead, smoothly and slightly sped up - a mouse wheel goes in notches, and a notch of a few pixels
        /// reads as not working at all.
        /// </summary>
        private void Wheel()
        {
            // The content's anchored y is the scroll offset, from 0 at the top to the overflow
            // height at the bottom.
            RectTransform content = listScroll.content;
            float offset = content.anchoredPosition.y;

            float scroll = Input.mouseScrollDelta.y;
            // Tested against the list's own rectangle instead of relying on the ScrollRect's
            // events, so turning the wheel over a row still counts.
            if (scroll != 0f && RectTransformUtility.RectangleContainsScreenPoint(listArea, Input.mousePosition, canvasCamera))
            {
                // How far the content can move. For example, 1200 px of content in a 600 px
                // viewport gives 600, and content that fits gives 0.
                float range = Mathf.Max(0f, content.rect.height - listScroll.viewport.rect.height);
                // A new scroll starts from where the list is now; later notches build on the
                // pending target.
                if (wheelTarget < 0f) wheelTarget = offset;
                // Wheel up gives a positive delta, which lowers the offset and moves toward the
                // top. The result is clamped to the scrollable range.
                wheelTarget = Mathf.Clamp(wheelTarget - scroll * RowsPerNotch * 44f, 0f, range);
            }
            if (wheelTarget < 0f) return;

            // Covers a fixed fraction of the remaining distance per unit of real time. At 60 fps
            // that is about 1 - e^-0.3 ≈ 26% per frame, and unscaled time keeps it moving even
            // when the game's time scale is zero.
            float next = Mathf.Lerp(offset, wheelTarget, 1f - Mathf.Exp(-18f * Time.unscaledDeltaTime));
            // Within half a pixel, it lands exactly on the target and ends the scroll.
            if (Mathf.Abs(next - wheelTarget) < 0.5f)
            {
                next = wheelTarget;
                wheelTarget = -1f;
            }

            // Whatever inertia the list had from a drag would fight this.
            listScroll.StopMovement();
            // Only y changes; the horizontal position is left as the layout set it.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, next);
        }

        // ---- keys ----

        private void BeginKeyCapture()
        {
            // From the next frame on, Update sends every frame to CaptureKey.
            waitingForKey = true;
            keyText.text = Tr.Translate("Press a key…");
        }

        private void CaptureKey()
        {
            // Esc refuses, so the window can still be closed without binding it to anything.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                waitingForKey = false;
                keyText.text = KeyName();
                return;
            }

            // The first key in enum order that went down this frame is taken.
            if (allKeys == null) allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            KeyCode pressed = KeyCode.None;
            foreach (KeyCode key in allKeys)
            {
                if (key == KeyCode.None) continue;
                // Mouse buttons are not taken as the hotkey.
                if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) continue;
                if (Input.GetKeyDown(key))
                {
                    pressed = key;
                    break;
                }
            }
            // With no key pressed this frame, it keeps waiting.
            if (pressed == KeyCode.None) return;

            // Written to the config entry at once, like every other control, so Cancel still
            // undoes it and the status shows it as unsaved.
            BaseVolumeControlPlugin.MuteKey.Value = new KeyboardShortcut(pressed);
            waitingForKey = false;
            keyText.text = KeyName();
            UpdateStatus();
        }

        private static string KeyName() => BaseVolumeControlPlugin.MuteKey.Value.ToString();

        // ---- building the rows ----

        private RectTransform Row(Transform parent, float height, string helpText)
        {
            // Each row is a horizontal layout of fixed-size children with Gap spacing, plus an
            // Image and a RowHover for the hover highlight and help text.
            GameObject go = new GameObject("Row", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            HorizontalLayoutGroup layout = go.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = Gap;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;

            // A width of -1 leaves the width to the parent layout, which stretches the row.
            Size(go, -1f, height);

            Image image = go.AddComponent<Image>();
            // Transparent until hovered, but the Image still gives the row a graphic for pointer
            // events to hit.
            image.color = Color.clear;
            RowHover hover = go.AddComponent<RowHover>();
            hover.window = this;
            hover.text = helpText;
            hover.image = image;

            return (RectTransform)go.transform;
        }

        private static void Spacer(Transform row)
        {
            GameObject go = new GameObject("Spacer", typeof(RectTransform));
            go.transform.SetParent(row, false);
            // Takes up whatever width the fixed-size children leave over.
            go.AddComponent<LayoutElement>().flexibleWidth = 1f;
        }

        /// <summary>
        /// Every size that is set has to be set on the LayoutElement itself. Valheim's layout code decides a child's
        /// size from the LayoutElement's minimum and preferred sizes, so setting the RectTransform's width instead
        /// does nothing - and the rows were then packed tight, because the group's Spacing is asked of each child
        /// rather than being added between them.
        /// </summary>
        private static LayoutElement Size(GameObject go, float width, float height)
        {
            // Reuses an existing LayoutElement if there is one. A negative size leaves that
            // dimension unset, and a value of zero or more sets both minimum and preferred.
            LayoutElement layout = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
            if (width >= 0f) layout.preferredWidth = layout.minWidth = width;
            if (height >= 0f) layout.preferredHeight = layout.minHeight = height;
            return layout;
        }

        /// <summary>
        /// A copy of one of the game's own pieces. Its gamepad buttons are taken off, because this window is
        /// operated with the mouse and two helpers watch the active menu and refuse to follow a menu they do not
        /// know about.
        /// </summary>
        private static T Clone<T>(T template, Transform parent) where T : Component
        {
            // The copy is activated in case the template is inactive in the prefab.
            GameObject go = Instantiate(template.gameObject, parent, false);
            go.SetActive(true);

            // If the hint field cannot be found, this is null: the gamepad components are still
            // removed, but no hint objects are deleted.
            FieldInfo hint = AccessTools.Field(typeof(UIGamePad), "m_hint");
            foreach (UIGamePad pad in go.GetComponentsInChildren<UIGamePad>(true))
            {
                if (hint?.GetValue(pad) is GameObject hintObject) DestroyImmediate(hintObject);
                Destroy(pad);
            }
            foreach (PlatformSpecificLocalization localization in go.GetComponentsInChildren<PlatformSpecificLocalization>(true))
            {
                Destroy(localization);
            }

            RectTransform rect = (RectTransform)go.transform;
            // Centred anchors, so that the layout groups alone decide where each copy goes.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);

            return go.GetComponent<T>();
        }

        private TMP_Text Text(Transform parent, string text, float width, float height)
        {
            // Labels are single-line and cut off with an ellipsis. They also take no pointer hits,
            // so they do not interfere with the row's hover handling.
            TMP_Text label = Clone(t.text, parent);
            label.text = text;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            Size(label.gameObject, width, height);
            return label;
        }

        private void Header(Transform row, string text, float width)
        {
            Text(row, text, width, 34f).color = Orange;
        }

        private void SliderFor(Transform row, ConfigEntry<int> entry, int min, int max)
        {
            Slider slider = Clone(t.slider, row);
            // The copy's own text children are removed; the value is shown instead in a separate
            // label after the slider.
            foreach (TMP_Text label in slider.GetComponentsInChildren<TMP_Text>(true)) DestroyImmediate(label.gameObject);
            // A fresh event carries none of the game's listeners, so moving this slider changes
            // only this mod's config entry.
            slider.onValueChanged = new Slider.SliderEvent();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
            Size(slider.gameObject, SliderWidth, 30f);

            TMP_Text value = Text(row, "", ValueWidth, 30f);
            // Sets the slider without firing its listener, so refreshing never writes back to the
            // entry.
            void Refresh()
            {
                slider.SetValueWithoutNotify(entry.Value);
                value.text = entry.Value + "%";
            }
            Refresh();
            refreshers.Add(Refresh);

            slider.onValueChanged.AddListener(v =>
            {
                // wholeNumbers is on, so the float from the slider is already whole when it is
                // cast.
                entry.Value = (int)v;
                value.text = entry.Value + "%";
                UpdateStatus();
            });
        }

        private void ToggleFor(Transform row, ConfigEntry<bool> entry)
        {
            if (t.toggle == null) return;
            Toggle toggle = Clone(t.toggle, row);
            toggle.onValueChanged = new Toggle.ToggleEvent();
            // The copied toggle's labels are hidden but kept.
            foreach (TMP_Text label in toggle.GetComponentsInChildren<TMP_Text>(true)) label.gameObject.SetActive(false);
            Size(toggle.gameObject, 40f, 40f);
            toggle.SetIsOnWithoutNotify(entry.Value);
            refreshers.Add(() => toggle.SetIsOnWithoutNotify(entry.Value));
            toggle.onValueChanged.AddListener(v =>
            {
                entry.Value = v;
                UpdateStatus();
            });
        }

        private Button ButtonFor(Transform row, string text, float width, Action onClick)
        {
            Button button = Clone(t.button, row);
            button.onClick = new Button.ButtonClickedEvent();
            // Wraps the Action, because the button's event takes a UnityAction.
            button.onClick.AddListener(() => onClick());
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = text;
            Size(button.gameObject, width, 44f);
            return button;
        }

        /// <summary>
        /// The rows can be taller than the window, so they go in a scroll list of their own, with the game's own
        /// scrollbar alongside.
        /// </summary>
        private Transform ScrollList(Transform parent)
        {
            GameObject outer = new GameObject("List", typeof(RectTransform));
            outer.transform.SetParent(parent, false);
            // With both sizes left unset and flexibleHeight at 1, the list fills whatever height
            // the root's other children leave.
            Size(outer, -1f, -1f).flexibleHeight = 1f;
            listArea = (RectTransform)outer.transform;

            listScroll = outer.AddComponent<ScrollRect>();
            listScroll.horizontal = false;
            // Zero sensitivity stops the ScrollRect from scrolling by wheel on its own, so the two
            // scrolling paths cannot both act.
            listScroll.scrollSensitivity = 0f; // The wheel is ours - see Wheel().
            listScroll.movementType = ScrollRect.MovementType.Clamped;

            GameObject viewport = new GameObject("Viewport", typeof(RectTransform));
            viewport.transform.SetParent(outer.transform, false);
            RectTransform view = (RectTransform)viewport.transform;
            view.anchorMin = Vector2.zero;
            view.anchorMax = Vector2.one;
            view.offsetMin = Vector2.zero;
            // Keeps 24 px free on the right for the 16 px scrollbar, but only when a scrollbar
            // template exists.
            view.offsetMax = new Vector2(t.scrollbar != null ? -24f : 0f, 0f);
            viewport.AddComponent<RectMask2D>();

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            contentGo.transform.SetParent(viewport.transform, false);
            RectTransform content = (RectTransform)contentGo.transform;
            // Anchored to the top and stretched across the viewport; the ContentSizeFitter below
            // sets its height to the rows' preferred total, and Wheel reads that height.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = content.offsetMax = Vector2.zero;
            VerticalLayoutGroup layout = contentGo.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 6;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            contentGo.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            listScroll.viewport = view;
            listScroll.content = content;

            if (t.scrollbar != null)
            {
                Scrollbar bar = Clone(t.scrollbar, outer.transform);
                // A fresh event, so none of the game's own scrollbar handlers are carried over.
                bar.onValueChanged = new Scrollbar.ScrollEvent();
                bar.direction = Scrollbar.Direction.BottomToTop;
                RectTransform barRect = (RectTransform)bar.transform;
                barRect.anchorMin = new Vector2(1f, 0f);
                barRect.anchorMax = new Vector2(1f, 1f);
                barRect.pivot = new Vector2(1f, 0.5f);
                barRect.sizeDelta = new Vector2(16f, 0f);
                barRect.anchoredPosition = Vector2.zero;
                listScroll.verticalScrollbar = bar;
                // The bar hides itself when all the rows fit in the viewport.
                listScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            }

            return content.transform;
        }

        /// <summary>
        /// Added to every row. On hover it tints the row and shows the row's help text; on exit it
        /// clears both.
        /// </summary>
        private class RowHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public SettingsWindow window;
            public string text;
            public Image image;

            public void OnPointerEnter(PointerEventData eventData)
            {
                image.color = Highlight;
                window.ShowHelp(text);
            }

            public void OnPointerExit(PointerEventData eventData)
            {
                image.color = Color.clear;
                window.ShowHelp(null);
            }
        }
    }
}
