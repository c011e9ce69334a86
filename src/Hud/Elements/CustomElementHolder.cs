/*
 * Builds UI elements from a list of comma-separated specs. Each element is loaded asynchronously
 * through Addressables under a fixed address prefix and parented to the layout group. The first
 * field of a spec picks the prefab, and the remaining fields become its InitElement arguments. A
 * rebuild clears the old elements first. Each load captures the list instance that was current
 * when it started, so a load that finishes after a clear is destroyed instead of added.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Elements
{
    public class CustomElementHolder : MonoBehaviour
    {
        public VerticalLayoutGroup LayoutGroup;
        private const string PrefabAddressBase = "CustomElements/";
        private System.Collections.Generic.List<AbstractElement> elements;

        public void CreateElements(string[] components)
        {
            ClearElements();

            foreach (string component in components)
            {
                string[] items = component.Split(',');
                // Example: "Clock,a,b" loads "CustomElements/Clock" with the arguments a and b,
                // while a spec without commas gets no arguments.
                LoadObject(items[0], items.Skip(1).ToArray());
            }
        }

        public void ClearElements()
        {
            if (elements != null)
            {
                foreach (AbstractElement element in elements)
                {
                    element.Clear();
                    Destroy(element.gameObject);
                }

                elements.Clear();
                // Setting the list to null, not only clearing it, makes LoadObject create a new
                // list, so pending loads see a different instance and discard their results.
                elements = null;
            }
        }

        public virtual void LoadObject(string address, params string[] arguments)
        {
            if (elements == null)
            {
                elements = new System.Collections.Generic.List<AbstractElement>();
            }

            System.Collections.Generic.List<AbstractElement> target = elements;

            Addressables.InstantiateAsync(PrefabAddressBase + address, LayoutGroup.transform).Completed += AsyncUtils.CompletedCallback<GameObject>(
                operationHandle =>
                {
                    if (target != elements)
                    {
                        Destroy(operationHandle.Result);
                        return;
                    }

                    AbstractElement component = operationHandle.Result.GetComponent<AbstractElement>();
                    if (component == null)
                    {
                        Debug.LogWarning("CustomElement does not inherit from AbstractElement.");
                        return;
                    }

                    elements.Add(component);
                    component.InitElement(arguments);
                });
        }
    }
}
