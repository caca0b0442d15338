/*
 * Reads and writes the legacy text format over an in-memory stream. ReadChar skips control
 * characters and counts lines, and ReadMore groups characters into tokens: parentheses, quoted or
 * bare text, and '#' comments. FindKeyWord parses a '(' keyword form, consumes the arguments that
 * keyword takes and leaves the argument in ReadBuffer. TempReadMore peeks at the next token
 * without disturbing ReadBuffer, and WriteTab indents by the level that NextLevel and PrevLevel
 * keep.
 */
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

public class DLegacyStream
{
    public const int CURRENT_LEGACY_FILE_VERS = 5;
    private readonly MemoryStream fStream;
    private string fTempReadBuffer;
    private int fWriteLevel;
    public DLegacyStream(Stream stream)
    {
        // The cast throws unless the caller passes a MemoryStream.
        fStream = (MemoryStream)stream;
        fWriteLevel = 0;
        LineNumber = 1;
        Hangers = [];
    }

    public static DKnowledgeBase? currKnowledgeBase { get; set; }

    public int FileVersion { get; set; }

    public List<object> Hangers { get; }

    public int LineNumber { get; private set; } = 1;


    public long Position => GetPosition();


    public string? ReadBuffer { get; private set; }


    public long Size => GetSize();


    public NW_LegacyCodes FindKeyWord()
    {
        NW_LegacyCodes chunkType = ReadMore();

        // Ignore comments
        while (chunkType == NW_LegacyCodes._SCRIPT_COMMENT)
        {
            // A '#' comment runs to the end of its line. Characters are read until LineNumber
            // advances or the stream ends, and then the first character of the next line is put
            // back.
            int lineNum = LineNumber;
            char lineChar = '\0';
            while (LineNumber == lineNum && lineChar != '\xff') lineChar = ReadChar();
            if (lineChar != '\xff') ReplaceChar();

            chunkType = ReadMore();
        }


        if (chunkType == NW_LegacyCodes._END) return NW_LegacyCodes._END;
        if (chunkType != NW_LegacyCodes._BEGIN) return NW_LegacyCodes._BOGUS;
        // The token right after '(' must make ReadMore return zero, or the form is bogus.
        if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;

        NW_LegacyCodes retVal = DLegacyCodes.GetFuncIndex(ReadBuffer);

        // An unrecognised keyword maps to _LAST and is rejected.
        if (retVal == NW_LegacyCodes._LAST) return NW_LegacyCodes._BOGUS;

        switch (retVal)
        {
            case NW_LegacyCodes._RESTART:
            case NW_LegacyCodes._DEFAULTS:
                // Keywords with no argument only need their closing ')', which the look-ahead
                // reads without clearing ReadBuffer.
                if (TempReadMore() != NW_LegacyCodes._END) return NW_LegacyCodes._BOGUS;
                break;
            case NW_LegacyCodes._SHAPETYPE:
            case NW_LegacyCodes._OPERATOR:
            case NW_LegacyCodes._STATEMENT:
            case NW_LegacyCodes._TERM:
            case NW_LegacyCodes._DOMAIN:
            case NW_LegacyCodes._VARIABLE:
            case NW_LegacyCodes._INCOMING:
            case NW_LegacyCodes._CONSTANT:
                // These forms take one argument, left in ReadBuffer for the caller, and must then
                // close with ')'.
                if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;
                if (TempReadMore() != NW_LegacyCodes._END) return NW_LegacyCodes._BOGUS;
                break;
            case NW_LegacyCodes._FIRED:
                if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;
                if (TempReadMore() != NW_LegacyCodes._END) return NW_LegacyCodes._BOGUS;
                break;
            case NW_LegacyCodes._PASSED:
            case NW_LegacyCodes._EVOKED:
                // These forms read one argument and leave the rest of the form unread.
                if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;
                break;
            default:
                if (retVal == NW_LegacyCodes._TEXT)
                    break;

                if (retVal == NW_LegacyCodes._IGNORE
                    || retVal == NW_LegacyCodes._CIGNORE
                    || retVal == NW_LegacyCodes._REQUIRE)
                {
                    if (TempReadMore() != NW_LegacyCodes._END) return NW_LegacyCodes._BOGUS;
                }
                else if (retVal == NW_LegacyCodes._NAME
                         || retVal == NW_LegacyCodes._ALIAS
                         || retVal == NW_LegacyCodes._WEIGHT
                         || retVal == NW_LegacyCodes._CODE
                         || retVal == NW_LegacyCodes._LINK
                         || retVal == NW_LegacyCodes._CREATED
                         || retVal == NW_LegacyCodes._MODIFIED
                         || retVal == NW_LegacyCodes._COMMENT
                         || retVal == NW_LegacyCodes._FORCED
                         || retVal == NW_LegacyCodes._EXPLANATION
                         || retVal == NW_LegacyCodes._CITATION
                         || retVal == NW_LegacyCodes._DOMAINSRC
                         || retVal == NW_LegacyCodes._ASSUMPTIONS
                         || retVal == NW_LegacyCodes._DEBUGNW)
                {
                    if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;
                    if (TempReadMore() != NW_LegacyCodes._END) return NW_LegacyCodes._BOGUS;
                }
                else if (retVal == NW_LegacyCodes._DEFINITION
                         || retVal == NW_LegacyCodes._HEADER)
                {
                    // These forms read one argument and leave the rest of the form to the caller.
                    if (ReadMore() != 0) return NW_LegacyCodes._BOGUS;
                }
                else
                    ReadBuffer = "";

                break;
        }

        return retVal;
    }


    private long GetPosition()
    {
        return fStream.Position;
    }


    private long GetSize()
    {
        return fStream.Length;
    }

    public void NextLevel()
    {
        fWriteLevel += 1;
    }

    public void PrevLevel()
    {
        fWriteLevel -= 1;
    }

    /// <summary>
    /// Returns the next character above '\r' and skips line breaks, tabs and other low control
    /// characters. A '\r' adds to LineNumber when reading continues past it, and '\xff' means the
    /// stream has ended.
    /// </summary>
    private char ReadChar()
    {
        char retVal = '\xff';
        char tempChar = '\0';

        while (fStream.Position < fStream.Length && tempChar <= '\r')
        {
            if (tempChar == '\r') LineNumber += 1;
            tempChar = fStream.ReadWideChar();
        }


        if (tempChar > '\r') retVal = tempChar;


        return retVal;
    }


    /// <summary>
    /// Skips to an opening quote and then reads raw characters up to the closing quote. Unlike
    /// ReadMore, the text keeps line breaks and control characters, and LineNumber does not
    /// advance.
    /// </summary>
    public string? ReadLongString()
    {
        char quoteChar = ReadChar();
        while (quoteChar != '"' && quoteChar != '\xff')
        {
            quoteChar = ReadChar();
        }

        char tempChar = '\0';

        string tempStr = "";
        while (fStream.Position < fStream.Size())
        {
            tempChar = fStream.ReadWideChar();
            if (tempChar != '"') tempStr += new string(tempChar, 1);
            else break;
        }

        ReadBuffer = tempStr;

        return tempStr;
    }

    /// <summary>
    /// Skips blanks and classifies the next token. '(' and ')' return begin and end, '#' returns a
    /// comment start, and quoted or bare text returns _TEXT with the text in ReadBuffer; the end of
    /// the stream returns _BOGUS.
    /// </summary>
    public NW_LegacyCodes ReadMore()
    {
        ReadBuffer = "";
        char tempChar = '\0';

        while (tempChar <= ' ' && tempChar != '\xff') tempChar = ReadChar();
        if (tempChar == '\xff')
            return NW_LegacyCodes._BOGUS;


        else if (tempChar == '(')
            return NW_LegacyCodes._BEGIN;


        else if (tempChar == ')')
            return NW_LegacyCodes._END;


        else if (tempChar == '#')
        {
            return NW_LegacyCodes._SCRIPT_COMMENT;
        }


        else if (tempChar == '"')
        {
            ReadBuffer = "";
            tempChar = '\0';

            // Quoted text goes through ReadChar, so line breaks inside quotes are dropped.
            while (tempChar != '\xff')
            {
                tempChar = ReadChar();
                if (tempChar != '"') ReadBuffer += new string(tempChar, 1);
                else break;
            }

            return NW_LegacyCodes._TEXT;
        }
        else
        {
            for (; tempChar != '\xff'; tempChar = ReadChar())
            {
                // A bare token ends at a blank or comma, which is consumed. A parenthesis also
                // ends it but is put back, so the next call returns it.
                if (tempChar <= ' ' || tempChar == ',') return NW_LegacyCodes._TEXT;
                if (tempChar == '(' || tempChar == ')')
                {
                    ReplaceChar();
                    return NW_LegacyCodes._TEXT;
                }

                ReadBuffer += new string(tempChar, 1);
            }


            return NW_LegacyCodes._BOGUS;
        }
    }


    /// <summary>
    /// Rewinds two bytes so the character just returned by ReadChar is read again.
    /// </summary>
    private void ReplaceChar()
    {
        fStream.Position -= 2;
    }


    /// <summary>
    /// Reads the next token into fTempReadBuffer and then restores ReadBuffer, so the caller still
    /// sees the earlier argument.
    /// </summary>
    private NW_LegacyCodes TempReadMore()
    {
        string tempBuffer = ReadBuffer;
        ReadBuffer = fTempReadBuffer;
        NW_LegacyCodes retVal = ReadMore();
        fTempReadBuffer = ReadBuffer;
        ReadBuffer = tempBuffer;

        return retVal;
    }


    public void WriteEOL()
    {
        fStream.WriteString("\r\n");
    }


    public void WriteString(string s)
    {
        fStream.WriteString(s);
    }


    /// <summary>
    /// One space per write level, so NextLevel and PrevLevel calls must balance.
    /// </summary>
    public void WriteTab()
    {
        string tempStr = "";

        int stop = fWriteLevel;

        for (int count = 1; count <= stop; count++) tempStr += " ";

        fStream.WriteString(tempStr);
    }
}
