using System;
using System.Text;
using System.Collections.Generic;

#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WINRT
using UnityEngine.Networking;
#endif

namespace EVVONEX.Networking
{
	public class BFHttpClient_TimeOut : IBFHttpClient
	{
		private List<HttpTaskTimeOut> _tasks = new List<HttpTaskTimeOut>();
		private int _timeOut=60;
		public BFHttpClient_TimeOut(int timeOut)
		{
			_timeOut = timeOut;
		}
		
		public IBFHttpTask StartRequest(BFHttpRequest req, Action<BFHttpRequest, BFHttpResponse> callback)
		{
			var task = new HttpTaskTimeOut(this, req, callback,_timeOut);
			task.Start();
			
			return task;
		}

		public void CancelAllTasks()
		{
			while (_tasks.Count > 0)
			{
				_tasks[0].Abort();
			}
		}
		
		public void Cleanup()
		{
			CancelAllTasks();
		}
		
		private class HttpTaskTimeOut : IBFHttpTask
		{
			private BFHttpRequest _request;
#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WINRT
			private UnityWebRequest _webRequest;
#endif
			private Action<BFHttpRequest, BFHttpResponse> _callback;
			private BFHttpClient_TimeOut _client;
			private int _timeOutDuration=60;
			public HttpTaskTimeOut(BFHttpClient_TimeOut client, BFHttpRequest req, Action<BFHttpRequest, BFHttpResponse> callback,int timeOut =60)
			{
				_request = req;
				_callback = callback;
				_client = client;
				_client._tasks.Add(this);
				_timeOutDuration = timeOut;
			}
			
			public void Start()
			{
#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WINRT
				switch (_request.Method)
				{
					case "POST":
						_webRequest = new UnityWebRequest(_request.Url);
						_webRequest.method = "POST";
						_webRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(_request.Content) ? " " : _request.Content));
						_webRequest.downloadHandler = new DownloadHandlerBuffer();
						break;

					case "GET":
					default:
						_webRequest = UnityWebRequest.Get(_request.Url);
						break;
				}

				if (_request.Headers != null)
				{
					foreach (var header in _request.Headers)
					{
						_webRequest.SetRequestHeader(header.Key, header.Value);
					}
				}
				_webRequest.timeout = _timeOutDuration;
				_webRequest.SendWebRequest();
				
				BFWebRequestManager.Register(_webRequest, (www) =>
				{
					try
					{
						if (_callback != null)
						{
							_callback(_request, new BFHttpResponse {
														Content = www.downloadHandler.text, 
														Error = string.IsNullOrEmpty(www.error) ? null : new Exception(www.error), 
														Headers = www.GetResponseHeaders()
													});
						}
					}
					finally
					{
						_client._tasks.Remove(this);
					}
				});
#endif
			}
			
			public void Abort()
			{
#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WINRT
				if (_webRequest != null)
				{
					BFWebRequestManager.Unregister(_webRequest);
					_webRequest = null;
				}
#endif
				
				_client._tasks.Remove(this);
			}
			
			public void Dispose()
			{
				Abort();
			}
		}
	}
}
