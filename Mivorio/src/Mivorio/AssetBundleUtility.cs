/*
 * Maps the running platform to the folder name used for downloaded bundles and derives asset paths
 * from file paths. It also opens bundles from a file or from memory, passing encrypted data
 * through SmartInStream first.
 */
using System;
using System.IO;
using Domain;

namespace Mivorio
{
	public class AssetBundleUtility
	{
		public static string GetPlatformName()
		{
			return GetPlatformForAssetBundles(UnityEngine.Application.platform);
		}

		/// <summary>
		/// Unlisted platforms return null; the editor and player builds of Windows and OSX share a
		/// folder.
		/// </summary>
		public static string GetPlatformForAssetBundles(UnityEngine.RuntimePlatform platform)
		{
			switch (platform)
			{
				case UnityEngine.RuntimePlatform.Android:
					return "Android";
				case UnityEngine.RuntimePlatform.IPhonePlayer:
					return "iOS";
				case UnityEngine.RuntimePlatform.WebGLPlayer:
					return "WebGL";
				case UnityEngine.RuntimePlatform.WindowsPlayer:
				case UnityEngine.RuntimePlatform.WindowsEditor:
					return "Windows";
				case UnityEngine.RuntimePlatform.OSXEditor:
				case UnityEngine.RuntimePlatform.OSXPlayer:
					return "OSX";
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the part after "assetbundles/" without its extension, for example
		/// resources/assetbundles/ui/button.prefab gives ui/button. Paths containing
		/// streamingassets, lacking assetbundles, or ending right after it give an empty string.
		/// The matching is case-sensitive, so lower-case input is expected.
		/// </summary>
		public static string GetAssetPath(string path)
		{
			if (path.IndexOf("streamingassets") != -1)
			{
				return string.Empty;
			}

			// Adding 13 skips the 12-character folder name and the separator after it; a not-found
			// -1 becomes 12, which the next check rejects.
			int index = path.IndexOf("assetbundles") + 13; // Resources/assetbundles/....

			if (index == 12 || index >= path.Length)
			{
				return string.Empty;
			}

			return path.Substring(index, path.Length - (index + Path.GetExtension(path).Length));
		}

		// 파일 전체 암호화
		public static byte[] Encrypt(byte[] bytes)
		{
			byte[] results;

			using (var outStream = new SmartOutStream())
			{
				// The key comes from the clock's tick count, so it differs between calls.
				outStream.EncryptionKey = (uint)(DateTime.Now.Ticks % int.MaxValue);
				outStream.Write(bytes, 0, bytes.Length);
				results = outStream.GetPackedBuffer();
			}

			return results;
		}

		// 파일 전체 복호화
		public static byte[] Decrypt(byte[] bytes)
		{
			byte[] results;

			using (SmartInStream inStream = new SmartInStream(bytes))
			{
				results = inStream.GetBuffer();
			}

			return results;
		}

		/// <summary>
		/// Unencrypted files are opened by Unity straight from disk, while encrypted ones are read
		/// whole, decrypted and opened from memory; a missing file gives null. In both cases crc is
		/// passed to Unity, where 0 skips the check.
		/// </summary>
		public static UnityEngine.AssetBundle LoadFromFile(string path, bool isEncrypt, uint crc = 0)
		{
			if (File.Exists(path))
			{
				return isEncrypt ? LoadFromMemory(File.ReadAllBytes(path), isEncrypt, crc) : UnityEngine.AssetBundle.LoadFromFile(path, crc);
			}

			return null;
		}

		public static UnityEngine.AssetBundle LoadFromMemory(byte[] binary, bool isEncrypt, uint crc = 0)
		{
			return UnityEngine.AssetBundle.LoadFromMemory(isEncrypt ? Decrypt(binary) : binary, crc);
		}
	}
}
