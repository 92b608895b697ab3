// Stand-in for the share and gallery plugins (Stan's Assets SA.*, SPInstagram, SPShareUtility; NativeGallery): nothing to share to, and there is no photo gallery.
using System;
using UnityEngine;

namespace SA.Common.Pattern
{
    public class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

public class SPInstagram
{
    public void Share(Texture2D image)
    {
    }
}

public static class SPShareUtility
{
    public static void FacebookShare(string message, Texture2D image)
    {
    }

    public static void TwitterShare(string message, Texture2D image)
    {
    }
}

public static class NativeGallery
{
    // The caller reports a failed save when this throws.
    public static void SaveToGallery(Texture2D image, string album, string filenameFormatted)
    {
        throw new NotSupportedException("There is no photo gallery here.");
    }
}
