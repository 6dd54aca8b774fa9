/*
 * Shows the duel ladder one page of 75 rankings at a time. Refresh starts again from page 0 and
 * LoadNextResults moves on a page; both clear the rows and call loadLines, which asks the rankings
 * controller for the page and, if the reply is still the latest, clones alternating rows with
 * shared positions for equal points. The title comes from the store manifest and is redrawn when
 * it updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// Paged duel leaderboard, built like CourseRecordsView: rows cloned from two alternating
    /// templates, a spinner while a page loads, and a "next" button while rankings remain.
    /// </summary>
    public class LadderScoresView : MonoBehaviour
    {
        public ScrollRect ScrollView;
        public GameObject ScrollContentPanel;
        public GameObject NextResultsButton;
        public GameObject ProgressWheel;
        public LadderLeaderboardLine LinePanel;
        public LadderLeaderboardLine AlternateLinePanel;
        public Text Title;

        public Color LoggedInPlayerBackgroundColor;
        public Color LoggedInPlayerTextColor;

        private LadderRankingsController _rankingsController;
        private RootModel _rootModel;
        private Talletra.IDelayedMethodInvoker _delayed;

        private int _page;
        private int _pageSize = 75;
        private int _currentPos;
        /// <summary>
        /// Points of the position last given out; Refresh starts it at int.MaxValue so the first
        /// ranking opens a new position.
        /// </summary>
        private int _currentPosPoints;
        // Only the reply to the latest request is shown.
        private int _requestCount;
        private readonly List<LadderLeaderboardLine> _lines = new List<LadderLeaderboardLine>();

        public void Init(LadderRankingsController rankingsController, RootModel rootModel, ShopController shopController, Talletra.IDelayedMethodInvoker delayed)
        {
            _rankingsController = rankingsController;
            _rootModel = rootModel;
            _delayed = delayed;

            LinePanel.gameObject.SetActive(false);
            AlternateLinePanel.gameObject.SetActive(false);

            shopController.OnStoreManifestUpdated.Subscribe(refreshTitle);
            refreshTitle();
        }

        public void Refresh()
        {
            _page = 0;
            _currentPos = 0;
            _currentPosPoints = int.MaxValue;

            NextResultsButton.SetActive(false);
            refreshTitle();
            ListRowView.DestroyAll(_lines);
            scrollToTop();
            loadLines(null);
        }

        /// <summary>
        /// The "next" button: replaces the rows with the next page; positions carry over.
        /// </summary>
        public void LoadNextResults()
        {
            // Position and points are not reset, so a tie crosses pages: if page 0 ends with 100
            // points at position 75, a 100 on page 1 also shows 75.
            _page++;
            ListRowView.DestroyAll(_lines);
            NextResultsButton.SetActive(false);
            loadLines(scrollToTop);
        }

        private void refreshTitle()
        {
            Dictionary<string, string> titles = _rootModel.StoreManifest != null ? _rootModel.StoreManifest.LocalizedDuelLeaderboardTitle : null;
            // Falls back to the COMMON_HIGHSCORES text when there is no manifest or it has no
            // titles.
            Title.text = titles != null && titles.Count > 0 ? Translation.SelectUsingLanguage(titles) : Translation.Get("COMMON_HIGHSCORES");
        }

        private void scrollToTop()
        {
            // Deferred by 0.001 s through the invoker; a Y of 1 in normalizedPosition is the top
            // of the scroll view.
            _delayed.InvokeLater(() =>
            {
                ScrollView.StopMovement();
                ScrollView.normalizedPosition = ScrollView.normalizedPosition.ChangeY(1.0f);
            }, 0.001f);
        }

        private void loadLines(Action onResultsReceived)
        {
            ProgressWheel.SetActive(true);
            // Each call takes a new number; a reply whose number is no longer the latest is
            // dropped without touching the rows or the spinner.
            int request = ++_requestCount;
            // Page is copied now, so a later LoadNextResults doesn't shift this reply's positions.
            int page = _page;

            _rankingsController.FetchRankingsFromServer((data) =>
            {
                if (request != _requestCount)
                    return;

                ProgressWheel.SetActive(false);
                if (onResultsReceived != null)
                    onResultsReceived();

                List<PlayerLadderRanking> rankings = data.PageRankings ?? new List<PlayerLadderRanking>();
                // E.g. page 1 with 75 rankings and a total of 160: 75 + 75 = 150 < 160, so Next
                // shows.
                if (page * _pageSize + rankings.Count < data.TotalCount)
                    NextResultsButton.SetActive(true);

                for (int i = 0; i < rankings.Count; i++)
                {
                    // Equal points share a position: 120, 120, 100 gives 1, 1, 3.
                    if (rankings[i].P < _currentPosPoints)
                    {
                        // E.g. page 1, i = 3 gives position 79.
                        _currentPos = page * _pageSize + i + 1;
                        _currentPosPoints = rankings[i].P;
                    }

                    // Even indexes use LinePanel and odd ones AlternateLinePanel.
                    LadderLeaderboardLine line = ListRowView.AddClone(i % 2 == 0 ? LinePanel : AlternateLinePanel, ScrollContentPanel);
                    fillPlayerLine(_currentPos, rankings[i], line);
                    _lines.Add(line);
                }

                // Keeps the Next button below the new rows.
                NextResultsButton.transform.SetAsLastSibling();
            }, page * _pageSize, _pageSize);
        }

        private void fillPlayerLine(int position, PlayerLadderRanking ranking, LadderLeaderboardLine line)
        {
            line.PlayerPositionLabel.text = position.ToString();
            line.PlayerNameLabel.text = ranking.N;
            line.PlayerPointsLabel.text = ranking.P.ToString();

            // Highlights by display name, so every row whose name equals the logged-in player's is
            // colored.
            if (_rootModel.Account.IsLoggedIn && ranking.N == _rootModel.Account.DisplayName)
            {
                line.PlayerNameBackgroundImage.color = LoggedInPlayerBackgroundColor;
                line.PlayerNameLabel.color = LoggedInPlayerTextColor;
            }
        }
    }
}
