// Stand-in for the ImageAndVideoPicker plug-in (the phone's gallery picker). The picture the person
// picks is the image file that PICKER_IMAGE names (or AndroidPicker.pickedImage); with none named, or
// one that is not a picture, nothing is raised.
using System;
using System.IO;
using UnityEngine;

namespace ImageAndVideoPicker
{
    public enum ImageOrientation
    {
        UNKNOWN,
        NORMAL
    }

    public static class PickerEventListener
    {
        public static event Action<string, ImageOrientation> onImageSelect;
        public static event Action<string, Texture2D, ImageOrientation> onImageLoad;

        internal static void Picked(string path, Texture2D texture)
        {
            onImageSelect?.Invoke(path, ImageOrientation.NORMAL);
            onImageLoad?.Invoke(path, texture, ImageOrientation.NORMAL);
        }
    }

    public static class AndroidPicker
    {
        public static string pickedImage = Environment.GetEnvironmentVariable("PICKER_IMAGE");

        /// <summary>Loads the picked picture and raises onImageSelect, then onImageLoad.</summary>
        public static void BrowseImage(bool cropping, int aspectX, int aspectY)
        {
            if (string.IsNullOrEmpty(pickedImage) || !File.Exists(pickedImage))
            {
                return;
            }
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(File.ReadAllBytes(pickedImage)))
            {
                PickerEventListener.Picked(pickedImage, texture);
            }
        }
    }
}
