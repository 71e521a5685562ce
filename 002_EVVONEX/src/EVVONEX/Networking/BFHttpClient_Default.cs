/*
 * Sends HTTP requests through WWW and reports each result once. Each request becomes an HttpTask
 * that adds itself to the client's _tasks list. BFWWWManager polls the WWW and calls back once it
 * is done. The task leaves the list when it completes or is aborted.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace EVVONEX.Networking
{
	public class BFHttpClient_Default : IBFHttpClient
	{
		private List<HttpTask> _tasks = new List<HttpTask>();
		
		public IBFHttpTask StartRequest(BFHttpRequest req, Action<BFHttpRequest, BFHttpResponse> callback)
		{
			var task = new HttpTask(this, req, callback);
			task.Start();
			
			return task;
		}

		public void CancelAllTasks()
		{
			// This loop ends only because Abort removes _tasks[0]. Aborted tasks are unregistered
			// from BFWWWManager, so their callbacks never fire.
			while (_tasks.Count > 0)
			{
				_tasks[0].Abort();
			}
		}
		
		public void Cleanup()
		{
			CancelAllTasks();
		}
		
		private class HttpTask : IBFHttpTask
		{
			private BFHttpRequest _request;
			private WWW _www;
			private Action<BFHttpRequest, BFHttpResponse> _callback;
			private BFHttpClient_Default _client;
			
			public HttpTask(BFHttpClient_Default client, BFHttpRequest req, Action<BFHttpRequest, BFHttpResponse> callback)
			{
				_request = req;
				_callback = callback;
				_client = client;
				// The task is tracked from construction, so CancelAllTasks can reach it even
				// before Start.
				_client._tasks.Add(this);
			}
			
			public void Start()
			{
				switch (_request.Method)
				{
					case "POST":
						// Null or empty Content is sent as a single space, so a POST always
						// carries a non-empty UTF-8 body.
						_www = new WWW(_request.Url, Encoding.UTF8.GetBytes(string.IsNullOrEmpty(_request.Content) ? " " : _request.Content), _request.Headers);
						break;

					case "GET":
					// Any method other than POST is sent as a GET, headers included.
					default:
						_www = new WWW(_request.Url, null, _request.Headers);
						break;
				}
				
				BFWWWManager.Register(_www, (www) =>
				{
					try
					{
						if (_callback != null)
						{
							_callback(_request, new BFHttpResponse {Content = www.text, Error = string.IsNullOrEmpty(www.error) ? null : new Exception(www.error), Headers = www.responseHeaders});
						}
					}
					finally
					{
						// Runs even if the callback throws, so the task never stays in _tasks.
						_client._tasks.Remove(this);
					}
				});
			}
			
			public void Abort()
			{
				if (_www != null)
				{
					BFWWWManager.Unregister(_www);
					// Cleared so that a second Abort or Dispose skips unregistering.
					_www = null;
				}
				
				_client._tasks.Remove(this);
			}
			
			public void Dispose()
			{
				Abort();
			}
		}
	}
}
