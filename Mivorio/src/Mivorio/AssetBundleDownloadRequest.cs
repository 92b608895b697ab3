/*
 * Downloads one asset bundle from url/bundleName, decompresses the QuickLz payload, stores it
 * under the local folder, and opens it from memory. A failed decryption or CRC check therefore
 * shows up as Error. Errors set in OnDone reach OnError through the WWWRequest base, which calls
 * OnDone before it finishes.
 */
using System;
using System.IO;
using Domain;

namespace Mivorio
{
	public class AssetBundleDownloadRequest : WWWRequest
	{
		public byte[] Bytes { get; private set; }
		public UnityEngine.AssetBundle AssetBundle { get; private set; }

		private string _localPath;
		private string _bundleName;
		private bool _isEncrypt;
		private uint _crc;

		public AssetBundleDownloadRequest(string url, string localPath, string bundleName, bool isEncrypt = false, uint crc = 0) : base(string.Format("{0}/{1}", url, bundleName))
		{
			_localPath = localPath;
			_bundleName = bundleName;
			_isEncrypt = isEncrypt;
			_crc = crc;
		}

		protected override void OnDone()
		{
			try
			{
				string filePath = GetPathInside(_localPath, _bundleName);
				if (filePath == null)
				{
					Error = "Invalid bundle name";
					return;
				}

				// The file on disk holds the decompressed bytes, which is the form
				// AssetBundleLoader later reads back with LoadFromFile.
				Bytes = QuickLz.Decompress(_www.bytes);
				System.IO.File.WriteAllBytes(filePath, Bytes);
				AssetBundle = AssetBundleUtility.LoadFromMemory(Bytes, _isEncrypt, _crc);

				if (AssetBundle == null)
				{
					Error = "AssetBundle load fail";
				}
			}
			catch (Exception e)
			{
				Error = e.Message;
			}
		}

		/// <summary>
		/// Returns the full path of name under baseFolder, or null when name is empty or resolves
		/// outside it; for example, base /data/ab with name ../x resolves to /data/x and is
		/// rejected.
		/// </summary>
		private static string GetPathInside(string baseFolder, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
			// The trailing separator stops a sibling such as /data/abc/x from passing as inside
			// /data/ab.
			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

			return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
		}
	}
}
