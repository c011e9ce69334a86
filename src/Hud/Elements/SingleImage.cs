/*
 * Displays a sprite loaded asynchronously by the key in argument 0, with both borders shown unless
 * argument 1 is present and is not "1".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Elements
{
    public class SingleImage : AbstractElement
    {
        public Image Image;
        public GameObject Border1;
        public GameObject Border2;
        
        public override void InitElement(string[] arguments)
        {
            bool showBorder = true;
            if (arguments.Length > 1)
                showBorder = arguments[1] == "1";
            
            Border1.gameObject.SetActive(showBorder);
            Border2.gameObject.SetActive(showBorder);

            // The sprite is assigned whenever the load callback runs; until then the image keeps
            // its current sprite.
            Utils.AsyncUtils.LoadAssetAsync<Sprite>(arguments[0], operationHandle => Image.sprite = operationHandle.Result);
        }

        public override void Clear()
        {
        }
    }
}
