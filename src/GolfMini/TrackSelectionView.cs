using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// Lanes of one course for training; a row tap opens that lane.
    /// </summary>
    public class TrackSelectionView : MonoBehaviour
    {
        public Text Title;
        public GameObject LanesContainer;
        public ListRowView LaneRowTemplate;

        public event Action OnClose = () => { };
        public event Action<int> OnOpenLane = (laneIndex) => { };

        private readonly List<ListRowView> _rows = new List<ListRowView>();

        /// <summary>
        /// The course of the lanes last shown (from the lanes' back-link).
        /// </summary>
        public Model.Course Course { get; private set; }

        public void Refresh(List<Model.Lane> lanes)
        {
            Course = lanes.Count > 0 ? lanes[0].Course : null;
            if (Course != null)
                Title.text = Translation.Get(Course.TranslationKey);

            LaneRowTemplate.gameObject.SetActive(false);
            ListRowView.DestroyAll(_rows);
            for (int i = 0; i < lanes.Count; i++)
            {
                int laneIndex = i;
                ListRowView row = ListRowView.AddClone(LaneRowTemplate, LanesContainer);
                row.Value.text = (i + 1).ToString();
                row.Title.text = lanes[i].DisplayName;
                row.Image.sprite = Resources.Load<Sprite>(lanes[i].ThumbnailPath);
                row.Mark.SetActive(false);
                row.Button.onClick.AddListener(() => OpenLane(laneIndex));
                _rows.Add(row);
            }
        }

        /// <summary>
        /// A lane row's button; laneIndex is the lane's position in its course.
        /// </summary>
        public void OpenLane(int laneIndex)
        {
            OnOpenLane(laneIndex);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            OnClose();
        }
    }
}
