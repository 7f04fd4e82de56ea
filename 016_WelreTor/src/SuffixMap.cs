/*
 * Maps a file name to two strings chosen by its last dot-suffix: an icon class for the file's
 * sprite and a language name for syntax highlighting. The static constructor fills two Hashtables
 * with lowercase suffix keys once, before first use. GetFileClass and GetFileType each cut the
 * name from its last '.', lowercase that piece and look it up in their own table. On a miss the
 * icon lookup falls back to "fileunknown", while the type lookup returns an empty string;
 * GetFolderClass supplies the icon class for folders.
 */
using System;
using System.Collections;


namespace WelreTor
{
    // this map returns icons based on file suffix
    // they match to an icon set within common/images
    public static class SuffixMap
    {
        // which class effects the sprite that we are looking for
        private static Hashtable G_SuffixMap = new Hashtable();
        // which class defines the sytax hightlighting for the found text box
        private static Hashtable G_FileTypeMap = new Hashtable();
        /// <summary>
        /// Runs once before any member of the class is used. Hashtable.Add throws on a duplicate
        /// key, so repeating a suffix within one table here makes the type fail to initialise. Keys
        /// must stay lowercase, because lookups lowercase the suffix but the tables compare keys
        /// case-sensitively.
        /// </summary>
        static SuffixMap()
        {
            // lower cased all of them
            G_SuffixMap.Add(".png", "filepic");
            // Several suffixes share one icon class, so ".png" and ".cr2" both resolve to
            // "filepic".
            G_SuffixMap.Add(".gif", "filepic");
            G_SuffixMap.Add(".bmp", "filepic");
            G_SuffixMap.Add(".jpg", "filepic");
            G_SuffixMap.Add(".jpeg", "filepic");
            G_SuffixMap.Add(".tif", "filepic");
            G_SuffixMap.Add(".tiff", "filepic");
            G_SuffixMap.Add(".cr2", "filepic");
            G_SuffixMap.Add(".nef", "filepic");
            G_SuffixMap.Add(".raf", "filepic");

            G_SuffixMap.Add(".aac", "filemusic");
            G_SuffixMap.Add(".mid", "filemusic");
            G_SuffixMap.Add(".mp3", "filemusic");
            G_SuffixMap.Add(".mpa", "filemusic");
            G_SuffixMap.Add(".wav", "filemusic");
            G_SuffixMap.Add(".wma", "filemusic");

            G_SuffixMap.Add(".asf", "filemovie");
            G_SuffixMap.Add(".avi", "filemovie");
            G_SuffixMap.Add(".flv", "filemovie");
            G_SuffixMap.Add(".mov", "filemovie");
            G_SuffixMap.Add(".mp4", "filemovie");
            G_SuffixMap.Add(".mpg", "filemovie");
            G_SuffixMap.Add(".rm", "filemovie");
            G_SuffixMap.Add(".swf", "filemovie");
            G_SuffixMap.Add(".wmv", "filemovie");

            G_SuffixMap.Add(".doc", "filedoc");
            G_SuffixMap.Add(".docx", "filedoc");
            G_SuffixMap.Add(".rtf", "filedoc");
            
            G_SuffixMap.Add(".eml", "filemail");
            G_SuffixMap.Add(".msg", "filemail");

            
            G_SuffixMap.Add(".htm", "filehtm");
            G_SuffixMap.Add(".html", "filehtm");
            

            G_SuffixMap.Add(".txt", "filetext");
            G_SuffixMap.Add(".log", "filetext");
            

            G_SuffixMap.Add(".xls", "filexls");
            G_SuffixMap.Add(".xlsx", "filexls");
            G_SuffixMap.Add(".csv", "filexls");
            
            G_SuffixMap.Add(".pdf", "filepdf");
            
            G_SuffixMap.Add(".pptx", "fileppt");
            G_SuffixMap.Add(".ppt", "fileppt");
            
            G_SuffixMap.Add(".dll", "filedll");
            G_SuffixMap.Add(".exe", "fileexe");
            
            G_SuffixMap.Add(".zip", "filezip");
            G_SuffixMap.Add(".rar", "filezip");
            
            #region G_FileTypeMap

            // This table is separate from the icon table, so a suffix listed only here still gets
            // "fileunknown" as its icon, and a suffix listed only above gets no highlighting type.
            G_FileTypeMap.Add(".as", "actionscript");
            G_FileTypeMap.Add(".apacheconf", "apache");

            G_FileTypeMap.Add(".osascript", "applescript");

            G_FileTypeMap.Add(".arm", "armasm");

            G_FileTypeMap.Add(".adoc", "asciidoc");

            G_FileTypeMap.Add(".sh", "bash");

            G_FileTypeMap.Add(".coffee", "coffeescript");
            G_FileTypeMap.Add(".cson", "coffeescript");
            G_FileTypeMap.Add(".iced", "coffeescript");

            G_FileTypeMap.Add(".c", "cpp");
            G_FileTypeMap.Add(".cc", "cpp");
            G_FileTypeMap.Add(".cpp", "cpp");
            G_FileTypeMap.Add(".h", "cpp");
            G_FileTypeMap.Add(".c++", "cpp");
            G_FileTypeMap.Add(".h++", "cpp");
            G_FileTypeMap.Add(".hpp", "cpp");

            G_FileTypeMap.Add(".cs", "csharp");

            G_FileTypeMap.Add(".css", "stylesheet");

            G_FileTypeMap.Add(".bat", "dos");
            G_FileTypeMap.Add(".cmd", "dos");

            G_FileTypeMap.Add(".f90", "fortran");
            G_FileTypeMap.Add(".f95", "fortran");
            G_FileTypeMap.Add(".f03", "fortran");
            G_FileTypeMap.Add(".f", "fortran");
            G_FileTypeMap.Add(".for", "fortran");

            G_FileTypeMap.Add(".fs", "fsharp");

            G_FileTypeMap.Add(".ini", "ini");

            G_FileTypeMap.Add(".java", "java");

            G_FileTypeMap.Add(".js", "javascript");

            G_FileTypeMap.Add(".json", "json");

            G_FileTypeMap.Add(".lisp", "lisp");

            G_FileTypeMap.Add(".mk", "makefile");
            G_FileTypeMap.Add(".mak", "makefile");
            G_FileTypeMap.Add("makefile", "makefile");
            G_FileTypeMap.Add(".m", "objectivec");

            G_FileTypeMap.Add(".perl", "perl");
            G_FileTypeMap.Add(".pl", "perl");

            G_FileTypeMap.Add(".php", "php");

            G_FileTypeMap.Add(".ps1", "powershell");

            G_FileTypeMap.Add(".rb", "ruby");

            G_FileTypeMap.Add(".scss", "scss");

            G_FileTypeMap.Add(".sql", "sql");

            G_FileTypeMap.Add(".swift", "swift");

            G_FileTypeMap.Add(".tcl", "tcl");

            G_FileTypeMap.Add(".tex", "tex");

            G_FileTypeMap.Add(".ts", "typescript");

            G_FileTypeMap.Add(".vb", "vbnet");

            G_FileTypeMap.Add(".vbs", "vbscript");

            G_FileTypeMap.Add(".v", "verilog");

            G_FileTypeMap.Add(".asm", "x86asm");

            G_FileTypeMap.Add(".xml", "xml");
            // ".htm" and ".html" sit in both tables, giving "filehtm" from GetFileClass and "html"
            // from GetFileType.
            G_FileTypeMap.Add(".htm", "html");
            G_FileTypeMap.Add(".html", "html");
            G_FileTypeMap.Add(".aspx", "html");
            G_FileTypeMap.Add(".resx", "xml");
            G_FileTypeMap.Add(".config", "xml");
            G_FileTypeMap.Add(".xaml", "xml");
            G_FileTypeMap.Add(".csproj", "xml");
            G_FileTypeMap.Add(".plist", "xml");

            // delibrately unknown types 
            G_FileTypeMap.Add(".txt", "text");
            G_FileTypeMap.Add(".properties", "text");
            G_FileTypeMap.Add(".sln", "text");
            G_FileTypeMap.Add(".rc", "text");
            G_FileTypeMap.Add(".pbxproj", "text");
            G_FileTypeMap.Add(".strings", "text");
           
            #endregion
        }

        /// <summary>
        /// Folders have no suffix, so their icon class is a fixed value rather than a table lookup.
        /// </summary>
        public static String GetFolderClass()
        {
            return "filefolder";
        }
        /// <summary>
        /// Returns the icon class for a file name; a null or empty name, a name with no dot and an
        /// unlisted suffix all give "fileunknown".
        /// </summary>
        public static String GetFileClass(string filename)
        {
            string defaultOnMiss = "fileunknown";
            if (string.IsNullOrEmpty(filename))
                return defaultOnMiss;

            string ext = filename;

            // Only the text from the last '.' counts. In "Photo.Final.JPG" the last dot is at
            // index 11, giving ".JPG", which is lowercased to ".jpg" and mapped to "filepic".
            // "backup.tar.gz" yields ".gz", which is unlisted, and a name ending in '.' yields
            // just ".".
            int indexValue = ext.LastIndexOf(".");
            if (indexValue >= 0)
                ext = ext.Substring(indexValue);
            else
                return defaultOnMiss;

            if(ext != null)
                ext = ext.ToLower();

            if (G_SuffixMap.ContainsKey(ext))
                defaultOnMiss = G_SuffixMap[ext] as string;

            // The 'as' cast yields null if a stored value is not a string. This check turns that,
            // or an empty stored value, back into "fileunknown", so this method never returns an
            // empty class.
            if (String.IsNullOrEmpty(defaultOnMiss))
                defaultOnMiss = "fileunknown";

            return defaultOnMiss;
        }

        /// <summary>
        /// Returns the highlighting language for a file name. An empty string means no known type:
        /// it comes back for a null or empty name, a name without a dot, or an unlisted suffix.
        /// </summary>
        public static String GetFileType(string filename)
        {
            string defaultOnMiss = "";
            if (String.IsNullOrEmpty(filename))
                return defaultOnMiss;

            string ext = filename;

            // Extracts the suffix the same way as GetFileClass: "Main.CS" gives ".CS", lowercased
            // to ".cs", which maps to "csharp".
            int indexValue = ext.LastIndexOf(".");
            if (indexValue >= 0)
                ext = ext.Substring(indexValue);
            else
                return defaultOnMiss;

            if (ext != null)
                ext = ext.ToLower();

            if (G_FileTypeMap.ContainsKey(ext))
                defaultOnMiss = G_FileTypeMap[ext] as string;

            // Unlike GetFileClass, a null from the 'as' cast is returned as it is rather than
            // replaced with a default.
            return defaultOnMiss;
        }
    }


    
}
