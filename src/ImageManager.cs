/*
 * Maps an image key to three resource URIs, one each for 96, 144 and 192 DPI, and picks one by
 * horizontal DPI. The table is static and fixed, so every call with the same key and DPI band gets
 * the same URI.
 */
using System;
using System.Collections.Generic;

namespace AtokPh
{
    public class ImageManager
    {
        public class DpiImage
        {
            private readonly string mImage96 = null;
            private readonly string mImage144 = null;
            private readonly string mImage192 = null;

            public DpiImage(string aImage96, string aImage144, string aImage192)
            {
                mImage96 = AddPrefix(aImage96);
                mImage144 = AddPrefix(aImage144);
                mImage192 = AddPrefix(aImage192);
            }

            private string AddPrefix(string aFile)
            {
                // A pack URI for a resource in the application's own assembly under the Resources
                // folder.
                return "pack://application:,,,/Resources/" + aFile;
            }

            public string Dpi96 { get { return mImage96; } }
            public string Dpi144 { get { return mImage144; } }
            public string Dpi192 { get { return mImage192; } }
        }

        /// <summary>
        /// Keys use the default case-sensitive comparer, so "close" would not match "Close".
        /// </summary>
        private static readonly Dictionary<string, DpiImage> mDpiImages = new Dictionary<string, DpiImage>
        {
            { "Setting", new DpiImage("proof_history_option_100.png", "proof_history_option_150.png", "proof_history_option_200.png") },
            { "Close", new DpiImage("proof_history_close_100.png", "proof_history_close_150.png", "proof_history_close_200.png") },
            { "Hint", new DpiImage("proof_history_hint_100.png", "proof_history_hint_150.png", "proof_history_hint_200.png") },
            { "Before", new DpiImage("proof_history_before_100.png", "proof_history_before_150.png", "proof_history_before_200.png") },
            { "After", new DpiImage("proof_history_after_100.png", "proof_history_after_150.png", "proof_history_after_200.png") },
        };

        /// <summary>
        /// Each threshold is a lower bound. For example, 120 DPI gives the 96 image, 144 gives the
        /// 144 image and 200 gives the 192 image.
        /// </summary>
        public static Uri GetPreferredImage(string ImageType, double xDpi)
        {
            if (!mDpiImages.ContainsKey(ImageType))
            {
                // An unknown key gives null instead of throwing.
                return null;
            }

            string image;
            if (192 <= xDpi)
            {
                image = mDpiImages[ImageType].Dpi192;
            }
            else if (144 <= xDpi)
            {
                image = mDpiImages[ImageType].Dpi144;
            }
            else
            {
                image = mDpiImages[ImageType].Dpi96;
            }
            return new Uri(image);
        }
    }
}
