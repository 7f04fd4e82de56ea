/*
 * Looks up a file's MIME type by its extension in the Windows registry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace user
{
    
    public class MimeType
    {

        private static Dictionary<string, string> MimeTypeTable =
           new Dictionary<string, string>();

        private static void InitTable()
        {

        }

       

        public static string GetMimeType(string filename)
        {
            if (filename == null)
                return null;

            //shut off directory info if exist
            int nameStart = filename.LastIndexOf('/');

            if (nameStart >= 0)
            {
                // A trailing slash leaves no name to look up. For "docs/", nameStart is 4 and the
                // length 5 is less than 6, so the result is null. "a/b.txt" becomes "b.txt".
                if (filename.Length < nameStart + 2)
                {
                    return null;
                }

                filename = filename.Substring(nameStart + 1);
            }

            string type = null;
            // The extension is lowercased before the HKEY_CLASSES_ROOT lookup. A missing key, or a
            // Content Type value that is missing or empty, leaves the result null.
            string extension = Path.GetExtension(filename).ToLower();
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(extension);

            if (rk != null && rk.GetValue("Content Type") != null && string.IsNullOrEmpty(rk.GetValue("Content Type") as string)==false)
            {
                type = rk.GetValue("Content Type").ToString();
            }

            return type;
        }
    }
}
