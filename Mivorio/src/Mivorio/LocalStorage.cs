/*
 * Wraps file I/O under the G.DataPath folder. Every method joins its relative name onto that root.
 * All methods except GetSubDirectoryList and GetFileList catch exceptions, log them with
 * Debug.LogException, and report failure as false, null or a silent no-op. SaveData/LoadData
 * round-trip a serializable object graph through BinaryFormatter, SaveText/LoadText handle plain
 * strings, and the rest manage files and folders. RestoreZeroFile, ReplaceFromLastBackupFile and
 * DeleteOldBackupFile share one scheme: they match "name*.ext" in the root folder, which also
 * catches name.ext itself, and sort the matches by full path in descending order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Mivorio
{
    public class LocalStorage
    {
        /// <summary>
        /// File.Create creates or truncates the target before Serialize runs. If serialization
        /// throws, for example on a type without [Serializable], the file is left empty or partial
        /// and false is returned. RestoreZeroFile can later refill such an empty file from a
        /// matching backup.
        /// </summary>
        public bool SaveData(string fileFullName, object data)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            try
            {
                using (FileStream stream = File.Create(path))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    f.Serialize(stream, data);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null both when the file is missing and when opening or deserializing fails.
        /// Otherwise the caller must cast the object to the type SaveData wrote.
        /// </summary>
        public object LoadData(string fileFullName)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            object retVal = null;
            try
            {
                if (!File.Exists(path))
                    return null;

                using (FileStream stream = File.Open(path, FileMode.Open))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    retVal = f.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return retVal;
        }

        /// <summary>
        /// Overwrites any existing file and returns false after logging when the write throws.
        /// </summary>
        public bool SaveText(string fileFullName, string text)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            try
            {
                using (StreamWriter stream = new StreamWriter(path))
                {
                    stream.Write(text);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null result means the file is missing. string.Empty comes from either an empty file or
        /// a logged read failure.
        /// </summary>
        public string LoadText(string fileFullName)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            string retVal = string.Empty;
            try
            {
                if (!File.Exists(path))
                    return null;

                using (StreamReader stream = new StreamReader(path))
                {
                    retVal = stream.ReadToEnd();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return retVal;
        }

        /// <summary>
        /// The subfolder is created first when absent; File.WriteAllBytes then overwrites any file
        /// of the same name in it.
        /// </summary>
        public bool SaveByteArray(string directoryName, string fileFullName, byte[] data)
        {
            string dirPath = Path.Combine(G.DataPath, directoryName);
            if (!Directory.Exists(dirPath))
                CreateDirectory(dirPath);

            string path = Path.Combine(dirPath, fileFullName);
            try
            {
                File.WriteAllBytes(path, data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        public bool ExistFile(string fileFullName)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            return File.Exists(path);
        }

        /// <summary>
        /// The destination is overwritten because the third argument is true; a missing source is
        /// only logged.
        /// </summary>
        public void CopyFile(string sourceFileFullName, string destFileFullName)
        {
            try
            {
                File.Copy(Path.Combine(G.DataPath, sourceFileFullName),
                    Path.Combine(G.DataPath, destFileFullName), true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void DeleteFile(string fileFullName)
        {
            string path = Path.Combine(G.DataPath, fileFullName);
            try
            {
                if (!File.Exists(path))
                    return;

                File.Delete(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void CreateDirectory(string directoryName)
        {
            string path = Path.Combine(G.DataPath, directoryName);
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns null for a missing folder. Otherwise the entries are full paths built by
        /// Directory.GetDirectories from the combined path, not bare names.
        /// </summary>
        public List<string> GetSubDirectoryList(string directoryName)
        {
            string path = Path.Combine(G.DataPath, directoryName);
            if (!Directory.Exists(path))
                return null;

            return new List<string>(Directory.GetDirectories(path));
        }

        /// <summary>
        /// Directory.Delete without the recursive flag throws on a non-empty folder. That exception
        /// is only logged, so only empty folders are actually removed.
        /// </summary>
        public void DeleteDirectory(string directoryName)
        {
            string path = Path.Combine(G.DataPath, directoryName);
            try
            {
                if (!Directory.Exists(path))
                    return;

                Directory.Delete(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// There is no existence check or catch here, so a missing folder raises
        /// DirectoryNotFoundException to the caller. The entries are full paths.
        /// </summary>
        public List<string> GetFileList(string directoryName)
        {
            string path = Path.Combine(G.DataPath, directoryName);
            return new List<string>(Directory.GetFiles(path));
        }

        /// <summary>
        /// Acts only when name.ext has zero length. It copies over that file from the first
        /// non-empty match and deletes the other empty matches. Returns true when the file was not
        /// empty or a copy happened, and false when no non-empty match exists. A missing name.ext
        /// makes FileInfo.Length throw; that is logged and true is returned.
        /// </summary>
        public bool RestoreZeroFile(string fileName, string ext)
        {
            string path = Path.Combine(G.DataPath, string.Format("{0}.{1}", fileName, ext));
            try
            {
                if (new FileInfo(path).Length == 0)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(G.DataPath);
                    List<FileInfo> backupFileInfoList = new List<FileInfo>(
                        dirInfo.GetFiles(string.Format("{0}*.{1}", fileName, ext)));
                    // Descending order means that, with save1.dat and save2.dat present for "save"
                    // and "dat", save2.dat is tried first.
                    backupFileInfoList.Sort((FileInfo f0, FileInfo f1) =>
                    {
                        return f1.FullName.CompareTo(f0.FullName);
                    });
                    bool copied = false;
                    for (int i = 0; i < backupFileInfoList.Count; ++i)
                    {
                        string backupPath = backupFileInfoList[i].FullName;
                        // The empty name.ext is itself a match. Met before any copy, it is deleted
                        // here, and File.Copy recreates it if a non-empty match follows. Met after
                        // the copy, it is no longer empty and is kept. With no non-empty match, it
                        // stays deleted.
                        if (!copied && new FileInfo(backupPath).Length > 0)
                        {
                            File.Copy(backupPath, path, true);
                            copied = true;
                        }
                        else if (new FileInfo(backupPath).Length == 0)
                        {
                            // One failed delete is logged and the loop goes on to the remaining
                            // matches.
                            try
                            {
                                File.Delete(backupPath);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                    return copied;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return true;
        }

        /// <summary>
        /// Overwrites name.ext with the match at position nextCount in the descending list, clamped
        /// to the last index. With three matches, nextCount 0 picks the first and nextCount 5 picks
        /// the third. Returns false when nothing matches or the copy throws. A negative nextCount
        /// gives an invalid index, which also ends in a logged exception and false.
        /// </summary>
        public bool ReplaceFromLastBackupFile(string fileName, string ext, int nextCount)
        {
            string path = Path.Combine(G.DataPath, string.Format("{0}.{1}", fileName, ext));
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(G.DataPath);
                List<FileInfo> backupFileInfoList = new List<FileInfo>(
                    dirInfo.GetFiles(string.Format("{0}*.{1}", fileName, ext)));
                backupFileInfoList.Sort((FileInfo f0, FileInfo f1) =>
                {
                    return f1.FullName.CompareTo(f0.FullName);
                });
                if (backupFileInfoList.Count > 0)
                {
                    FileInfo backupInfo = backupFileInfoList[Mathf.Min(nextCount, backupFileInfoList.Count - 1)];
                    File.Copy(backupInfo.FullName, path, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Keeps the first remainCount matches in descending order and deletes the rest. With five
        /// matches and remainCount 3, the entries at positions 3 and 4 are removed. The first
        /// failing Delete ends the loop through the outer catch, so later entries stay.
        /// </summary>
        public void DeleteOldBackupFile(string fileName, string ext, int remainCount)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(G.DataPath);
                List<FileInfo> backupFileInfoList = new List<FileInfo>(
                    dirInfo.GetFiles(string.Format("{0}*.{1}", fileName, ext)));
                if (backupFileInfoList.Count <= remainCount)
                    return;

                backupFileInfoList.Sort((FileInfo f0, FileInfo f1) =>
                {
                    return f1.FullName.CompareTo(f0.FullName);
                });

                for (int i = remainCount; i < backupFileInfoList.Count; ++i)
                    backupFileInfoList[i].Delete();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    } 
}
