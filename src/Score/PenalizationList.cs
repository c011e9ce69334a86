/*
 * Lists penalty log entries using the given row prefab. GetItems hands the base panel the public
 * list itself, not a copy, so the list is set from outside.
 */
using System.Collections.Generic;
using Game.Hud;

namespace Game.Score {
    public class PenalizationList : AbstractListPanel<PenalizationLogEntry, PenalizationItem> {
        public PenalizationItem PenalizationItemPrefab;
        public List<PenalizationLogEntry> PenalizationLogEntries;

        protected override IList<PenalizationLogEntry> GetItems() {
            return PenalizationLogEntries;
        }

        protected override PenalizationItem GetItemPrefab() {
            return PenalizationItemPrefab;
        }
    }
}
