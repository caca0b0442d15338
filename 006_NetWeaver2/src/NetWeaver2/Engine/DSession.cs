/*
 * Holds process-wide engine state in static members: the open knowledge bases, per-stream file
 * versions, pending change lists, change listeners, display strings and colors, proxy settings and
 * license details. The static constructor runs Init before any member is first used, so the lists
 * exist from the first call on. Callers record changed objects through TrackChange, and
 * BroadcastChanges then notifies every listener when data or create changes are pending and
 * empties those two lists. The OpenKnowledgeBase methods each build a new DKnowledgeBase from a
 * file or stream, while AddKB and RemoveKB manage the session's list of bases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Linq;
using JalveLia.Colors;
using JalveLia.TranslatedText;
using JalveLia.DotNetHelpers; 
using JalveLia.FileStream;

namespace NetWeaver2.Engine
{
    public class DSession
    {
        // Globals of course.
        static List<INetWeaverChangeListener> fChangeListeners = new List<INetWeaverChangeListener>();
        /// <summary>
        /// One slot per NW_ChangeType, indexed by the enum's integer value, so every change type
        /// used must convert to 0 through 7. Init fills only the data and create slots; the others
        /// stay null until TrackChange fills them.
        /// </summary>
        static TChangeList[] fChangeLists = new TChangeList[8];
        static DKnowledgeBaseList fKnowledgeBases;
        static DStreamFileVersionList fStreams;
        static string fLic0;
        static string fLic1;
        static string fKey0;
        static string fKey1;
        static string fKey2;

        static DSession()
        {
            // Init sets every default and creates the lists, so no static member is read before it
            // has run.
            Init();
        }

        public static int AndNodeCalcMethod { get; set; }
        /// <summary>
        /// Unlike SetCurrentLangCode, the setter also raises a name change and a docs change on
        /// each topic collected from all open knowledge bases.
        /// </summary>
        public static string CurrentLangCode {
            get { return TLannenoTranslatedText.CurrentLangCode; }
            set 
            { 
                TLannenoTranslatedText.CurrentLangCode = value;
            DBossNodeList allTopics = new();
            // Any exception while collecting or notifying is only written to the debug output, so
            // the new language code stays set even if notification stops part way; allTopics is
            // freed after the catch in both cases.
            try
            {
                foreach (DKnowledgeBase kb in fKnowledgeBases)
                {
                    kb.CollectTopics(allTopics);
                }
                foreach (DBossNode t in allTopics)
                {
                    t.Changed(NW_ChangeType.changed_name);
                    t.Changed(NW_ChangeType.changed_docs);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine (e.Message);
            }
            allTopics.Free();
        
            }
        }

        public static bool FullEvaluate { get; set; }

        public static bool IsPackaged{get;set;} = false;

        public static string License{get; private set;}

        public static uint Permissions{get;set;}

        public static string UserEmailAddress { get; set; }

        public static string UserName { get; set; }

        public static string UserOrganization { get; set; }

        public static int[] LicenseGuid { get; set; } = new int[4];

        public static uint gLastDirt = 0;
        public static bool   GReading { get; set; } = false;
        public static string[] gTrueStrings   = new string[5];
        public static string[] gFalseStrings  = new string[5];

        public static bool   gProxyUse  = false;
        public static string gProxyHost = "";
        public static int    gProxyPort = 80;
        public static string gProxyUser = "";
        public static string gProxyPwd = "";

        public static double[]  gClassBreaks;
        public static Color[]          gClassColors;

        public static string gTrueString;
        public static string gUndeterminedString;
        public static string gFalseString;
        public static string gErrorString;

        public static NW_ColorSchemes  gBooleanColorScheme;
        public static int gBooleanMiddleClassPercent;

        public static void AddChangeListener(INetWeaverChangeListener aListener)
        {
            fChangeListeners.Add(aListener);
        }

        public static void AddKB(DKnowledgeBase aKB)
        {
            fKnowledgeBases.Add(aKB);
        }

        public static void AddStream(Stream stream, int version )
        {
            DStreamFileVersion svr = new DStreamFileVersion(stream, version);
            fStreams.Add ( svr );
        }

        /// <summary>
        /// Only data and create changes trigger a broadcast. Listeners are called in the order they
        /// were added, and both lists are cleared only afterwards, so anything tracked during
        /// UpdateChanges is cleared as well. A listener must not add or remove listeners inside
        /// UpdateChanges, because a List cannot change while it is being enumerated.
        /// </summary>
        public static void BroadcastChanges()
        {
            bool hasChanges = false;
            NW_ChangeType changeType = NW_ChangeType.changed_data;
            if (HasChanges(changeType)) hasChanges = true;
            changeType = NW_ChangeType.changed_create;
            if (HasChanges(changeType)) hasChanges = true;
            if (hasChanges)
            {
                foreach (INetWeaverChangeListener listener in fChangeListeners)
                {
                    listener.UpdateChanges();
                }
                ClearPendingChangeNotices();
            }
        }

        /// <summary>
        /// Checks only the changed_data and changed_create slots, the same two lists that Init
        /// creates and that ClearPendingChangeNotices empties.
        /// </summary>
        public static bool ChangeNoticesPending()
        {
            if (fChangeLists[(int)NW_ChangeType.changed_data].Count > 0) return true;
      else if (fChangeLists[(int)NW_ChangeType.changed_create].Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Needs the slot for this type to exist: after Init only data and create do, and any other
        /// type needs a TrackChange first.
        /// </summary>
        public static void ClearChanges(NW_ChangeType change)
        {
            int i = Convert.ToInt32(change);
            fChangeLists[i].Clear();
        }

        public static void ClearPendingChangeNotices()
        {
            fChangeLists[(int)NW_ChangeType.changed_data].Clear();
            fChangeLists[(int)NW_ChangeType.changed_create].Clear();
        }

        internal static string GetCurrentLangCode()
        {
          return TLannenoTranslatedText.CurrentLangCode;
        }

        public static DKnowledgeBase GetKB(int i)
        {
            return fKnowledgeBases[i];
        }

        /// <summary>
        /// A null slot counts as no match here, whereas HasChanges and ClearChanges read the slot
        /// directly.
        /// </summary>
        public static bool HasChange(NW_ChangeType change, object obj)
        {
            int i = Convert.ToInt32(change);
            TChangeList aChangeList = fChangeLists[i]; 
            bool match = aChangeList != null && aChangeList.Contains(obj);
            return match;
        }

        public static bool HasChanges(NW_ChangeType change)
        {
            int i = Convert.ToInt32(change);
            return (fChangeLists[i].Count > 0);
        }

        /// <summary>
        /// Calling this again resets the strings, colors and license values and replaces the
        /// knowledge base list, the stream list and the data and create change lists with new empty
        /// ones. Listeners and any other change-list slots are kept.
        /// </summary>
        public static void Init()
        {
            gTrueString = "true";
            gUndeterminedString = "undetermined";
            gFalseString = "false";
            gErrorString = "ERROR";
            GReading = false;
            gLastDirt = 0;
            gTrueStrings[0] = "t"; 
            gTrueStrings[1] = "true"; 
            gTrueStrings[2] = "y"; 
            gTrueStrings[3] = "yes";
            gTrueStrings[4] = "";
            gFalseStrings[0] = "f"; 
            gFalseStrings[1] = "false"; 
            gFalseStrings[2] = "n";
            gFalseStrings[3] = "no";
            gFalseStrings[4] = "";
            gProxyUse  = false;
            gProxyHost = "";
            gProxyPort = 80;
            gProxyUser = "";
            gProxyPwd = "";
            int sz = 4;
            // Array.Resize on a null array allocates a new one, so this also creates both arrays
            // on the first run. The color array is one element longer than the breaks: four breaks
            // and five colors.
            Array.Resize ( ref gClassBreaks, sz );
            Array.Resize ( ref gClassColors, sz+1 );
            gClassBreaks[0] = -0.6;
            gClassBreaks[1] = -0.2;
            gClassBreaks[2] =  0.2;
            gClassBreaks[3] =  0.6;
            gClassColors[0] = TLannenoColors.EncodeColor( 211, 13,  18 );
            gClassColors[1] = TLannenoColors.EncodeColor( 253, 129, 127 );
            gClassColors[2] = TLannenoColors.EncodeColor( 251, 189, 122 );
            gClassColors[3] = TLannenoColors.EncodeColor( 126, 167, 253 );
            gClassColors[4] = TLannenoColors.EncodeColor(  24,  61, 151 );
            gBooleanColorScheme = NW_ColorSchemes.nwcs_StopLightRamp;
            gBooleanMiddleClassPercent = 50;
            // Matches TNW_Constants.NW_FULL_EVALUATE.
            FullEvaluate = true;
            Permissions = 0;
            License = "";
            // Element 0 is set to 3 here and again in SetLicenseInfo; the other three elements
            // start at zero.
            LicenseGuid[0] = 3;
            LicenseGuid[1] = 0;
            LicenseGuid[2] = 0;
            LicenseGuid[3] = 0;
            UserName = "";
            UserOrganization = "";
            UserEmailAddress = "";
            fKnowledgeBases = new DKnowledgeBaseList();
            fStreams        = new DStreamFileVersionList();
            fChangeLists[(int)NW_ChangeType.changed_data] = new TChangeList();
            fChangeLists[(int)NW_ChangeType.changed_create] = new TChangeList();
        }

        public static int KbCount()
        {
            return fKnowledgeBases.Count;
        }

        /// <summary>
        /// Returns null if reading fails. The decompressed content is copied whole into the output
        /// stream, which is rewound for reading.
        /// </summary>
        public static MemoryStream DeCompress(GZipStream ms)
        {
                            // decompresses the input stream and 
                            // returns a memory stream.
             MemoryStream  outms = null;
           try
           {                    // create a buffer
              MemoryStream buffer = new MemoryStream();
              // Reading through the GZipStream is what decompresses the data. Corrupt input throws
              // here, and the catch then returns null.
              ms.CopyTo(buffer); // decompress the stream
              // Closing the GZipStream also closes the stream it wraps, because it was created
              // without leaveOpen.
              ms.Close(); // close the decompress stream
              buffer.Position = 0;
                                // the output memory stream holds the content of 'buffer'
              outms = buffer;
           }
           catch (Exception e)
           {
               Debug.WriteLine(e.Message);
           }
           return outms;
        }

        /// <summary>
        /// The whole decompressed file is copied into memory first, and that copy is passed to
        /// ReadBin.
        /// </summary>
        public static DKnowledgeBase OpenKnowledgeBase(string fn)
        {
          DKnowledgeBase KB = new DKnowledgeBase();
          TLannenoFileLoadStream stream = new TLannenoFileLoadStream ( fn );
          Stream memstream = new MemoryStream();
          stream.gZipStream.Position = 0;
          stream.gZipStream.CopyTo ( memstream );
          // The copy's position is left at its end by CopyTo, so it is rewound for ReadBin to
          // start at offset zero.
          memstream.Position = 0;
          KB.ReadBin ( memstream );
          return KB;
        }

        /// <summary>
        /// The input is closed by the time this returns, through DeCompress and again below. If
        /// DeCompress fails, its null result is what ReadBin receives.
        /// </summary>
        public static DKnowledgeBase
          OpenKnowledgeBaseFromCompressedStream(MemoryStream zippedStream)
        {
          DKnowledgeBase KB = new DKnowledgeBase();
          // This stream is replaced by DeCompress's result two lines later.
          MemoryStream outputStream = new MemoryStream();

                        // create a GZip stream using our input stream
          GZipStream gZipStream = new GZipStream(zippedStream,
                                 CompressionMode.Decompress);
                                // use the GZipStream to expand the content of 
                                // the input stream
          outputStream = DeCompress(gZipStream);
          KB.ReadBin(outputStream);
          zippedStream.Close();
          return KB;
        }

        /// <summary>
        /// The caller's stream is closed after reading, so it cannot be reused.
        /// </summary>
        public static DKnowledgeBase OpenKnowledgeBaseFromStream(Stream stream)
        {
          DKnowledgeBase KB = new DKnowledgeBase();
          KB.ReadBin(stream);
          stream.Close();
          return KB;
        }

        public static void RemoveChange(NW_ChangeType change, object obj)
        {
            int i = Convert.ToInt32(change);
        }

        public static void RemoveChangeListener(INetWeaverChangeListener aListener)
        {
            fChangeListeners.Remove(aListener);
        }

        public static void RemoveKB(DKnowledgeBase aKB)
        {
            fKnowledgeBases.Remove(aKB);
        }

        public static void RemoveStream(Stream stream)
        {
          // Stops at the first entry holding this exact stream reference, so each call removes at
          // most one entry. Returning at once also ends the loop over the list that was just
          // changed.
          foreach (DStreamFileVersion svr in fStreams)
          {
            if (svr.stream == stream)
            {
              fStreams.Remove(svr);
              return;
            }
          }
        }

        /// <summary>
        /// Only sets the code; unlike the CurrentLangCode setter, it sends no change notices to
        /// topics.
        /// </summary>
        public static void SetCurrentLangCode(string lang)
        {
            TLannenoTranslatedText.CurrentLangCode = lang;
        }

        /// <summary>
        /// Stores the raw license parts as given. License joins Lic0 and Lic1 with a hyphen, so
        /// "AB" and "CD" give "AB-CD". LicenseGuid keeps its first element and takes the three ints
        /// in order.
        /// </summary>
        public static void SetLicenseInfo(
            string Lic0, string Lic1, string Key0, 
            string Key1, string Key2,
            int iLic0,  int iKey1, int iKey2)
        {
            fLic0 = Lic0;
            fLic1 = Lic1;
            fKey0 = Key0;
            fKey1 = Key1;
            fKey2 = Key2;
            LicenseGuid[0] = 3;
            LicenseGuid[1] = iLic0;
            LicenseGuid[2] = iKey1;
            LicenseGuid[3] = iKey2;

            License = Lic0 + "-" + Lic1;
        }

        /// <summary>
        /// Matches by reference. A stream never registered through AddStream, or already removed,
        /// gets CURRENT_BINARY_FILE_VERS.
        /// </summary>
        public static int StreamFileVersion(Stream stream)
        {
            foreach (DStreamFileVersion svr in fStreams)
            {
              if (svr.stream == stream)
                return svr.version;
            }
            return TNW_Constants.CURRENT_BINARY_FILE_VERS;
        }

        /// <summary>
        /// Creates the slot for this type on first use, so any type can be tracked. An object is
        /// stored once however often it is tracked. Only data and create entries lead to a
        /// broadcast.
        /// </summary>
        public static void TrackChange(NW_ChangeType change, object obj)
        {
            int i = Convert.ToInt32(change);
            TChangeList list = fChangeLists[i];
            if (list == null)
            {
                fChangeLists[i] = new TChangeList();
                list = fChangeLists[i];
            }
            if (list.Contains(obj) == false)
              list.Add ( obj );
        }
    }
}
