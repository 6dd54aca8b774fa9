/*
 * Keeps the news feed in the root model and persists it across sessions with PlayerPrefs. At
 * construction it loads the saved feed, or an empty version 0 feed when nothing is saved. On each
 * socket open it reports the local version. A "news" push replaces the feed only when its version
 * is higher, then saves it and raises NewsUpdated. Read state is a single highest-read post id, so
 * counting unread posts and marking all as read are plain id comparisons.
 */
using SimpleJSON;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CodeStage;
using GolfMini.Model;
using Newtonsoft.Json;

namespace GolfMini
{
    public class NewsController
    {
        private APISocket.APISocketMessageReceiver _persistentReceiver;
        private RootModel _rootModel;
        public Talletra.SceneEvent NewsUpdated = new Talletra.SceneEvent(true);

        public NewsController(APISocket socket, RootModel rootModel)
        {
            _rootModel = rootModel;
            // GetInt returns 0 when the key was never set, so on first run every post with an id
            // above 0 counts as unread.
            _rootModel.MaxReadNewsId = PlayerPrefs.GetInt("MaxReadNewsId");

            var persistedNewsPrefString = "PersistedNews";

            var persistedNewsLocal = PlayerPrefs.GetString(persistedNewsPrefString);

            if (!String.IsNullOrEmpty(persistedNewsLocal))
            {
                _rootModel.News = JsonConvert.DeserializeObject<News>(persistedNewsLocal);
            }
            else
            {
                _rootModel.News = new News()
                {
                    Version = 0,
                    Posts = new List<NewsItem>()
                };
            }
           
            _persistentReceiver = socket.PersistentReceiver();

            // Sent on every open, so after a reconnect the server again receives the current local
            // version.
            _persistentReceiver.OnOpen(() => 
            {
                socket.Send("client news version", _rootModel.News.Version);
            }
            );

            _persistentReceiver.On<News>("news", (news) => 
            {
                // Equal or older versions are dropped: with local version 3, a pushed version 3 is
                // ignored and version 4 is taken.
                if (news.Version > _rootModel.News.Version)
                {
                    PlayerPrefs.SetString(persistedNewsPrefString, JsonConvert.SerializeObject(news));
                    _rootModel.News = news;
                    NewsUpdated.Invoke();
                }
            });
        }

        public void MarkAllNewsAsRead()
        {
            foreach (var post in _rootModel.News.Posts)
            {
                // Keeps the running maximum, so marking as read never lowers the stored id, even
                // when the current posts all have smaller ids.
                _rootModel.MaxReadNewsId = Mathf.Max (post.id, _rootModel.MaxReadNewsId);
            }
            PlayerPrefs.SetInt ("MaxReadNewsId", _rootModel.MaxReadNewsId);
            NewsUpdated.Invoke ();
        }

        public Post GetPostInCurrentLanguage(NewsItem post)
        {
            Post translated = new Post();

            var lang = Language.CurrentLanguage();

            switch (lang)
            {
                case LanguageCode.EN:
                    translated = new Post { Title = post.TitleEN, Text = post.TextEN};
                    break;
                
                case LanguageCode.FR:
                    translated = new Post { Title = post.TitleFR, Text = post.TextFR};
                    break;
                
                case LanguageCode.DE:
                    translated = new Post { Title = post.TitleDE, Text = post.TextDE};
                    break;
            }

            // Falls back to English when the language has no case here or its title is null; an
            // empty but non-null title is kept.
            if (translated.Title == null)
            {
                translated = new Post { Title = post.TitleEN, Text = post.TextEN};
            }
            
            return translated;
        }
       
        public int UnreadNewsCount
        {
            get
            {
                int count = 0;
                foreach (var post in _rootModel.News.Posts)
                {
                    if (post.id > _rootModel.MaxReadNewsId)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        
        public class Post
        {
            public string Title { get; set; }
            public string Text { get; set; }

        }
    }
}
