/*
 * With two or more children, it shows the connecting line and sets the top padding to 20;
 * otherwise it hides the line and sets the padding to 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    public class ResearchChildrenHolder : MonoBehaviour
    {
        public GameObject Line;
        public HorizontalLayoutGroup HorizontalLayoutGroup;

        public void SetCount(int childrenCount)
        {
            Line.gameObject.SetActive(childrenCount > 1);
            HorizontalLayoutGroup.padding.top = childrenCount > 1 ? 20 : 0;
        }
    }
}
