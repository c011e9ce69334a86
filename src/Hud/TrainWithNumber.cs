/*
 * Shows a number or a piece of text in a label inside a holder object, and hides the holder for a
 * zero count unless hideZeros is false.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class TrainWithNumber : MonoBehaviour
    {
        public TextMeshProUGUI Number;
        
        public GameObject Holder;
        
        public void SetNumber(int number, bool hideZeros = true)
        {
            // With the default hideZeros, 0 hides the holder and leaves the previous text in the
            // label.
            if (number == 0 & hideZeros)
            {
                Holder.gameObject.SetActiveWithCheck(false);
                return;
            }

            Holder.gameObject.SetActiveWithCheck(true);
            Number.text = number.ToString();
        }

        public void SetText(string text)
        {
            Holder.gameObject.SetActiveWithCheck(true);
            Number.text = text;
        }
    }
}
