/*
 * Shows short floating text labels on the game board using pooled instances. The localized
 * overloads wait for the string through FillLocalizedStringOnce and then call the string
 * overloads. These take a pooled instance parented to the board, set the text, start the slow
 * scroll-up animation, tint it by message type and place it. The Vector2 overload converts the
 * position through GameBoard.ScalePoint; the Vector3 overload uses the position as given.
 */
using Pool;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Board {
    public class ScrollText : PooledObject {

        public TextMeshPro Text;
        public Animator Animator;

        /// <summary>
        /// Alert and Warning both map to the orange UI colour, Positive to green, and Default to
        /// the default colour.
        /// </summary>
        public enum Type {
            Default,
            Alert,
            Warning,
            Positive
        }

        public static void ShowText(ScrollText scrollTextPrefab, CachedLocalizedString textToShow,
            Vector2 position, Type type = Type.Default) {
            // The label is created inside the callback, once the localized string is available, so
            // nothing is returned here.
            textToShow.FillLocalizedStringOnce(s => { ShowText(scrollTextPrefab, s, position, type); });
        }

        public static void ShowText(ScrollText scrollTextPrefab, CachedLocalizedString textToShow,
            Vector3 position, Type type = Type.Default) {
            textToShow.FillLocalizedStringOnce(s => { ShowText(scrollTextPrefab, s, position, type); });
        }

        /// <summary>
        /// Uses the scroll text prefab held by the game controllers and takes a board grid
        /// position.
        /// </summary>
        public static void ShowText(CachedLocalizedString textToShow, Vector2 position, Type type = Type.Default) {
            ShowText(Context.Ctx.Deps.GameControllers.ScrollTextPrefab, textToShow, position, type);
        }

        public static ScrollText ShowText(ScrollText prefab, string text, Vector3 position, Type type = Type.Default) {
            var scrollText = prefab.GetPooledInstance<ScrollText>(Context.Ctx.Deps.GameBoard.Transform);
            scrollText.SetTextSlower(text);
            Colors colors = Context.Ctx.Deps.Colors;
            // Without a Colors dependency the pooled instance keeps its current text colour.
            if (colors != null) {
                switch (type) {
                    case Type.Alert:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Warning:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Positive:
                        scrollText.Text.color = colors.UiGreen;
                        break;
                    default:
                        scrollText.Text.color = colors.DefaultColor;
                        break;
                }
            }

            // Applied as a local position under the board transform, without scaling.
            scrollText.transform.localPosition = position;
            return scrollText;
        }

        public static ScrollText ShowText(ScrollText prefab, string text, Vector2 position, Type type = Type.Default) {
            var scrollText = prefab.GetPooledInstance<ScrollText>(Context.Ctx.Deps.GameBoard.Transform);
            scrollText.SetTextSlower(text);
            Colors colors = Context.Ctx.Deps.Colors;
            if (colors != null) {
                switch (type) {
                    case Type.Alert:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Warning:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Positive:
                        scrollText.Text.color = colors.UiGreen;
                        break;
                    default:
                        scrollText.Text.color = colors.DefaultColor;
                        break;
                }
            }

            // Grid coordinates are converted to board space before positioning.
            scrollText.transform.localPosition = GameBoard.ScalePoint(position, 0f);
            return scrollText;
        }

        /// <summary>
        /// Sets the text and starts the ScrollTextUpSlower animator state;
        /// ScrollTextAnimation.Clear is what returns the instance to the pool.
        /// </summary>
        public void SetTextSlower(string text) {
            Text.SetText(text);
            Animator.Play("ScrollTextUpSlower");
        }
    }
}
