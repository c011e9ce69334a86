/*
 * Drives the child Toggles as a radio group over an ISingleSelectionAdapter. Toggle i stands for
 * adapter index i, and toggles beyond the adapter's Count are hidden. Each frame Refresh copies
 * the adapter's selection into the toggles and makes the selected one non-interactable. A user
 * click on a toggle sets that index in the adapter with the event fired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class RadioGroup : MonoBehaviour
    {
        /// <summary>
        /// Ensure that toggle components are in the same order as enum elements are.
        /// This is default behaviour of GetComponentsInChildren method.
        /// </summary>
        private List<Toggle> toggles;
        private ISingleSelectionAdapter singleSelectionAdapter;

        private bool suppressTypeChange = false;

        private void Awake()
        {
            toggles = new List<Toggle>(GetComponentsInChildren<Toggle>());

            foreach (var toggle in toggles)
            {
                // Each toggle is captured in its own handler, so OnChange knows which one changed.
                toggle.onValueChanged.AddListener(delegate { OnChange(toggle); });
            }

            // Does nothing here unless an adapter was set before Awake; SetAdapter runs it again.
            UpdateDisplayedTogglesCount();
        }

        private void Update()
        {
            if (singleSelectionAdapter == null) return;

            Refresh();
        }

        public void SetAdapter(ISingleSelectionAdapter adapter)
        {
            singleSelectionAdapter = adapter;
            UpdateDisplayedTogglesCount();
        }

        private void Refresh()
        {
            for (int i = 0; i < singleSelectionAdapter.Count && i < toggles.Count; ++i)
            {
                Toggle toggle = toggles[i];
                // The flag is raised around the programmatic isOn change so that OnChange does not
                // write back to the adapter.
                suppressTypeChange = true;

                bool isOn = singleSelectionAdapter.IsSelected(i);
                toggle.isOn = isOn;
                // The selected toggle cannot be clicked, so the user cannot switch it off.
                toggle.interactable = !isOn;

                suppressTypeChange = false;
            }
        }

        private void OnChange(Toggle selected)
        {
            if (suppressTypeChange) return;

            int indexOf = toggles.IndexOf(selected);

            singleSelectionAdapter.SetSelected(indexOf, true);
        }

        private void UpdateDisplayedTogglesCount()
        {
            if(singleSelectionAdapter == null) return;
            if (toggles == null) return;

            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].gameObject.SetActive(i < singleSelectionAdapter.Count);
            }
        }
    }
}
