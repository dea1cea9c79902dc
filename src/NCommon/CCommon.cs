using System;
using System.IO;

namespace NCommon
{
    /// <summary>
    /// Helpers shared by the player components.
    /// </summary>
    public static class CCommon
    {
        private static readonly string[] SupportedExtensions = { ".wav", ".mp3", ".wma", ".wmv", ".asf", ".mfx", ".asx", ".vax", ".wvx" };

        /// <summary>
        /// True when the file's extension is one the player handles.
        /// </summary>
        public static bool IsFileSupported(string aFilename)
        {
            if (string.IsNullOrEmpty(aFilename)) return false;
            return Array.IndexOf(SupportedExtensions, Path.GetExtension(aFilename).ToLowerInvariant()) >= 0;
        }
    }
}
