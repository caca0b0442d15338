using System;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// NoteNode's note is meant to contain 
    ///   developer notes to store in the kb. It will
    ///   not do much else
    /// </summary>
    internal class DNoteNode : DBossNode
  { 
    /// <summary>
    /// Holds free text inside a knowledge base.
    /// </summary>
    public DNoteNode(DKnowledgeBase aKB, String aName)
        : base(aKB, aName) { }

    public string itsNote { get; private set; }

	/// <summary>
	///  Reads the note text chunk; other chunks go to the base class.
	/// </summary>
    /// <returns></returns>
        public override bool  ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
        {
         bool success = true;
        // Any other chunk type is left to the base class.
        if (chunkType == NW_LegacyCodes._TXT)
            {
            // NOTE: If the version of the file is 4 or less then we need to read more first..
            if (stream.FileVersion <= 4)
                stream.ReadMore();
            // ok let's roll
            this.itsNote = stream.ReadLongString();
            while ( stream.FindKeyWord() != NW_LegacyCodes._END );
            }
            else
            {
            // The result from the base class becomes this method's result.
            success = base.ReadChunk(stream, chunkType);
            }
            return success;
        }
	}
}
