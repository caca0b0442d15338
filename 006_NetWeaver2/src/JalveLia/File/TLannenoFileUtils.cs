namespace JalveLia.File
{
    public static class TLannenoFileUtils
    {
        /// <summary>
        /// Folder of the file being worked on; stored paths are made relative to it.
        /// </summary>
        public static string gFilePath = "";
    }
}
