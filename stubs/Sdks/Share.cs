// Stand-in for the share and gallery plugins (Stan's Assets SA.*, SPInstagram, SPShareUtility; NativeGallery): nothing to share to; the gallery keeps each image it is given (no device here).
using System.Collections.Generic;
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
    public struct SavedImage
    {
        public Texture2D Image;
        public string Album;
        public string FilenameFormatted;
    }

    private static readonly List<SavedImage> _savedImages = new List<SavedImage>();

    // What SaveToGallery was given, in order, readable by a test or a run: there is no device gallery to show it.
    public static IReadOnlyList<SavedImage> SavedImages => _savedImages;

    public static void SaveToGallery(Texture2D image, string album, string filenameFormatted)
    {
        _savedImages.Add(new SavedImage { Image = image, Album = album, FilenameFormatted = filenameFormatted });
    }
}
