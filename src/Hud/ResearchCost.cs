/*
 * Shows a primary and a secondary research cost, each in its own TrainWithNumber. A slash or a
 * spacer between them appears only when both numbers are visible, and displaySlash chooses which
 * one. The ResearchItem overload hides zeros and uses the spacer.
 */
using UnityEngine;

namespace Game.Hud
{
    public class ResearchCost : MonoBehaviour
    {
        public TrainWithNumber Primary;
        public TrainWithNumber Secondary;
        public GameObject Slash;
        public GameObject AlternativeSpacer;

        public void SetResearchCost(int primary, int secondary, bool hideZeros = true, bool displaySlash = false)
        {
            Primary.SetNumber(primary, hideZeros);
            Secondary.SetNumber(secondary, hideZeros);
            Slash.SetActive(Primary.Holder.activeSelf && Secondary.Holder.activeSelf && displaySlash);
            AlternativeSpacer.SetActive(Primary.Holder.activeSelf && Secondary.Holder.activeSelf && !displaySlash);
        }

        public void SetResearchCost(ResearchController.ResearchItem research)
        {
            SetResearchCost(research.PrimaryPointsNeeded, research.SecondaryPointsNeeded);
        }
    }
}
