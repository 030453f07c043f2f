/*
 * Writes text or bytes to a path, creating a missing file first, and reads a file back whole as
 * text.
 */
using System.IO;
using UnityEngine;


namespace MibeMex.Tools
{
    public static class FileHandler
    {
        public static void WriteFile(string file, string text, bool append)
        {
            if (!File.Exists(file))
            {
                // Create returns an open stream, and disposing it at once frees the file for the
                // writer below.
                File.Create(file).Dispose();
            }
            StreamWriter writer = new StreamWriter(file, append);
            writer.Write(text);
            writer.Close();
        }

        public static void WriteFile(string file, byte[] datas)
        {
            if (!File.Exists(file))
            {
                File.Create(file).Dispose();
            }
            FileStream writer = File.OpenWrite(file);
            writer.Write(datas, 0, datas.Length);
            // OpenWrite does not truncate, so setting the length drops leftover bytes when the new
            // data is shorter than the old file.
            writer.SetLength(datas.Length);
            writer.Dispose();
        }

        public static string ReadFile(string file)
        {
            if (!File.Exists(file))
            {
                // A missing file reads as an empty string rather than throwing.
                return string.Empty;
            }
            StreamReader reader = new StreamReader(file);
            string toReturn = reader.ReadToEnd();
            reader.Close();
            return toReturn;
        }
    }
}
