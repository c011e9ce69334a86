/*
 * Picks narration keys at random without repeating any until all have been played, then starts a
 * new round. Each key maps to whether it has played in the current round. The saved state copies
 * those flags and later writes them back only for keys that are registered again.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Story
{
    public class MultipleChapterNarrations
    {
        private readonly Dictionary<string, bool> narrations = new();

        /// <summary>
        /// Keys must be unique, since Dictionary.Add throws on a duplicate; returning this lets
        /// calls be chained.
        /// </summary>
        public MultipleChapterNarrations WithNarration(string narrationKey, bool narrationPlayedState = false)
        {
            narrations.Add(narrationKey, narrationPlayedState);
            return this;
        }

        public string GetNextRandomNarration()
        {
            // At least one key must be registered. Example: with A and B both played, every flag
            // is reset, so either key can be chosen and a new round begins.
            if (narrations.All(narration => narration.Value))
            {
                narrations.Keys.ToList().ForEach(key => narrations[key] = false);
            }

            var narrationsToSelectFrom = narrations.Where(narration => !narration.Value)
                .Select(pair => pair.Key)
                .ToList();

            var randomKey = narrationsToSelectFrom[Random.Range(0, narrationsToSelectFrom.Count)];
            narrations[randomKey] = true;

            return randomKey;
        }

        public SavedMultipleChapterNarrationsState GetSavedState() => new(this);

        [System.Serializable]
        public class SavedMultipleChapterNarrationsState
        {
            private Dictionary<string, bool> narrations = new();

            private SavedMultipleChapterNarrationsState()
            {
            }

            public SavedMultipleChapterNarrationsState(MultipleChapterNarrations item)
            {
                item.narrations.ForEach(narration => { this.narrations.Add(narration.Key, narration.Value); });
            }

            public void Load(MultipleChapterNarrations item)
            {
                narrations?.ForEach(narration =>
                {
                    if (item.narrations.ContainsKey(narration.Key))
                    {
                        item.narrations[narration.Key] = narration.Value;
                    }
                });
            }
        }
    }
}
