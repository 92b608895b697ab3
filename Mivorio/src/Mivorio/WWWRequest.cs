using System;
using System.Collections;
using UnityEngine;

namespace Mivorio
{
	public class WWWRequest : IEnumerator
	{
		protected WWW _www;

		private static float _timedOutTime = 20f;
		private static float _waitRetryTime = 2f;

		private float _progress;
		private float _elapsedTime;
		private float _waitRetryElapsedTime;

		public WWWRequest(string url)
		{
			Init(url);
		}

		public bool IsDone { get; protected set; }
		public string Error { get; protected set; }
		public Action<float> OnProgress { get; set; }
		public Action<string> OnError { get; set; }

		object IEnumerator.Current
		{
			get
			{
				// Progress unchanged since the last read adds the frame time; 20 seconds without
				// progress ends the request with a timeout.
				if (_progress == _www.progress)
				{
					_elapsedTime += Time.deltaTime;

					if (_elapsedTime >= _timedOutTime)
					{
						Error = "Connection timed out";
						IsDone = true;
					}
				}
				else
				{
					_progress = _www.progress;
					_elapsedTime = 0;

					if (OnProgress != null)
					{
						OnProgress(_www.progress);
					}
				}

				if (_www.isDone)
				{
					if (string.IsNullOrEmpty(_www.error))
					{
						OnDone();
					}
					else if (_www.error.Contains("java.net") || _www.error.Contains("javax.net"))
					{
						_waitRetryElapsedTime += Time.deltaTime;

						if (_waitRetryElapsedTime >= _waitRetryTime)
						{
							string url = string.Copy(_www.url);
							_www.Dispose();

							Init(url);
						}

						return null;
					}
					else
					{
						Error = _www.error;
					}

					IsDone = true;
				}

				if (IsDone)
				{
					if (OnError != null && !string.IsNullOrEmpty(Error))
					{
						OnError(Error);
					}

					IsDone = true;
					_www.Dispose();
				}

				return null;
			}
		}

		bool IEnumerator.MoveNext()
		{
			return !IsDone;
		}

		void IEnumerator.Reset()
		{
		}

		/// <summary>
		/// Resets Error and both timers for a fresh attempt; the stored progress value is kept.
		/// </summary>
		private void Init(string url)
		{
			_www = new WWW(url);
			Error = null;
			_elapsedTime = 0;
			_waitRetryElapsedTime = 0;
		}

		protected virtual void OnDone()
		{
		}
	}
}
