/*
 * Stores each file's tags as one newline-joined setting value, keyed by the owner's id and the
 * file path under the tag file_tags. Only Load and Save touch ClusterSettings. The public methods
 * read the list, change it and write it back whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace user
{
    public class GladTagEntry
    {
        public string Tag { get; set; }
    }

    /// <summary>
    /// A file's tags, kept as a setting of the file's owner named by the file's path (tag
    /// "file_tags"), one tag a line.
    /// </summary>
    public static class GladDBFileTags
    {
        const string SettingTag = "file_tags";

        static List<string> Load(Guid UserId, string Path)
        {
            string v = ClusterSettings.GetSingleUserSetting(UserId, Path, SettingTag);
            return string.IsNullOrEmpty(v) ? new List<string>() : v.Split('\n').ToList();
        }

        static void Save(Guid UserId, string Path, List<string> Tags)
        {
            // An empty list deletes the setting instead of storing an empty value, so Load then
            // sees no tags.
            if (Tags.Count == 0)
                ClusterSettings.DeleteUserSetting(UserId, Path, SettingTag, null);
            else
                ClusterSettings.AddOrUpdateUserSetting(UserId, Path, string.Join("\n", Tags), SettingTag);
        }

        public static List<GladTagEntry> GetFileTags(Guid UserId, string Path)
        {
            return Load(UserId, Path).Select(t => new GladTagEntry { Tag = t }).ToList();
        }

        /// <summary>Replaces the file's tags; null clears them.</summary>
        public static void AddOrUpdateFileTags(Guid DomainId, Guid UserId, string Path, string[] Tags)
        {
            // Empty tags and duplicates are dropped before saving; for example, {"a","","a","b"}
            // stores "a\nb".
            Save(UserId, Path, Tags == null ? new List<string>() : Tags.Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList());
        }

        public static void AddFileTag(string DomainId, string UserId, string Path, string Tag)
        {
            List<string> tags = Load(new Guid(UserId), Path);
            // A tag already present is not added again, but the setting is still rewritten.
            if (!tags.Contains(Tag))
                tags.Add(Tag);
            Save(new Guid(UserId), Path, tags);
        }

        public static void DelFileTagEntry(string UserId, string Path, string Tag)
        {
            List<string> tags = Load(new Guid(UserId), Path);
            // Remove drops only the first match. Removing the last tag deletes the setting through
            // Save.
            tags.Remove(Tag);
            Save(new Guid(UserId), Path, tags);
        }
    }
}
