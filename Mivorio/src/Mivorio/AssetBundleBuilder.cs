/*
 * Holds plain data records for asset bundles and for where assets live: a version number, each
 * bundle's name, sizes, CRC, encryption flag and dependencies, and each asset's path, name and
 * bundle. It also holds an equality comparer so that bundle entries can be matched or deduplicated
 * in hashed collections.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
    public class AssetBundleVersion
    {
        public int Version { get; set; }
    }
    public class AssetBundleEntity
    {
        public string BundleName { get; set; }

        public long Size { get; set; }

        public long DownloadSize { get; set; }

        public uint CRC { get; set; }

        public bool IsEncrypt { get; set; }

        public string[] Dependencies { get; set; }
    }
    public class AssetPathEntity
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public string BundleName { get; set; }
    }

    /// <summary>
    /// Two entries are equal when name, size, CRC and the dependency list, in the same order, all
    /// match; DownloadSize and IsEncrypt play no part.
    /// </summary>
    public class AssetBundleEntityComparer : IEqualityComparer<AssetBundleEntity>
    {
        public bool Equals(AssetBundleEntity e0, AssetBundleEntity e1)
        {
            //@ http://msdn.microsoft.com/en-us/library/ms173147.aspx
            if (object.ReferenceEquals(e0, e1))
                return true;

            if (object.ReferenceEquals(e0, null) || object.ReferenceEquals(e1, null))
                return false;

            return e0.BundleName == e1.BundleName
                && e0.Size == e1.Size
                && e0.CRC == e1.CRC
                && e0.Dependencies.SequenceEqual(e1.Dependencies);

        }

        public int GetHashCode(AssetBundleEntity entity)
        {
            if (object.ReferenceEquals(entity, null))
                return 0;

            // The hash uses only name and CRC, which Equals also compares, so equal entries always
            // hash alike.
            return entity.BundleName.GetHashCode() ^ (int)entity.CRC;
        }
    }


}
