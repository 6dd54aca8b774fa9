// Stand-in for BestHTTP's HTTPUpdateDelegator: a hidden persistent MonoBehaviour that delivers the
// library's callbacks on the player loop's thread, once a frame, from its Update (a throwing callback is logged).
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
	internal class HTTPUpdateDelegator : MonoBehaviour
	{
		private static HTTPUpdateDelegator _instance;
		private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

		// Called on the main thread (Send/Open). A destroyed pump (stand-in reset) is replaced; callbacks
		// queued on the old one are never delivered, as after Unity quits.
		internal static HTTPUpdateDelegator Get()
		{
			if (_instance == null)
			{
				var go = new GameObject("HTTP Update Delegator");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_instance = go.AddComponent<HTTPUpdateDelegator>();
			}
			return _instance;
		}

		// Any thread.
		internal void Enqueue(Action callback)
		{
			_queue.Enqueue(callback);
		}

		private void Update()
		{
			int count = _queue.Count;
			Action callback;
			while (count-- > 0 && _queue.TryDequeue(out callback))
			{
				try { callback(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
