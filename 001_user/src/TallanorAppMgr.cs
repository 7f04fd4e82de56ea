/*
 * Decides from a file's extension whether it opens as text or as a browser preview, and offers one
 * "preview" app for the preview action when either list holds the extension; any other action or
 * extension gets an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace user
{
    public class TallanorApp
    {
        public string AppId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>File formats the web app opens as text or previews in the browser.</summary>
    public static class TallanorAppMgr
    {
        static readonly string[] TextFormats = { ".txt", ".log", ".csv", ".xml", ".json", ".htm", ".html", ".css", ".js", ".md", ".ini", ".cs" };
        static readonly string[] PreviewFormats = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".pdf" };

        public static bool IsSupportedTextFormat(string Path)
        {
            // A null path becomes empty and gives an empty extension, which neither list holds;
            // lowering the extension lets "A.JPG" match ".jpg".
            return TextFormats.Contains((System.IO.Path.GetExtension(Path ?? "") ?? "").ToLower());
        }

        public static bool IsSupportedPreviewFormat(string Path)
        {
            return PreviewFormats.Contains((System.IO.Path.GetExtension(Path ?? "") ?? "").ToLower());
        }
    }

    /// <summary>The web apps a user may open a file with for an action ("preview").</summary>
    public static class GladUserAppMgr
    {
        public static List<TallanorApp> GetWebApps(string DomainId, string UserId, string Action, string Path)
        {
            List<TallanorApp> apps = new List<TallanorApp>();
            // Action must equal "preview" exactly, case included; DomainId and UserId do not
            // affect the result.
            if (Action == "preview" && (TallanorAppMgr.IsSupportedPreviewFormat(Path) || TallanorAppMgr.IsSupportedTextFormat(Path)))
                apps.Add(new TallanorApp { AppId = "preview", Name = "preview" });
            return apps;
        }
    }
}
