/*
 * Rebuilds the post list each time it opens: posts are copied, sorted by descending id, translated
 * through the news controller and cloned into rows, then all news is marked read and the scroll
 * view is sent to the top a moment later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// News posts, newest first, in the current language; opening marks them all read.
    /// </summary>
    public class NewsView : MonoBehaviour
    {
        public ScrollRect ScrollView;
        public GameObject PostsContainer;
        public ListRowView PostRowTemplate;

        private RootModel _rootModel;
        private NewsController _newsController;
        private Talletra.IDelayedMethodInvoker _delayed;
        private readonly List<ListRowView> _rows = new List<ListRowView>();

        public void Init(RootModel rootModel, NewsController newsController, Talletra.IDelayedMethodInvoker delayed)
        {
            _rootModel = rootModel;
            _newsController = newsController;
            _delayed = delayed;
            // Only clones of the template are shown.
            PostRowTemplate.gameObject.SetActive(false);
        }

        public void Open()
        {
            gameObject.SetActive(true);

            ListRowView.DestroyAll(_rows);
            // A copy, so sorting leaves the model's list alone; null Posts gives an empty list.
            List<NewsItem> posts = new List<NewsItem>(_rootModel.News.Posts ?? new List<NewsItem>());
            // Descending by id: ids 3, 7, 5 show as 7, 5, 3.
            posts.Sort((a, b) => b.id.CompareTo(a.id));
            foreach (NewsItem post in posts)
            {
                NewsController.Post translated = _newsController.GetPostInCurrentLanguage(post);
                ListRowView row = ListRowView.AddClone(PostRowTemplate, PostsContainer);
                row.Title.text = translated.Title;
                row.Detail.text = translated.Text;
                row.Value.text = post.PublishedAt.ToString("yyyy-MM-dd");
                // Marks what was unread before this opening.
                row.Mark.SetActive(post.id > _rootModel.MaxReadNewsId);
                _rows.Add(row);
            }

            // Comes after the loop, so every row mark compares against MaxReadNewsId as it was
            // before this call.
            _newsController.MarkAllNewsAsRead();

            // Deferred so the ScrollRect sees the new content first, as in CourseRecordsView.
            _delayed.InvokeLater(() =>
            {
                ScrollView.StopMovement();
                ScrollView.normalizedPosition = ScrollView.normalizedPosition.ChangeY(1.0f);
            }, 0.001f);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
