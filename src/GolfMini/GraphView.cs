/*
 * Draws every point in Graph._Plots as a copy of the hidden Point template inside PointsContainer.
 * All markers are rebuilt on each GraphDataUpdated event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Talletra;
using GolfMini;

namespace GolfMini {
    public class GraphView: MonoBehaviour {
        public GameObject PointsContainer;
        public GameObject Point;

        private List<GameObject> _controls;

        void Awake() {
            _controls = new List<GameObject>();
            Point.SetActive(false);
            Graph.GraphDataUpdated.Subscribe(() => updateGraph());
        }

        /// <summary>
        /// Old markers are destroyed first, then one is made per stored point. For example, the
        /// point (2,3) at scale 10 is placed at (20,30).
        /// </summary>
        private void updateGraph() {
            foreach(GameObject control in _controls) {
                Object.Destroy(control);
            }
            _controls.Clear();

            foreach(Vector2 plot in Graph._Plots) {
                GameObject instance = (GameObject)Instantiate(Point);
                RectTransform t = (RectTransform)instance.transform;
                t.anchoredPosition = new Vector2(plot.x * Graph.XScale, plot.y * Graph.YScale);
                instance.SetActive(true);
                PointsContainer.AddUIChild(instance);
                _controls.Add(instance);
            }
        }
    }
}
