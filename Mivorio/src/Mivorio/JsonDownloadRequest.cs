/*
 * Downloads JSON and deserializes it into Data, saving the raw bytes to the local path only when
 * one was given and Data isn't null. Failures leave Data at its default and set Error, which
 * WWWRequest then passes to OnError.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Mivorio
{
	public class JsonDownloadRequest<T> : WWWRequest
	{
		public T Data { get; private set; }

		private string _localPath;

		public JsonDownloadRequest(string url) : base(url)
		{
		}

		public JsonDownloadRequest(string url, string localPath) : base(url)
		{
			_localPath = localPath;
		}

		protected override void OnDone()
		{
			if (_www.text != null)
			{
				try
				{
					Data = JsonConvert.DeserializeObject<T>(_www.text);

					if (Data != null && !string.IsNullOrEmpty(_localPath))
					{
						File.WriteAllBytes(_localPath, _www.bytes);
					}
				}
				catch (Exception e)
				{
					Error = e.Message;
				}
			}
			else
			{
				Error = "Text is null";
			}
		}
	}
}
