/*
 * Rebuilds a graph legend on each Refresh: identifiers created before are destroyed, then one per
 * dataset is instantiated under the holder, in list order, with its name and color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Hud
{
    public class GraphLegend : MonoBehaviour
    {
        public GraphLegendDatasetIdentifier DatasetIdentifierPrefab;
        public Transform DatasetIdentifiersHolder;

        private List<GameObject> datasetIdentifiers = new List<GameObject>();

        public void Refresh(List<DatasetMetaData> datasetMetaData)
        {
            foreach (var dataset in datasetIdentifiers)
            {
                // Destroy takes effect at the end of the frame, so old entries stay in the
                // hierarchy until then.
                Destroy(dataset);
            }
            datasetIdentifiers.Clear();
            
            datasetMetaData.ForEach(metaData =>
            {
                var identifier = Instantiate(DatasetIdentifierPrefab, DatasetIdentifiersHolder);
                identifier.SetIdentifier(metaData.Name, metaData.Color);
                datasetIdentifiers.Add(identifier.gameObject);
            });
        }
    }
}
