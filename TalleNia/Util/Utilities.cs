/*
 * Helpers for enum display text, folder replacement, and reading an uploaded file from a multipart
 * HTTP request. Enum labels come from Description attributes and are cached per enum type, and
 * EnumToDictionary builds on them to map labels to values and back in one dictionary. RestoreFiles
 * builds a new folder beside the old one, swaps the two with directory moves and removes the old
 * one with DeleteFolder. GetFilesFromPostRequest reads the request body in 1 KB chunks and uses
 * GetIndexOf to find the multipart boundaries, keeping the tail of each chunk so a boundary split
 * across two reads is still found.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Net;

namespace TalleNia.Util
{
    public static class Utilities
    {
        /// <summary>
        /// Month/day/year with a 24-hour clock and three digits of milliseconds.
        /// </summary>
        public static readonly string DATE_TIME_CUSTOM_FORMAT_WITH_MS = "MM/dd/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Keyed by the enum type's full name; the inner map goes from member name to display text.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> enumDescriptionCache = new Dictionary<string, Dictionary<string, string>>();

        public static bool IsIpAddress(string ip)
        {
            IPAddress ipAddress = null;
            // True for any text IPAddress.TryParse accepts, IPv6 forms included.
            return (IPAddress.TryParse(ip, out ipAddress));
        }

        public static string EnumToString<T>(T enumMember)
        {
            // The member name, such as "Maroon"; it is both the cache key and the fallback text.
            string retValue = enumMember.ToString();
            Type type = typeof(T);
            bool foundInDictionary = false;

            Dictionary<string, string> enumValueToDescriptionMemberDictionary;
            if (enumDescriptionCache.TryGetValue(type.ToString(), out enumValueToDescriptionMemberDictionary))
            {
                string description;
                // For an enum Color with [Description("Dark red")] Maroon, a second call for
                // Color.Maroon finds "Dark red" here and skips reflection.
                if (enumValueToDescriptionMemberDictionary.TryGetValue(retValue, out description))
                {
                    foundInDictionary = true;
                    retValue = description;
                }
            }

            if (!foundInDictionary)
            {
                // The member name is looked up as a public static field of the enum type, where
                // the Description attribute sits.
                FieldInfo fi = type.GetField(retValue);
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                   typeof(DescriptionAttribute),
                   false);
                if (attributes.Length > 0)
                {
                    // Only the first Description attribute is used; without one the member name
                    // stays as the text.
                    retValue = attributes[0].Description;
                }
                if(enumValueToDescriptionMemberDictionary == null)
                {
                   enumValueToDescriptionMemberDictionary = new Dictionary<string, string>();
                   enumDescriptionCache.Add(type.ToString(), enumValueToDescriptionMemberDictionary);
                }
                // The result is cached even when it is just the name, so reflection runs once per
                // member.
                enumValueToDescriptionMemberDictionary.Add(enumMember.ToString(),retValue);
            }

            return retValue;
        }

        public static List<T> GetEnumMembers<T>() where T: struct //enum
        {
            // Members come back in the order Enum.GetValues gives them.
            return (from Enum s in Enum.GetValues(typeof (T)) select (T) (object) s).ToList();
        }

        public static Dictionary<object, object> EnumToDictionary<T>(List<T> exclude = null) where T: struct //enum
        {
            Dictionary<object, object> storageDictionary = new Dictionary<object, object>();

            var members = GetEnumMembers<T>();

            // The unboxing cast needs an enum whose underlying type is int; any other underlying
            // type throws InvalidCastException.
            List<int> intList = (from T s in members select (int)(object)s).ToList();

            for (int i = 0; i < members.Count; i++)
            {
                if (exclude == null || !exclude.Contains(members[i]) )
                {
                    string labelString = EnumToString(members[i]);
                    // Both directions share one dictionary: for Maroon = 3 labelled "Dark red" it
                    // holds "Dark red" → 3 and 3 → "Dark red". Two members with the same label or
                    // value make Add throw.
                    storageDictionary.Add(labelString, intList[i]);
                    storageDictionary.Add(intList[i], labelString);
                }
            }

            return storageDictionary;
        }

        /// <summary>
        /// Replaces a set of files in a specific folder with that of a new folder
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="location"></param>
        public static void RestoreFiles(string filenames, string location)
        {
            // Trailing separators are removed so the suffixes attach to the folder name: "data/"
            // becomes "data-saving/" and "data-deleting/".
            while (location.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                location = location.Remove(location.Length - 1);
            }

            var savingLocation = location + "-saving" + System.IO.Path.DirectorySeparatorChar;
            var removingLocation = location + "-deleting" + System.IO.Path.DirectorySeparatorChar;
            location = location + System.IO.Path.DirectorySeparatorChar;

            // Leftovers of an earlier run are removed first, because Directory.Move fails when its
            // target exists. The new folder is then filled, the old folder is moved to the
            // "-deleting" path, the new one takes its place, and the old one is deleted.
            DeleteFolder(removingLocation);
            DeleteFolder(savingLocation);

            if (!Directory.Exists(savingLocation))
            {
                Directory.CreateDirectory(savingLocation);
            }

            // create all the files in the saving location
            filenames.Split(',').ToList().ForEach(item =>
                                                 {
                                                     // Each name in the comma list becomes an empty file;
                                                     // empty items, such as from a trailing comma, are
                                                     // skipped.
                                                     if ((!string.IsNullOrEmpty(item)))
                                                     {
                                                         using (FileStream stream =
                                                             System.IO.File.Create(Path.Combine(savingLocation, item)))
                                                         {

                                                         }
                                                     }
                                                 }
                );

            // move the old one out of the way
            Directory.Move(location, removingLocation);
            // move the new one where the old one was.
            Directory.Move(savingLocation, location);
            // delete the old one now
            DeleteFolder(removingLocation);
        }

        /// <summary>
        /// Deletes a folder and all the directories and files within.
        /// </summary>
        /// <param name="location"></param>
        public static void DeleteFolder(string location)
        {
            // A missing folder is left alone. Subfolders are cleared first, then files, so the
            // final Directory.Delete meets an empty folder.
            if (Directory.Exists(location))
            {
                Directory.GetDirectories(location).ToList().ForEach(DeleteFolder);

                Directory.GetFiles(location).ToList().ForEach(System.IO.File.Delete);

                Directory.Delete(location);
            }
        }

        public class TorririxFile
        {
            public string Filename = string.Empty;
            public byte[] Data = null;
        }

        // doesn't handle a lot of errors, but since it should always match the form properly surely there is no reason for it
        public static List<TorririxFile> GetFilesFromPostRequest(HttpListenerRequest request)
        {
            List<TorririxFile> fileList = new List<TorririxFile>();
            Encoding enc = request.ContentEncoding;
            // For "multipart/form-data; boundary=abc" the second part is split at '=' and gives
            // "--abc", the marker that opens each part.
            var boundary = "--" + request.ContentType.Split(new char[] { ';' })[1].Split(new char[] { '=' })[1];

            var stream = request.InputStream;
            byte[] boundaryBytes = enc.GetBytes(boundary);
            int boundaryLen = boundaryBytes.Length;

            using (MemoryStream output = new MemoryStream())
            {
                byte[] buffer = new byte[1024]; // 1K at a time. can be bigger
                // Up to 1024 bytes; len is the count of valid bytes in buffer.
                int len = stream.Read(buffer, 0, 1024);
                int startPos = -1;

                // Find start boundary
                while (true)
                {
                    // A read of 0 means the stream ended.
                    if (len == 0)
                    {
                        throw new Exception("Start boundary not found");
                    }

                    startPos = GetIndexOf(buffer, len, boundaryBytes);

                    // When no match is found, the last boundaryLen bytes are copied to the front
                    // before the next read, so a boundary split between two reads is still found.
                    if (startPos >= 0)
                    {
                        break;
                    }

                    // Advance the boundary bytes
                    Array.Copy(buffer, len - boundaryLen, buffer, 0, boundaryLen);

                    // Read more; len counts the carried-over bytes too, and is 0 at the end
                    int read = stream.Read(buffer, boundaryLen, 1024 - boundaryLen);
                    len = read > 0 ? read + boundaryLen : 0;
                }

                // Skip four lines (Boundary, Content-Disposition, Content-Type, and a blank)
                for (int i = 0; i < 4; i++)
                {
                    while (true)
                    {
                        if (len == 0)
                        {
                            throw new Exception("Preamble not found");
                        }

                        // The search starts from startPos and ends at len, so each pass moves past
                        // the next newline of the data read.
                        startPos = Array.IndexOf(buffer, enc.GetBytes("\n")[0], startPos, len - startPos);
                        // Moving one past the newline makes the next line start the next search.
                        if (startPos >= 0)
                        {
                            startPos++;
                            break;
                        }
                        else
                        {
                            // Without a newline in the buffer, its contents are dropped and a new
                            // chunk is read from position 0.
                            len = stream.Read(buffer, 0, 1024);
                            startPos = 0;
                        }
                    }
                }

                // Write the rest to the file
                Array.Copy(buffer, startPos, buffer, 0, len - startPos);
                // Only the first part's content follows; it now starts at buffer[0] and len counts
                // its buffered bytes.
                len = len - startPos;

                // The line break before the closing boundary belongs to the boundary, not the file
                boundaryBytes = enc.GetBytes("\r\n" + boundary);
                boundaryLen = boundaryBytes.Length;

                while (true)
                {
                    int endPos = GetIndexOf(buffer, len, boundaryBytes);
                    if (endPos >= 0)
                    {
                        // An endPos of 0 means the part is empty and nothing is written.
                        if (endPos > 0)
                        {
                            output.Write(buffer, 0, endPos);
                        }
                        break;
                    }
                    else if (len <= boundaryLen)
                    {
                        // Too little is buffered to hold the boundary: more is read, unless the
                        // stream has ended
                        int read = stream.Read(buffer, len, 1024 - len);
                        if (read == 0)
                        {
                            throw new Exception("End boundary not found");
                        }
                        len += read;
                    }
                    else
                    {
                        // All but the last boundaryLen bytes are written, since those could start
                        // the closing boundary. With len 1024 and "\r\n--abc" (7 bytes), 1017 are
                        // written and 7 carried over.
                        output.Write(buffer, 0, len - boundaryLen);
                        Array.Copy(buffer, len - boundaryLen, buffer, 0, boundaryLen);
                        // If the stream has ended, len becomes boundaryLen, and the next pass
                        // throws in the branch above unless the carried bytes are the boundary.
                        len = stream.Read(buffer, boundaryLen, 1024 - boundaryLen) + boundaryLen;
                    }
                }

                // Only one entry is returned; Filename stays empty and Data holds the bytes before
                // the closing boundary.
                fileList.Add(new TorririxFile()
                {
                    Data = output.ToArray()
                });
            }

            return fileList;
        }

        public static int GetIndexOf(byte[] buf, int len, byte[] bytes)
        {
            // Only the first len bytes are searched; a pattern longer than len gives -1. For buf
            // "xx--abc" with len 7 and pattern "--abc", the result is 2.
            for (int i = 0; i <= len - bytes.Length; i++)
            {
                bool match = true;

                // The inner loop stops at the first mismatch.
                for (int j = 0; j < bytes.Length && match; j++)
                {
                    match = buf[i + j] == bytes[j];
                }

                if (match)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
