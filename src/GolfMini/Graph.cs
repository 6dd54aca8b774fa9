/*
 * Static store of plotted points and their display scale. Plot appends a point and raises
 * GraphDataUpdated, which GraphView listens to.
 */
using UnityEngine;
using System.Collections.Generic;
using Talletra;

namespace GolfMini {
    public static class Graph {
        public static SceneEvent GraphDataUpdated = new SceneEvent(false);
        public static List<Vector2> _Plots = new List<Vector2>();
        public static float XScale = 10;
        public static float YScale = 10;

        public static void Plot(float x, float y) {
            _Plots.Add(new Vector2(x, y));
            GraphDataUpdated.Invoke();
        }
    }
}
