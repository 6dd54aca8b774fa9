using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// One row of the project-written lists (lanes, courses, scorecard, news); cloned from a
    /// template held by the list view. Each view uses the widgets it needs.
    /// </summary>
    public class ListRowView : MonoBehaviour
    {
        public Text Title;
        public Text Detail;
        public Text Value;
        public Image Image;
        public GameObject Mark;
        public Button Button;

        /// <summary>
        /// Clones the template, parents the copy under container and shows it.
        /// </summary>
        public static T AddClone<T>(T template, GameObject container) where T : Component
        {
            T row = (T)Object.Instantiate(template);
            container.AddUIChild(row.gameObject);
            row.gameObject.SetActive(true);
            return row;
        }

        public static void DestroyAll<T>(List<T> rows) where T : Component
        {
            foreach (T row in rows)
            {
                if (row != null)
                    Destroy(row.gameObject);
            }
            rows.Clear();
        }
    }
}
