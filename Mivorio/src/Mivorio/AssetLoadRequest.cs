/*
 * Wraps a Unity asset load, whether an AssetBundleRequest, a ResourceRequest or an asset already
 * in hand, as an enumerator a coroutine can yield on. The Current getter does the work: it reports
 * progress and, once the operation is done, reads the asset and calls OnDone and then
 * OnUnloadAssetBundle. After that, MoveNext returns false.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Mivorio
{
	public class AssetLoadRequest : IEnumerator
	{
		private AsyncOperation _request;

		public AssetLoadRequest(AssetBundleRequest request)
		{
			_request = request;
		}

		public AssetLoadRequest(ResourceRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// With no operation, the first read of Current completes at once with this asset.
		/// </summary>
		public AssetLoadRequest(UnityEngine.Object assset)
		{
			Asset = assset;
		}

		public bool IsDone { get; private set; }
		public UnityEngine.Object Asset { get; private set; }
		public Action<UnityEngine.Object> OnDone { get; set; }
		public Action<float> OnProgress { get; set; }
		public Action OnUnloadAssetBundle { get; set; }

		object IEnumerator.Current
		{
			get
			{
				// A null request, which also results when a bundle request was passed as null,
				// reports progress 1 and finishes with the stored Asset.
				if (_request == null)
				{
					if (OnProgress != null)
					{
						OnProgress(1);
					}

					if (OnDone != null)
					{
						OnDone(Asset);
					}

					if (OnUnloadAssetBundle != null)
					{
						OnUnloadAssetBundle();
					}

					IsDone = true;
				}
				else
				{
					if (OnProgress != null)
					{
						OnProgress(_request.progress);
					}

					if (_request.isDone)
					{
						if (_request is AssetBundleRequest)
						{
							Asset = (_request as AssetBundleRequest).asset;
						}
						else if (_request is ResourceRequest)
						{
							Asset = (_request as ResourceRequest).asset;
						}

						if (OnDone != null)
						{
							OnDone(Asset);
						}

						if (OnUnloadAssetBundle != null)
						{
							OnUnloadAssetBundle();
						}

						IsDone = true;
					}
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
	}
}
