/*
 * Drives the clickable name sign of one railway station on the board: background colour, text font
 * and colour, size, hover and click handling, and a flashing unlock animation. InitStationSign
 * links sign and station both ways. SetDefaultColor recomputes colours, material and font from the
 * colour setting, highlight, enabled state and game mode, and runs again on pointer exit,
 * highlight changes and the events subscribed in OnEnable. While the unlock tween plays it owns
 * the background colour, and colour updates leave that alone. A sign whose station has no tracks
 * is plain: its background is hidden and hover and click are ignored.
 */
using System.Collections;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Pool;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board {
    public class StationSign : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IFocusable {
        public TextMeshPro Text;
        public SpriteRenderer SignSpriteRenderer;
        public BoxCollider2D BoxCollider;
        public GameObject Light;
        public Color TextNonActiveColor;

        [Header("Train accept buttons")]
        public RectTransform TrainButtonsCanvas;
        public WaitingTrainDetail AcceptButtons;

        [Header("Audio")]
        public FMODUnity.StudioEventEmitter HoverAudio;
        public FMODUnity.StudioEventEmitter BlinkingAudio;
        public FMODUnity.StudioEventEmitter ActivateAudio;
        public AudioSource AmbientAudio;
        private TMP_FontAsset fontMaterial;

        [Header("Fonts")]
        public TMP_FontAsset TextNormalFont;
        public TMP_FontAsset TextContrastFont;

        [Header("Material")]
        public Material NormalMaterial;
        public Material HoverMaterial;

        public Game.Railroad.Station Station;
        private Colors colors;

        /// <summary>
        /// Read on every use, so a change to the interface setting applies at the next colour or
        /// font update.
        /// </summary>
        private bool coloredStationSign => Context.Ctx.Deps.InterfaceController.ColoredStationSigns;
        private bool signEnabled;

        public bool SignEnabled {
            get { return signEnabled; }
            set {
                signEnabled = value;

                // In buying mode an enabled sign of an inactive station gets the non-active
                // colour; otherwise the default colour is applied unless the unlock tween is
                // running.
                if (signEnabled && !Station.Active && Context.Ctx.Deps.GameController?.CurrentGameMode == GameController.GameMode.Buying) {
                    SignSpriteRenderer.color = colors.NonActiveColor;
                } else {
                    if (signUnlockSequence == null || !signUnlockSequence.IsPlaying()) {
                        SignSpriteRenderer.color = DefaultColor;
                    }
                }

                // Disabled signs get the dimmed text colour.
                Text.color = value ? Color.white : TextNonActiveColor;
                Text.font = GetTextFont();
                UpdateLight();
            }
        }

        private bool plainSign;
        private bool highlighted;

        private Color bgDefaultColor;
        private bool lightEnabledInOptions;

        private Sequence signUnlockSequence;
        private bool initialized;

        public void PlayUnlockingAnimation() {
            // A running unlock tween is not restarted by a second call.
            if (signUnlockSequence != null && signUnlockSequence.IsPlaying()) {
                return;
            }

            if (!initialized) { // Prevent unlocking sign on loading game
                return;
            }

            // Starting from the non-active colour, four chained colour tweens flash the background
            // towards its default colour and end with a plain fade. OnKill clears the field so a
            // later call can start a new sequence.
            SignSpriteRenderer.color = colors.NonActiveColor;
            signUnlockSequence = DOTween.Sequence()
                .Join(
                    SignSpriteRenderer.DOColor(bgDefaultColor, 0.2f).SetDelay(1f).SetEase(Ease.Flash, 2, 0))
                .Append(
                    SignSpriteRenderer.DOColor(bgDefaultColor, 0.3f).SetDelay(0.4f).SetEase(Ease.Flash, 4, 0f))
                .Append(
                    SignSpriteRenderer.DOColor(bgDefaultColor, 0.2f).SetDelay(0.2f).SetEase(Ease.Flash, 2, 0f))
                .Append(
                    SignSpriteRenderer.DOColor(bgDefaultColor, 0.5f).SetDelay(0.5f)
                )
                .Play()
                .OnKill(() => { signUnlockSequence = null; });
            ActivateAudio.Play();
            return;
        }

        /// <summary>
        /// Disabled signs of stations with tracks use the non-active colour; otherwise the
        /// highlight colour or the stored background colour applies.
        /// </summary>
        public Color DefaultColor {
            get {
                if (!signEnabled && !plainSign) {
                    return colors.NonActiveColor;
                }

                if (!highlighted) {
                    return bgDefaultColor;
                } else {
                    return colors.HighlightedColor;
                }
            }
        }

        public void InitStationSign(Game.Railroad.Station station) {
            Station = station;

            station.StationSign = this;

            AcceptButtons.InitStationSignButtons(station);

            // fontMaterial keeps the chosen font so Blink can restore it after switching to the
            // normal font.
            fontMaterial = Text.font = GetTextFont();
            Text.color = Color.white;

            SetDefaultColor();
        }

        private TMP_FontAsset GetTextFont() {
            // Disabled signs use the contrast font and highlighted ones the normal font.
            // Otherwise, with coloured signs on, the station colour decides whether the contrast
            // font is needed.
            if (!SignEnabled) {
                return TextContrastFont;
            } else if (highlighted) {
                return TextNormalFont;
            } else {
                if (coloredStationSign)
                    return Colors.GetStationColorRequireContrast(Station) ? TextContrastFont : TextNormalFont;
                else {
                    return TextNormalFont;
                }
            }
        }

        public void Awake() {
            colors = Context.Ctx.Deps.Colors;
            bgDefaultColor = Context.Ctx.Deps.Colors.StationSignColor;
        }

        /// <summary>
        /// Runs after Awake and on every enable, replacing the Colors reference taken in Awake.
        /// </summary>
        public void OnEnable() {
            lightEnabledInOptions = PlayerSettings.Get2dLights();
            colors = MainControllerHolder.Current.GetColors();
            // Each subscription has a matching removal in OnDisable, so a disabled sign ignores
            // these events.
            Context.Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            Context.Ctx.Deps.EventManager.StationColorChanged += SetDefaultColor;
        }

        private void OnDisable() {
            Context.Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Context.Ctx.Deps.EventManager.StationColorChanged -= SetDefaultColor;
            // Also silences the blinking sound when the sign is disabled.
            BlinkingAudio.Stop();
        }

        private void OnDestroy() {
            // Killing the tween fires its OnKill, which clears the field.
            signUnlockSequence?.Kill();
        }

        private void UpdateSettings() {
            lightEnabledInOptions = PlayerSettings.Get2dLights();
            UpdateLight();
        }

        private void InterfaceConfigurationChanged() {
            fontMaterial = Text.font = GetTextFont();
            SetDefaultColor();
            if (signUnlockSequence != null && signUnlockSequence.IsPlaying()) {
                // SetDefaultColor skipped the background while the tween runs, so the final colour
                // is applied when the tween completes.
                signUnlockSequence.OnComplete(() => {
                    SignSpriteRenderer.color = DefaultColor;
                });
            }
        }

        private void LevelStarted(object[] args) {
            // Unlocking is allowed only from level start on; the sign of a station already active
            // then plays the unlock animation.
            initialized = true;
            if (Station.Active) {
                PlayUnlockingAnimation();
            }
        }

        private void FixedUpdate() {
            // Checked every physics step: a station with no tracks, or a null track list, makes
            // the sign plain and hides the background sprite.
            if (Station == null) { return; }

            if (Station.Tracks != null) {
                plainSign = Station.Tracks.Count == 0;
            } else {
                plainSign = true;
            }

            UpdateLight();
            SignSpriteRenderer.enabled = !plainSign;
        }

        private bool isBlinking;
        private Coroutine blinkingCoroutine;

        private void EnsureNotBlinking() {
            if (!isBlinking)
                return;

            isBlinking = false;
            StopCoroutine(blinkingCoroutine);
            blinkingCoroutine = null;
        }

        /// <summary>
        /// The flag keeps at most one Blink coroutine running and lets EnsureNotBlinking stop it.
        /// </summary>
        private void EnsureBlinking() {
            if (isBlinking)
                return;

            isBlinking = true;
            blinkingCoroutine = StartCoroutine(Blink());
        }

        /// <summary>
        /// Every half second it toggles between the sign's default colour with its chosen font and
        /// the general default colour with the normal font. The test reads the sprite's current
        /// colour, so any other colour switches to the sign's default first.
        /// </summary>
        private IEnumerator Blink() {
            while (true) {
                if (SignSpriteRenderer.color == DefaultColor) {
                    SignSpriteRenderer.color = colors.DefaultColor;
                    Text.font = TextNormalFont;
                } else {
                    SignSpriteRenderer.color = DefaultColor;
                    Text.font = fontMaterial;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        public void SetName(string stationName) {
            if (Text != null) {
                Text.text = stationName;
                // Resizing waits for the end of the frame so TextMeshPro has laid out the new
                // text.
                StartCoroutine(UpdateBackgroundSize());
            }
        }

        public void Highlight() {
            highlighted = true;
            SetDefaultColor();
        }

        public void ClearHighlight() {
            highlighted = false;
            SetDefaultColor();
        }

        private void UpdateLight() {
        }

        private IEnumerator UpdateBackgroundSize() {
            yield return new WaitForEndOfFrame();
            // Background, button canvas and collider all take the rendered text width plus 60
            // units of padding. For example, text 140 units wide gives 200. If the sum is
            // negative, 60 is used.
            var width = Text.GetRenderedValues(false).x + 60f;
            if (width < 0) width = 60f;
            SignSpriteRenderer.size = new Vector2(width, SignSpriteRenderer.size.y);

            TrainButtonsCanvas.sizeDelta = new Vector2(width, TrainButtonsCanvas.sizeDelta.y);
            BoxCollider.size = new Vector2(width, BoxCollider.size.y);

            yield return null;
        }

        public void Clear() {
            Destroy(gameObject);
        }

        public Bounds GetBounds() {
            // Returns empty bounds at the origin when the sprite renderer is missing.
            if (SignSpriteRenderer == null) {
                return new Bounds(Vector3.zero, Vector3.zero);
            }

            return SignSpriteRenderer.bounds;
        }

        public Vector3 GetPosition() {
            return transform.position;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // A plain sign ignores hover. Otherwise the hover sound plays and the hover material
            // is applied; OnPointerExit restores the normal material through SetDefaultColor.
            if (plainSign) {
                return;
            }

            HoverAudio.Play();
            SignSpriteRenderer.material = HoverMaterial;
        }

        public void OnPointerExit(PointerEventData eventData) {
            SetDefaultColor();
        }

        public void ChangeDefaultColor(int colorIndex) {
            Station.StationColorIndex = colorIndex;
            SetDefaultColor();
            // Broadcasts the change, so every enabled sign, this one included, runs
            // SetDefaultColor again.
            Context.Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        private void SetDefaultColor() {
            bgDefaultColor = coloredStationSign ? Colors.GetStationColor(Station) : Context.Ctx.Deps.Colors.StationSignColor;
            // Text takes the default colour when the sign is enabled or highlighted and is dimmed
            // otherwise.
            Text.color = signEnabled || highlighted ? colors.DefaultColor : TextNonActiveColor;
            SignSpriteRenderer.material = NormalMaterial;
            Text.font = GetTextFont();
            // While the unlock tween runs only text, font and material are updated, not the
            // background colour.
            if (signUnlockSequence != null && signUnlockSequence.IsPlaying()) {
                return;
            }
            // The non-active colour is used only in buying mode for an enabled sign of an inactive
            // station. Every other case, including a missing game controller, takes DefaultColor.
            SignSpriteRenderer.color = Station.Active || !SignEnabled || Context.Ctx.Deps.GameController?.CurrentGameMode != GameController.GameMode.Buying ? DefaultColor : colors.NonActiveColor;
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (plainSign) {
                return;
            }

            // A click passes the station to the input controller unless the sign is plain.
            Context.Ctx.Deps.InputController.StationSignClicked(Station);
        }

        /// <summary>
        /// Returns the source so the caller can control or stop the ambient sound.
        /// </summary>
        public AudioSource PlayAmbient() {
            AmbientAudio.Play();
            return AmbientAudio;
        }
    }
}
