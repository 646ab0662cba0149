// Replaces the GOV.CSD.ITL.NIST library, which can't be had here: only what AN_Extractor calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace GOV.CSD.ITL.NIST.Library
{
    public static class FileIO
    {
        /// <summary>
        /// The present moment down to the millisecond, in a form a folder name can take.
        /// </summary>
        public static string TimeStamp
        {
            get { return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The file's bytes, or null when it can't be read.
        /// </summary>
        public static byte[] Read(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Write(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// A file dialog that starts on the given file name pattern, with the given filter.
        /// </summary>
        public static System.Windows.Forms.OpenFileDialog OpenFileDialog(bool multiselect, string fileName, string filter)
        {
            return new System.Windows.Forms.OpenFileDialog { Multiselect = multiselect, FileName = fileName, Filter = filter };
        }

        public static System.Windows.Forms.FolderBrowserDialog OpenFolderDialog()
        {
            return new System.Windows.Forms.FolderBrowserDialog();
        }
    }

    public static class UI
    {
        public static void EnableElement(UIElement element)
        {
            element.IsEnabled = true;
        }

        public static void DisableElement(UIElement element)
        {
            element.IsEnabled = false;
        }

        public static void AlertUser(string caption, string message)
        {
            MessageBox.Show(message, caption);
        }
    }

    public static class ByteUtilities
    {
        /// <summary>
        /// The <paramref name="length"/> bytes from <paramref name="start"/>. With
        /// <paramref name="stopAtEnd"/> set, a range past the data's end stops at the end; without
        /// it, such a range throws.
        /// </summary>
        public static byte[] SubSection(byte[] data, ulong start, ulong length, bool stopAtEnd)
        {
            if (stopAtEnd)
            {
                start = Math.Min(start, (ulong)data.Length);
                length = Math.Min(length, (ulong)data.Length - start);
            }

            byte[] section = new byte[length];
            Array.Copy(data, (long)start, section, 0, (long)length);
            return section;
        }
    }

    public static class ListUtilities
    {
        /// <summary>
        /// The numbers from <paramref name="first"/> through <paramref name="last"/>.
        /// </summary>
        public static List<uint> GetListFromRange(uint first, uint last)
        {
            List<uint> list = new List<uint>();
            for (uint value = first; value <= last; value++)
            {
                list.Add(value);
            }

            return list;
        }
    }
}

namespace GOV.CSD.ITL.NIST.Library.Classes
{
    /// <summary>
    /// A range of record types; AN_Extractor only names it.
    /// </summary>
    public class ValueRange
    {
    }
}

namespace GOV.CSD.ITL.NIST.Library.Enumerations
{
    public enum eOverallResult
    {
        eFail,
        ePass
    }
}
