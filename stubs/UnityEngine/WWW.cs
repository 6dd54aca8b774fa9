// Stand-in for Unity's UnityEngine.WWW and WWWForm: a form POST on HttpClient; a coroutine that
// yields the WWW resumes once isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private volatile bool _done;

        public WWW(string url, WWWForm form)
        {
            var content = new FormUrlEncodedContent(form.m_fields);
            _client.PostAsync(url, content).ContinueWith(t =>
            {
                if (t.IsFaulted) error = t.Exception.GetBaseException().Message;
                else
                {
                    text = t.Result.Content.ReadAsStringAsync().Result;
                    if (!t.Result.IsSuccessStatusCode) error = ((int)t.Result.StatusCode) + " " + t.Result.ReasonPhrase;
                }
                _done = true;
            });
        }

        public bool isDone { get { return _done; } }
        public string error { get; private set; }
        public string text { get; private set; }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity's WWW, whose Dispose aborts a running
        /// request and frees it.
        /// </summary>
        public void Dispose() { }
    }
}
