using System;

namespace AutoUpdater
{
    /// <summary>
    /// The patch notes as read from JSON: Data[] with Content { Name, Title, Published, Blocks[] }.
    /// </summary>
    [Serializable]
    public class ResponseRoot
    {
        public Data[] Data;
    }

    [Serializable]
    public class Data
    {
        public PatchNoteContent Content;
    }

    [Serializable]
    public class PatchNoteContent
    {
        public string Name;
        public string Title;
        public string Published;
        public Block[] Blocks;
    }

    [Serializable]
    public class Block
    {
        public BlockContent Content;
    }

    [Serializable]
    public class BlockContent
    {
        public string Text;
    }
}
