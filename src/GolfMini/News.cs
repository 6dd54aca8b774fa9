/*
 * Holds a versioned list of news posts. Each post has an integer id, a publish time, and title and
 * body text in three fixed language fields (EN, FR, DE).
 */
using System;
using System.Collections.Generic;

namespace GolfMini
{
    public class News
    {
        public int Version { get; set; }
        public List<NewsItem> Posts { get; set; }
    }

    public class NewsItem
    {
        public int id { get; set; }
        public string TitleEN { get; set; }
        public string TitleFR { get; set; }
        public string TitleDE { get; set; }
        public string TextEN { get; set; }
        public string TextFR { get; set; }
        public string TextDE { get; set; }
        public DateTime PublishedAt { get; set; }
    }
}
