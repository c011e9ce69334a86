/*
 * Sets a dialog's text, sizes its background sprite to the text with a 120-unit margin in each
 * direction, and moves the dialog to the given x and y while keeping its own z.
 */
using TMPro;
using UnityEngine;

namespace Game.Board
{
    public class BoardDialog : MonoBehaviour
    {
        public TextMeshPro DialogText;
        public SpriteRenderer SpriteRenderer;

        public void UpdateContent(Vector3 pointsTo, string displayedText)
        {
            DialogText.SetText(displayedText);
            // Forces the mesh to rebuild so the renderer bounds read next reflect the new text
            // rather than the previous one.
            DialogText.ForceMeshUpdate();
            Vector3 textSize = DialogText.GetComponent<Renderer>().bounds.size;
            Vector3 vector3 = new Vector3(pointsTo.x, pointsTo.y, transform.position.z);
            SpriteRenderer.size = new Vector2(textSize.x + 120f, textSize.y + 120f);
            transform.position = vector3;
        }
    }
}
