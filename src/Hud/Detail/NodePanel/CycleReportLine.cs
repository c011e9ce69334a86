/*
 * Shows one report line: the previous and pre-previous values as money deltas and the percentage
 * change from the pre-previous to the previous value. When ColorBySign is set, each text is
 * colored by its leading sign.
 */
using Game.Context;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class CycleReportLine : UnityEngine.MonoBehaviour
    {
        public TMPro.TextMeshProUGUI PreviousBalance;

        public TMPro.TextMeshProUGUI PrePreviousBalance;

        public TMPro.TextMeshProUGUI Change;

        public bool ColorBySign;

        public void UpdateValues(int previous, int prePrevious, bool onlyPrevious)
        {
            // With onlyPrevious, the pre-previous and change texts are hidden but still filled
            // below.
            PrePreviousBalance.gameObject.SetActive(!onlyPrevious);
            Change.gameObject.SetActive(!onlyPrevious);

            PreviousBalance.text = StringUtils.MoneyDelta(previous);
            PrePreviousBalance.text = StringUtils.MoneyDelta(prePrevious);
            Change.text = StringUtils.PercentualDelta(prePrevious, previous);

            if (!ColorBySign)
            {
                return;
            }

            SetColorBySign(PreviousBalance);
            SetColorBySign(PrePreviousBalance);
            SetColorBySign(Change);
        }

        private void SetColorBySign(TMPro.TextMeshProUGUI text)
        {
            // Empty text has no first character to inspect, so its color is left unchanged.
            if (StringUtils.IsNullEmptyOrWhiteSpace(text.text))
            {
                return;
            }

            // The color comes from the first character of the formatted text: '+' gives green, '-'
            // the occupied color, and anything else white.
            text.color = text.text[0] switch
            {
                '+' => Ctx.Deps.Colors.UiGreen,
                '-' => Ctx.Deps.Colors.OccupiedColor,
                _ => UnityEngine.Color.white
            };
        }
    }
}
