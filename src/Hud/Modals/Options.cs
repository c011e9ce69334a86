/*
 * Runs the settings modal: it loads stored player settings into its widgets and writes them back
 * when a widget changes. OnEnable fills every control from PlayerSettings and the shared colors
 * while the initialized flag is false, so any call into UpdateSettings during the fill returns at
 * once. Start waits for localization, then builds the language list and the rebinding rows.
 * UpdateSettings is the one write path: it stores each value; applies audio, frame rate, language,
 * UI scale, resolution and colors; then raises a settings-changed event. The reset methods confirm
 * in a dialog, clear one settings group, then reload the widgets and reapply them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FMOD.Studio;
using FMODUnity;
using Game.Controller;
using Game.Hud.Options;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Screen = UnityEngine.Screen;

namespace Game.Hud.Modals
{
    /// <summary>
    /// Every dropdown here is filled in code so that its option index lines up with a backing
    /// array, and the handlers rely on that alignment.
    /// </summary>
    public class Options : AbstractUiView
    {
        [Header("Gameplay")]
        public Toggle LeaderboardSubmissions;
        
        [Header("Video")]
        public TMP_Dropdown Fullscreen;
        public TMP_Dropdown Resolutions;
        public TMP_Dropdown FpsLimit;
        public Tooltip FpsLimitDisabledTooltip;
        public Toggle VSync;
        public Slider UIScaleSlider;
        public Toggle ChromaticAberration;
        public Toggle TrainParticles;
        public Toggle Lights;
        public Toggle Vignette;

        /// <summary>
        /// Frame rate choices in dropdown order. UpdateSettings indexes this array with the
        /// selected option, so option 3 gives 60. Zero is shown as Auto.
        /// </summary>
        private int[] fpsLimits = { 0, 30, 45, 60, 75, 100, 120, 144, 240 };

        [Header("Audio")]
        public Slider MasterVolumeSlider;
        public Slider UiVolumeSlider;
        public Slider AlertsVolumeSlider;
        public Slider MusicVolumeSlider;
        public Slider AmbientVolumeSlider;
        public Slider VoiceVolumeSlider;

        [Header("Controls")]
        public RebindActionUI RebindActionUIPrefab;
        public TextMeshProUGUI OptionsHeaderPrefab;

        [Header("Accessibility")] 
        public TMP_Dropdown Languages;
        public ColorPickerPreview ColorTimelineBlinking;
        public ColorPickerPreview ColorTimelineStopping;
        public ColorPickerPreview ColorTimelinePassing;
        public ColorPickerPreview ColorTimelinePast;

        public ColorPickerPreview ColorTrackSpeed0;
        public ColorPickerPreview ColorTrackSpeed1;
        public ColorPickerPreview ColorTrackSpeed2;
        public ColorPickerPreview ColorTrackSpeed3;
        public ColorPickerPreview ColorStationSignsDefault;

        public ColorPickerPreview[] ColorsStationSigns;
        public TextMeshProUGUI[] ColorsStationSignsLabels;

        public Toggle Subtitles;

        [Space]
        public TMP_Text TrackSpeedOriginalText;
        public TMP_Text TrackSpeedBasicText;
        public TMP_Text TrackSpeedAdvancedText;
        public TMP_Text TrackSpeedCorridorText;

        [Header("Settings category buttons")]
        public MultiTargetButton GameplayButton;
        public MultiTargetButton VideoButton;
        public MultiTargetButton AudioButton;
        public MultiTargetButton ControlsButton;
        public MultiTargetButton AccessibilityButton;

        [Header("Uncategorised")]
        public GameObject GameplayContent;
        public GameObject VideoContent;
        public GameObject AudioContent;
        public GameObject ControlsContent;
        public GameObject ControlsInputActionsContent;
        public GameObject AccessibilityContent;

        [Header("Localisations")]
        public CachedLocalizedString LsResetGameplayTitle;
        public CachedLocalizedString LsResetGameplayText;
        public CachedLocalizedString LsResetVideoTitle;
        public CachedLocalizedString LsResetVideoText;
        public CachedLocalizedString LsResetAudioTitle;
        public CachedLocalizedString LsResetAudioText;
        public CachedLocalizedString LsResetControlsTitle;
        public CachedLocalizedString LsResetControlsText;
        public CachedLocalizedString LsResetAccessibilityTitle;
        public CachedLocalizedString LsResetAccessibilityText;
        public CachedLocalizedString LsResetAllTitle;
        public CachedLocalizedString LsResetAllText;
        
        [Space]
        public CachedLocalizedString LsYes;
        public CachedLocalizedString LsNo;
    
        public CachedLocalizedString LsLanguageWarningTitle;
        public CachedLocalizedString LsLanguageWarningText;
        
        public CachedLocalizedString LsControlsTime;
        public CachedLocalizedString LsControlsCamera;
        public CachedLocalizedString LsControlsUi;
        public CachedLocalizedString LsControlsGame;
        public CachedLocalizedString LsControlsConstruction;
        
        [Space]
        public CachedLocalizedString LsTrackSpeedOriginal;
        public CachedLocalizedString LsTrackSpeedBasic;
        public CachedLocalizedString LsTrackSpeedAdvanced;
        public CachedLocalizedString LsTrackSpeedCorridor;
        
        /// <summary>
        /// False while widgets are being filled. UpdateSettings returns at once while it is false,
        /// so values set during a fill are not written back.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// UI scale as stored when the modal was last enabled. UpdateSettings compares the slider
        /// against it to detect a change and hands it to the scale confirmation modal.
        /// </summary>
        private float previousUIScale;
        /// <summary>
        /// True from the moment a reset confirmation opens until either of its buttons runs.
        /// </summary>
        public bool IsConfirmationModalShown { get; private set; }

        /// <summary>
        /// Locales whose code is outside this set get a highlighted prefix in the dropdown and a
        /// warning dialog before they are selected.
        /// </summary>
        private HashSet<string> finishedLocales = new HashSet<string> { "en", "zh-Hans", "fr", "jp-JP", "de"};
        /// <summary>
        /// Locales with these codes are left out of the language dropdown entirely.
        /// </summary>
        private HashSet<string> hiddenLocales = new HashSet<string> { "zh-HK", "it", "ko" };
        /// <summary>
        /// Input action names that get no rebinding row in the controls tab.
        /// </summary>
        private HashSet<string> hiddenControls = new HashSet<string>
        {
            "MiddleAction",
            "CurrentInteractionPosition",
            "SecondaryInteractionPosition",
            "SecondaryTouchContact",
            "AlignToGridModifier",
            "CameraMove",
            "CameraZoom",
            "OpenSteamPage",
        };

        /// <summary>
        /// Parallel to the Resolutions dropdown options: entry i is the size that option i applies.
        /// </summary>
        private List<Resolution> resolutions;
        /// <summary>
        /// Parallel to the Languages dropdown options, in AvailableLocales order minus null entries
        /// and hidden codes. It is filled in Start.
        /// </summary>
        private Locale[] languages;
        
        /// <summary>
        /// The subscription is made here and removed in OnDestroy, so it spans the object's whole
        /// lifetime, including time the modal is disabled.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Deps.EventManager.LanguageSwitched += OnLanguageSwitched;
        }

        /// <summary>
        /// Coroutine that waits for the localization system, because AvailableLocales and
        /// SelectedLocale are read right after the wait.
        /// </summary>
        private IEnumerator Start()
        {
            yield return LocalizationSettings.InitializationOperation;

            // Null entries and hidden codes are skipped, and the order that remains becomes the
            // dropdown order.
            List<Locale> filteredLocales = new List<Locale>();
            for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
            {
                var locale = LocalizationSettings.AvailableLocales.Locales[i];
                if (locale == null) continue;
                if (hiddenLocales.Contains(locale.Identifier.Code)) continue;
                filteredLocales.Add(locale);
            }
            languages = filteredLocales.ToArray();
            
            // Keeps UpdateSettings inert while the language dropdown and binding rows are built,
            // even though OnEnable has already set the flag to true.
            initialized = false;
            // The selected option is the locale equal to SelectedLocale. If none matches,
            // FillDropDown leaves option 0 selected.
            FillDropDown(Languages, languages, locale =>
            {
                if (finishedLocales.Contains(locale.Identifier.Code))
                {
                    return locale.name;
                }
                else
                {
                    // Locales not in finishedLocales get a highlight prefix through
                    // StringUtils.ReplaceHighlight.
                    return StringUtils.ReplaceHighlight("[f85d] " + locale.name);
                }
            }, locale => LocalizationSettings.SelectedLocale == locale);
            
            // Load Controls
            CreateBindingsSection();
            initialized = true;
            
            // Each speed label joins its localized tier name with the matching entry of
            // Railroad.Connection.Speeds, formatted by StringUtils.Kmph, for tiers 0 through 3 in
            // order.
            LsTrackSpeedOriginal.FillLocalizedString(s => TrackSpeedOriginalText.text = $"{s} ({StringUtils.Kmph(Railroad.Connection.Speeds[0])})");
            LsTrackSpeedBasic.FillLocalizedString(s => TrackSpeedBasicText.text = $"{s} ({StringUtils.Kmph(Railroad.Connection.Speeds[1])})");
            LsTrackSpeedAdvanced.FillLocalizedString(s => TrackSpeedAdvancedText.text = $"{s} ({StringUtils.Kmph(Railroad.Connection.Speeds[2])})");
            LsTrackSpeedCorridor.FillLocalizedString(s => TrackSpeedCorridorText.text = $"{s} ({StringUtils.Kmph(Railroad.Connection.Speeds[3])})");
        }

        private void OnDestroy()
        {
            Deps.EventManager.LanguageSwitched -= OnLanguageSwitched;
        }

        /// <summary>
        /// Builds the controls list from scratch. In this class it is called only from Start.
        /// </summary>
        private void CreateBindingsSection()
        {
            // Old rows are destroyed first so that a rebuild does not duplicate them. Unity
            // applies Destroy at the end of the frame, after the new rows have been added.
            foreach (Transform transform in ControlsInputActionsContent.transform)
            {
                Destroy(transform.gameObject);
            }

            // Rows appear in the order they are instantiated, so this sequence sets the on-screen
            // order. The game header covers both the game and the modifier action maps.
            CreateHeader(LsControlsGame);
            CreateControlGroup(Deps.InputActions.GameControls);
            CreateControlGroup(Deps.InputActions.Modifiers);

            CreateHeader(LsControlsTime);
            CreateControlGroup(Deps.InputActions.TimeControls);
            
            CreateHeader(LsControlsConstruction);
            CreateControlGroup(Deps.InputActions.BuildControls);
            
            CreateHeader(LsControlsCamera);
            CreateControlGroup(Deps.InputActions.CameraControls);
            
            CreateHeader(LsControlsUi);
            CreateControlGroup(Deps.InputActions.UiControls);
        }
        
        /// <summary>
        /// Adds one rebind row per action in the map, in the map's action order, skipping names in
        /// hiddenControls.
        /// </summary>
        private void CreateControlGroup(InputActionMap actionMap)
        {
            foreach (var action in actionMap)
            {
                if (hiddenControls.Contains(action.name)) continue;
                
                var rebindData = Instantiate(RebindActionUIPrefab, ControlsInputActionsContent.transform);
                rebindData.actionReference = InputActionReference.Create(action);
                // Every finished rebind saves all binding overrides of the asset as JSON, not only
                // this action's.
                rebindData.stopRebindEvent.AddListener((rebindAction, operation) => SaveUserRebinds());
            }
        }

        private void CreateHeader(CachedLocalizedString titleText)
        {
            // The header is parented to the same container as the rows, so it sits directly above
            // the group created after it.
            TextMeshProUGUI header = Instantiate(OptionsHeaderPrefab, ControlsInputActionsContent.transform);
            titleText.FillLocalizedStringOnce(s => header.text = s);
        }

        /// <summary>
        /// Reloads every widget from stored settings by running OnEnable. Because of that, it also
        /// switches the modal to the Video tab.
        /// </summary>
        public void RefreshSettings()
        {
            OnEnable();
        }

        /// <summary>
        /// Each Show method hides the other four panels and clears their buttons' highlight, then
        /// shows and highlights its own, so one tab is visible afterwards.
        /// </summary>
        public void ShowGameplay()
        {
            VideoContent.SetActive(false);
            VideoButton.ClearHighlight();

            AudioButton.ClearHighlight();
            AudioContent.SetActive(false);
            
            ControlsButton.ClearHighlight();
            ControlsContent.SetActive(false);
            
            AccessibilityButton.ClearHighlight();
            AccessibilityContent.SetActive(false);
            
            GameplayButton.Highlight();
            GameplayContent.SetActive(true);
        }

        public void ShowVideo()
        {
            GameplayButton.ClearHighlight();
            GameplayContent.SetActive(false);
            
            AudioButton.ClearHighlight();
            AudioContent.SetActive(false);
            
            ControlsButton.ClearHighlight();
            ControlsContent.SetActive(false);
            
            AccessibilityButton.ClearHighlight();
            AccessibilityContent.SetActive(false);
            
            VideoContent.SetActive(true);
            VideoButton.Highlight();
        }

        public void ShowAudio()
        {
            GameplayButton.ClearHighlight();
            GameplayContent.SetActive(false);
            
            VideoButton.ClearHighlight();
            VideoContent.SetActive(false);
            
            ControlsButton.ClearHighlight();
            ControlsContent.SetActive(false);
            
            AccessibilityButton.ClearHighlight();
            AccessibilityContent.SetActive(false);
            
            AudioContent.SetActive(true);
            AudioButton.Highlight();
        }

        public void ShowControls()
        {
            GameplayButton.ClearHighlight();
            GameplayContent.SetActive(false);
            
            VideoButton.ClearHighlight();
            VideoContent.SetActive(false);
            
            AudioButton.ClearHighlight();
            AudioContent.SetActive(false);
            
            AccessibilityButton.ClearHighlight();
            AccessibilityContent.SetActive(false);
            
            ControlsContent.SetActive(true);
            ControlsButton.Highlight();
        }

        public void ShowAccessibility()
        {
            GameplayButton.ClearHighlight();
            GameplayContent.SetActive(false);
            
            VideoButton.ClearHighlight();
            VideoContent.SetActive(false);
            
            AudioButton.ClearHighlight();
            AudioContent.SetActive(false);
            
            ControlsButton.ClearHighlight();
            ControlsContent.SetActive(false);
            
            AccessibilityContent.SetActive(true);
            AccessibilityButton.Highlight();
        }

        /// <summary>
        /// Reloads every widget from PlayerSettings and Deps.Colors whenever the modal is enabled
        /// or RefreshSettings runs. Values are set without notify and under initialized false, so
        /// nothing is written back during the load.
        /// </summary>
        private void OnEnable()
        {
            initialized = false;
            MasterVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetMasterVolume());
            UiVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetSoundVolume());
            AlertsVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetAlertsVolume());
            MusicVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetMusicVolume());
            AmbientVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetAmbientVolume());
            VoiceVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetVoiceVolume());
            
            UIScaleSlider.SetValueWithoutNotify(PlayerSettings.GetUiScale());
            // Baseline for UI scale change detection in UpdateSettings.
            previousUIScale = PlayerSettings.GetUiScale();

            VSync.SetIsOnWithoutNotify(PlayerSettings.GetVsync());
            
            // Only width and height are kept, so modes that differ only by refresh rate compare
            // equal and Distinct collapses them. For example, 1920x1080 at 60 Hz and at 144 Hz
            // become one entry. The list runs in the reverse of the Screen.resolutions order.
            resolutions = Screen.resolutions
                .Reverse()
                .Select(resolution => new Resolution
                {
                    width = resolution.width,
                    height = resolution.height,
                })
                .Distinct()
                .ToList();
            
            List<TMP_Dropdown.OptionData> stringResolutions = new List<TMP_Dropdown.OptionData>();
            
            bool found = false;
            int currentIndex = 0;
            // Each option's text is width x height, and the option matching the current window
            // size becomes the selection.
            for (var index = 0; index < resolutions.Count; index++)
            {
                var resolution = resolutions[index];
                stringResolutions.Add(new TMP_Dropdown.OptionData(resolution.width + " x " + resolution.height));
                if (resolution.width == Screen.width && resolution.height == Screen.height)
                {
                    currentIndex = index;
                    found = true;
                }
            }
            // A window size the display does not list, such as a dragged window of 1500 x 900, is
            // appended as the last option so that the dropdown can still show it. With three
            // listed modes, it becomes index 3.
            if (!found)
            {
                var newResolution = new Resolution { width = Screen.width, height = Screen.height };
                resolutions.Add(newResolution);
                stringResolutions.Add(new TMP_Dropdown.OptionData(newResolution.width + " x " + newResolution.height));
                currentIndex = resolutions.IndexOf(newResolution);
            }
            
            Resolutions.ClearOptions();
            Resolutions.AddOptions(stringResolutions);
            Resolutions.SetValueWithoutNotify(currentIndex);
            // OnEnable runs on every opening and on every RefreshSettings call, so the listener is
            // removed before it is added again and UpdateSettings runs once per change.
            Resolutions.onValueChanged.RemoveListener(OnResolutionValueChanged);
            Resolutions.onValueChanged.AddListener(OnResolutionValueChanged);
            
            // Re-enables the two controls that UpdateSettings disables while a resolution or
            // window mode change is applied.
            Resolutions.interactable = true;
            Fullscreen.interactable = true;

            // Option text is the number followed by fps, or Auto for 0. The stored limit selects
            // its option, and a stored value not in fpsLimits leaves option 0 selected.
            FillDropDown(FpsLimit, fpsLimits, fpsLimit => fpsLimit > 0 ? fpsLimit + " fps" : "Auto", fpsLimit => PlayerSettings.GetFpsLimit() == fpsLimit);
            // The frame rate limit cannot be edited while VSync is on.
            FpsLimit.interactable = !VSync.isOn;
            
            // Maps the current window mode to option 0 or 1. Any other mode throws from
            // GetIndexFromWindowMode.
            Fullscreen.SetValueWithoutNotify(GetIndexFromWindowMode());

            Lights.SetIsOnWithoutNotify(PlayerSettings.Get2dLights());
            ChromaticAberration.SetIsOnWithoutNotify(PlayerSettings.GetChromaticAberration());
            TrainParticles.SetIsOnWithoutNotify(PlayerSettings.GetTrainParticles());
            Vignette.SetIsOnWithoutNotify(PlayerSettings.GetVignette());
            LeaderboardSubmissions.SetIsOnWithoutNotify(PlayerSettings.GetLeaderboardSubmissionEnabled());
            Subtitles.SetIsOnWithoutNotify(PlayerSettings.GetSubtitlesEnabled());

            // Each picker is seeded with the current color from Deps.Colors, and UpdateSettings
            // later reads pickedColor back from the same pickers.
            ColorTimelineBlinking.Init(this, Deps.Colors.TimelineBlinkingColor);
            ColorTimelineStopping.Init(this, Deps.Colors.TimelineStoppingColor);
            ColorTimelinePassing.Init(this, Deps.Colors.TimelinePassingColor);
            ColorTimelinePast.Init(this, Deps.Colors.TimelinePastColor);

            ColorTrackSpeed0.Init(this, Deps.Colors.Speed0Color);
            ColorTrackSpeed1.Init(this, Deps.Colors.Speed1Color);
            ColorTrackSpeed2.Init(this, Deps.Colors.Speed2Color);
            ColorTrackSpeed3.Init(this, Deps.Colors.Speed3Color);
            
            ColorStationSignsDefault.Init(this, Deps.Colors.StationSignColor);
            // Pairs pool slot i with picker i and label i. Each label gets the localized station
            // sign string with i + 1 as its argument, so slot 0 is shown as number 1.
            for (var index = 0; index < Deps.Colors.StationColorPool.Length; index++)
            {
                TextMeshProUGUI label = ColorsStationSignsLabels[index];
                new CachedLocalizedString(Deps.LocalizationController.UiTableReference, "options_accessibility_color_station_signs")
                    .FillLocalizedStringOnce(s => label.text = s, index + 1);
                
                ColorsStationSigns[index].Init(this, Deps.Colors.GetOverrideOrDefaultColorFromStationPool(index));
            }
            
            // The modal always opens on the Video tab. Reset handlers that want another tab call
            // their own Show method after refreshing.
            ShowVideo();
            
            // From here on, widget changes reach UpdateSettings.
            initialized = true;
        }

        /// <summary>
        /// Adds one option per input element, in order, so option index equals array index. The
        /// selected option is the last element for which currentCallback returns true, or 0 when
        /// none does, and it is set without firing onValueChanged.
        /// </summary>
        private void FillDropDown<T>(
            TMP_Dropdown dropdown,
            T[] input,
            Func<T, string> fillCallback,
            Func<T, bool> currentCallback
        )
        {
            List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
            int current = 0;
            for (var index = 0; index < input.Length; index++)
            {
                T value = input[index];
                optionData.Add(new TMP_Dropdown.OptionData(fillCallback.Invoke(value)));

                if (currentCallback.Invoke(value))
                {
                    current = index;
                }
            }

            dropdown.ClearOptions();
            dropdown.AddOptions(optionData);
            dropdown.SetValueWithoutNotify(current);
        }

        [UsedImplicitly]
        public void UpdateSettings()
        {
            if (!initialized) return;
            
            PlayerSettings.SetVsync(VSync.isOn);
            PlayerSettings.SetMasterVolume(MasterVolumeSlider.value);
            PlayerSettings.SetSoundVolume(UiVolumeSlider.value);
            PlayerSettings.SetAlertsVolume(AlertsVolumeSlider.value);
            PlayerSettings.SetMusicVolume(MusicVolumeSlider.value);
            PlayerSettings.SetAmbientVolume(AmbientVolumeSlider.value);
            PlayerSettings.SetVoiceVolume(VoiceVolumeSlider.value);

            PlayerSettings.Set2dLights(Lights.isOn);
            PlayerSettings.SetChromaticAberration(ChromaticAberration.isOn);
            PlayerSettings.SetFpsLimit(fpsLimits[FpsLimit.value]);
            PlayerSettings.SetTrainParticles(TrainParticles.isOn);
            PlayerSettings.SetVignette(Vignette.isOn);
            
            PlayerSettings.SetLeaderboardSubmissionEnabled(LeaderboardSubmissions.isOn);
            PlayerSettings.SetSubtitlesEnabled(Subtitles.isOn);

            // Languages.value indexes languages because both were built from the same filtered
            // list.
            var newLocale = languages[Languages.value];
            if (LocalizationSettings.SelectedLocale != newLocale)
            {
                // An unfinished locale is applied only if the player confirms. The warning names
                // the locale given by its FallbackLocale metadata.
                if (!finishedLocales.Contains(newLocale.Identifier.Code))
                {
                    ModalDialogUiController.CreateTopmostModalDialog()
                        .WithTitle(LsLanguageWarningTitle)
                        .WithText(LsLanguageWarningText, newLocale.Metadata.GetMetadata<FallbackLocale>().Locale.LocaleName)
                        .WithButton(LsYes, () =>
                        {
                            // Same three steps as the direct path below: switch the active locale,
                            // store its code, and notify listeners.
                            LocalizationSettings.SelectedLocale = newLocale;
                            PlayerSettings.SetLanguage(newLocale.Identifier.Code);
                            Deps.EventManager.TriggerLocalizationChanged();
                        })
                        .WithButton(LsNo, () =>
                        {
                            // Declining moves the dropdown back to the locale still in use.
                            // Setting value, rather than using SetValueWithoutNotify, fires the
                            // dropdown's change event.
                            for (var i = 0; i < languages.Length; i++)
                            {
                                if (languages[i] == LocalizationSettings.SelectedLocale)
                                {
                                    Languages.value = i;
                                    break;
                                }
                            }
                        })
                        .WithWidth(1200)
                        .Show();
                }
                else
                {
                    LocalizationSettings.SelectedLocale = newLocale;
                    PlayerSettings.SetLanguage(newLocale.Identifier.Code);
                    Deps.EventManager.TriggerLocalizationChanged();
                }
            }
            
            // Keeps the frame rate dropdown locked, and its tooltip enabled, exactly while VSync
            // is on.
            FpsLimit.interactable = !VSync.isOn;
            FpsLimitDisabledTooltip.enabled = VSync.isOn;
            // SceneController receives both the limit and the VSync flag, taken from the same
            // widgets just stored.
            SceneController.Get().SetFpsLimit(fpsLimits[FpsLimit.value], VSync.isOn);
            // This must follow the PlayerSettings setters above, because UpdateVolumes reads the
            // stored values, not the sliders.
            UpdateVolumes();

            if (MainControllerHolder.Current != null) // Check we're in-game.
            {
                // When the scale differs from the baseline, it is applied at once and the old
                // baseline is handed to the UIScaleConfigurationModal.
                float scale = UIScaleSlider.value;
                if (scale != previousUIScale)
                {
                    ApplyUIScale(scale);
                    ModalDialogUiController.CreateCustom<UIScaleConfigurationModal>()?.Show(this, previousUIScale);
                }
            }

            // The selected option's size, which is compared below with the window's current size
            // and mode.
            Resolution targetResolution = resolutions[Resolutions.value];
            // Starts from currentResolution and then takes the window size from Screen.width and
            // Screen.height. The pair describes the window as it was before the change and is what
            // the confirmation modal receives.
            Resolution oldResolution = Screen.currentResolution;
            oldResolution.width = Screen.width;
            oldResolution.height = Screen.height;

            FullScreenMode fullScreenMode = Screen.fullScreenMode;
            FullScreenMode windowMode = GetWindowMode();
            
            // Applies only on a real change of size or window mode. Examples are 1920x1080 to
            // 1280x720, or a fullscreen window to windowed at the same size.
            if (oldResolution.width != targetResolution.width || oldResolution.height != targetResolution.height || windowMode != fullScreenMode) 
            {
                // Both stay disabled until OnEnable runs again.
                Resolutions.interactable = false;
                Fullscreen.interactable = false;
                // When the UI scale was not changed in this update, the scale is set to
                // UiScalingUtils.GetUiScaleSafeDefault before the new size is applied.
                if (UIScaleSlider.value == previousUIScale)
                {
                    ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());
                }
                SetResolution(targetResolution, windowMode);
                // The modal receives the previous window size and the previous fullscreen mode.
                ModalDialogUiController.CreateCustom<ResolutionConfigurationModal>()?.Show(this, oldResolution, fullScreenMode);
            }
            
            // Copies every picker back into the same Deps.Colors fields that OnEnable seeded them
            // from.
            Deps.Colors.TimelineBlinkingColor = ColorTimelineBlinking.pickedColor;
            Deps.Colors.TimelineStoppingColor = ColorTimelineStopping.pickedColor;
            Deps.Colors.TimelinePassingColor = ColorTimelinePassing.pickedColor;
            Deps.Colors.TimelinePastColor = ColorTimelinePast.pickedColor;

            Deps.Colors.Speed0Color = ColorTrackSpeed0.pickedColor;
            Deps.Colors.Speed1Color = ColorTrackSpeed1.pickedColor;
            Deps.Colors.Speed2Color = ColorTrackSpeed2.pickedColor;
            Deps.Colors.Speed3Color = ColorTrackSpeed3.pickedColor;

            Deps.Colors.StationSignColor = ColorStationSignsDefault.pickedColor;

            // The station pool is rebuilt from the pickers in array order and replaced in one
            // call.
            var pool = new Color[ColorsStationSigns.Length];
            for (var index = 0; index < ColorsStationSigns.Length; index++)
            {
                pool[index] = ColorsStationSigns[index].pickedColor;
            }
            Deps.Colors.SetStationColorPool(pool);
            
            // Raised last, after every value above has been stored and applied.
            Deps.EventManager.TriggerSettingsChanged();
        }

        /// <summary>
        /// Keeps the dropdown in step with a language switch made elsewhere. The index matches
        /// because languages mirrors the options. Assigning value fires the dropdown's change
        /// event.
        /// </summary>
        private void OnLanguageSwitched(Locale locale)
        {
            int index = Array.IndexOf(languages, locale);
            Languages.value = index;
        }

        /// <summary>
        /// The new index is ignored here because UpdateSettings reads Resolutions.value itself.
        /// </summary>
        private void OnResolutionValueChanged(int a)
        {
            UpdateSettings();
        }
        
        /// <summary>
        /// Rescales through MainControllerHolder.Current: the game, editor or menu controller.
        /// </summary>
        public static void ApplyUIScale(float scale)
        {
            PlayerSettings.SetUiScale(scale);
            MainControllerHolder.Current.UpdateUiScale();
        }

        /// <summary>
        /// ExclusiveFullScreen uses the overload that takes a plain fullscreen flag. Every other
        /// mode is passed through as it is.
        /// </summary>
        public static void SetResolution(Resolution resolution, FullScreenMode fullScreenMode)
        {
            Debug.Log($"Setting resolution: {resolution}, mode: {fullScreenMode}");
            
            bool isExclusiveFullScreen = fullScreenMode == FullScreenMode.ExclusiveFullScreen;
            if (isExclusiveFullScreen)
            {
                Screen.SetResolution(resolution.width, resolution.height, true);
            }
            else
            {
                Screen.SetResolution(resolution.width, resolution.height, fullScreenMode);
            }
        }

        /// <summary>
        /// Sets each FMOD bus from the stored decibel value, converted to linear gain by
        /// MathUtils.DecibelToLinear. The UI slider's value is stored as sound volume and drives
        /// the Ui bus, and the voice value drives the Narration bus.
        /// </summary>
        private void UpdateVolumes()
        {
            Bus masterBus = RuntimeManager.GetBus("bus:/Master");
            masterBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMasterVolume()));

            Bus uiBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ui");
            uiBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetSoundVolume()));

            Bus musicBus = RuntimeManager.GetBus("bus:/Master/Music");
            musicBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMusicVolume()));
            
            Bus alertsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Alerts");
            alertsBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAlertsVolume()));
            
            Bus ambientBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ambient");
            ambientBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAmbientVolume()));

            Bus voiceBus = RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
            voiceBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetVoiceVolume()));
        }
        
        /// <summary>
        /// Each reset follows one pattern. It flags the confirmation as shown, clears a settings
        /// group on Yes, reloads the widgets, reapplies them, and clears the flag on either button.
        /// </summary>
        public void ResetGameplaySettings()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetGameplayTitle)
                .WithText(LsResetGameplayText)
                .WithButton(LsYes, () =>
                {
                    PlayerSettings.ClearGameplay();
                    // RefreshSettings must come before UpdateSettings. Otherwise UpdateSettings
                    // would write the old widget values back over the cleared ones. Because the
                    // refresh ends on the Video tab, ShowGameplay then returns to the tab the
                    // reset came from.
                    RefreshSettings();
                    UpdateSettings();
                    ShowGameplay();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }

        public void ResetVideoSettings()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetVideoTitle)
                .WithText(LsResetVideoText)
                .WithButton(LsYes, () =>
                {
                    PlayerSettings.ClearVideo();
                    // Rescales the UI from the cleared settings before the widgets are reloaded.
                    // The Video tab left by RefreshSettings is already the right one.
                    MainControllerHolder.Current.UpdateUiScale();
                    RefreshSettings();
                    UpdateSettings();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }
        
        public void ResetAudioSettings()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetAudioTitle)
                .WithText(LsResetAudioText)
                .WithButton(LsYes, () =>
                {
                    PlayerSettings.ClearAudio();
                    RefreshSettings();
                    UpdateSettings();
                    // Returns to the Audio tab, which RefreshSettings switched away from.
                    ShowAudio();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }
        
        public void ResetControls()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetControlsTitle)
                .WithText(LsResetControlsText)
                .WithButton(LsYes, () =>
                {
                    // Clearing the overrides and then saving stores the empty override set, so the
                    // stored key binds match the defaults.
                    Deps.InputActions.asset.RemoveAllBindingOverrides();
                    SaveUserRebinds();
                    // Reloads the widgets, then returns to the Controls tab that RefreshSettings
                    // switched away from.
                    RefreshSettings();
                    ShowControls();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }
        
        public void ResetAcccessibility()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetAccessibilityTitle)
                .WithText(LsResetAccessibilityText)
                .WithButton(LsYes, () =>
                {
                    // After the clear, RefreshSettings reseeds the color pickers from Deps.Colors
                    // and ShowAccessibility restores the tab.
                    PlayerSettings.ClearAccessibility();
                    RefreshSettings();
                    ShowAccessibility();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }

        public void ResetAllSettings()
        {
            IsConfirmationModalShown = true;
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsResetAllTitle)
                .WithText(LsResetAllText)
                .WithButton(LsYes, () =>
                {
                    // Clears every group at once. The scale update and refresh then follow the
                    // same steps as the video reset.
                    PlayerSettings.Clear();
                    MainControllerHolder.Current.UpdateUiScale();
                    RefreshSettings();
                    UpdateSettings();
                    IsConfirmationModalShown = false;
                })
                .WithButton(LsNo, () =>
                {
                    IsConfirmationModalShown = false;
                })
                .Show();
        }

        /// <summary>
        /// Option 0 is a fullscreen window and option 1 is windowed. Any other mode throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int GetIndexFromWindowMode()
        {
            return Screen.fullScreenMode switch
            {
                FullScreenMode.FullScreenWindow => 0,
                FullScreenMode.Windowed => 1,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Inverse of GetIndexFromWindowMode for the selected option. An index other than 0 or 1
        /// throws.
        /// </summary>
        private FullScreenMode GetWindowMode()
        {
            int i = Fullscreen.value;
            return i switch
            {
                0 => FullScreenMode.FullScreenWindow,
                1 => FullScreenMode.Windowed,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Stores all binding overrides of the input action asset as one JSON string. It is called
        /// after each rebind and after a controls reset.
        /// </summary>
        public void SaveUserRebinds()
        {
            PlayerSettings.SetKeyBinds(Deps.InputActions.asset.SaveBindingOverridesAsJson());
        }
    }
}
