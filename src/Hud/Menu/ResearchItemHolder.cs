/*
 * Configures the connector graphics around one research tree item. An item with a parent shows an
 * arrow and both side lines, and a lone item hides both lines. The first item's left line and the
 * last item's right line become fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    public class ResearchItemHolder : MonoBehaviour
    {
        public Image     LineLeft;
        public Image     LineRight;
        public GameObject Arrow;

        readonly Color hidden = new Color(0, 0, 0, 0);

        public void SetParent(string itemParent)
        {
            Arrow.SetActive(itemParent != null);
            LineLeft.gameObject.SetActive(itemParent != null);
            LineRight.gameObject.SetActive(itemParent != null);
        }

        public void SetAlone()
        {
            LineLeft.gameObject.SetActive(false);
            LineRight.gameObject.SetActive(false);

        }

        public void SetFirst()
        {
            LineLeft.color = hidden;
        }

        public void SetMiddle()
        {
            //Nothing to do in default
        }

        public void SetLast()
        {
            LineRight.color = hidden;
        }
    }
}
