namespace user
{
    /// <summary>
    /// The kinds of special folder a FileNode.Attribute marks (0: a plain file or folder); the
    /// pages pick a folder's icon by them.
    /// </summary>
    public static class NodeAttribute
    {
        public const int GoogleSpecialFolder = 1;
        public const int GoogleSpecialFolderMap = 2;
        public const int GoogleSpecialFolderPhotos = 3;
        public const int GoogleSpecialFolderVideos = 4;
        public const int GoogleSpecialFolderDocument = 5;
        public const int DropBoxSpecialFolder = 6;
        public const int RackspaceSpecialFolder = 7;
        public const int OneDriveFolderSpecial = 8;
        public const int OneDriveFolderDocumentsSpecial = 9;
        public const int OneDriveFolderMusicSpecial = 10;
        public const int OneDriveFolderPhotosSpecial = 11;
        public const int OneDriveFolderVideosSpecial = 12;
        public const int PerfectCloudSpecialRoot = 13;
        public const int Office365SpecialFolder = 14;
        public const int Office365SpecialFolderMail = 15;
        public const int Office365SpecialFolderPhoto = 16;
        public const int Office365SpecialFolderVideo = 17;
        public const int Office365SpecialFolderContacts = 18;
    }
}
