/*
 * Gathers engine-wide constants: an error flag, the default binary file version, evaluation mode
 * flags, application type codes and two sets of permission bits. Each permission value is a single
 * bit, so values combine with OR and are tested with AND; for example NwAppPermAllowView |
 * NwAppPermAllowEdit is 1 | 8 = 9. The application types are plain codes instead of bits.
 */
using JalveLia.Colors;
using NetWeaver2.Engine;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// Engine-wide constants: error flags, file version,
    /// application types and permission bits.
    /// </summary>
    public class TNW_Constants
	{
    /// <summary>
    /// Equal to MAX_DOUBLE, so a computed value of double.MaxValue cannot be told apart from the
    /// error flag in comparisons such as the one in DNotNode.
    /// </summary>
    public const double ERROR_FLAG = double.MaxValue;
    public const double MAX_DOUBLE = double.MaxValue;
    /// <summary>
    /// DSession.StreamFileVersion returns this for any stream not registered with AddStream.
    /// </summary>
    public const int CURRENT_BINARY_FILE_VERS = 3;
    /// <summary>
    /// Same value as the default that DSession.Init gives FullEvaluate.
    /// </summary>
    public const bool NW_FULL_EVALUATE = true;
    public const bool NW_INCREMENTAL_EVALUATE = false;

		// Application types
    public const byte appSpecial = 255;


    /// <summary>
    /// Sequential codes, so they cannot be combined the way the permission bits can; appSpecial
    /// takes the top byte value, 255.
    /// </summary>
    public const byte appNetWeaverExplorer	= 0	;
	public const byte appNetWeaverDeveloper = 1;
	public const byte appGeoNetWeaver		= 2 ;
    public const byte appNetWeaverAnalyst	= 3 ;
	public const byte appGeoNetWeaverAnalyst = 4;
	public const byte appNetWeaverSuperUser  = 9;


    // Application Permissions

    public const uint NwAppPermAllowView =    1;
    public const uint NwAppPermAllowDatabase = 2;
    public const uint NwAppPermAllowEditDocs = 4;
    public const uint NwAppPermAllowEdit =     8;
    public const uint NwAppPermAllowWrite =    16;
    public const uint NwAppPermAllowCreateBoss = 32;
    public const uint NwAppPermAllowCreateProject=64;
    public const uint NwAppPermAllowLegacyWrite=128;
    
    /// <summary>
    /// The bits from 256 through 2048 have no application permission.
    /// </summary>
    public const uint NWAppPermAllowEditRuntime=4096;
    public const uint NWAppPermAllowCreateRuntime=8192;
    public const uint NWAppPermAllowGis=16384;

    /// <summary>
    /// All 32 bits set, so an AND test against it succeeds for every permission bit.
    /// </summary>
    public const uint  NwAppPermAllowEverything = 0xFFFFFFFF;

    // K Base Permissions
    
    public const uint NwPermAllowKbView = 1;
    public const uint NwPermAllowKbCopy = 2;
    public const uint NwPermAllowKbEdit = 4;
    public const uint NwPermAllowKbNewTopics = 8;
    public const uint NwPermAllowKbSave = 16;

    // options for viewing, editing saving a boss node
    
    public const uint NwPermAllowDocPrint = 32;
    /// <summary>
    /// Together with DocPrint, the document bits continue after the knowledge base bits, so both
    /// sets fit in one uint without overlapping.
    /// </summary>
    public const uint NwPermAllowDocExport = 64;
    public const uint NwPermAllowDocEdit =128;
    public const uint NwPermShowDevelopmentDocs = 256;
    public const uint NwPermShowPrivateDocs=512;
    public const uint NwPermNotUsed11 =1024;
    public const uint NwPermNotUsed12 =2048;
    public const uint NwPermNotUsed13 =4096;
    public const uint NwPermNotUsed14 =8192;
    public const uint NwPermNotUsed15 =16384;
    public const uint NwPermNotUsed16 =32768;
    public const uint NwPermNotUsed17 =65536;
    public const uint NwPermNotUsed18 =131072;
    public const uint NwPermNotUsed19 =262144;
    public const uint NwPermNotUsed20 =524288;
    public const uint NwPermNotUsed21 =1048576;
    public const uint NwPermNotUsed22 =2097152;
    public const uint NwPermNotUsed23 =4194304;
    public const uint NwPermNotUsed24 =8388608;
    public const uint NwPermNotUsed25 =16777216;
    public const uint NwPermNotUsed26 =33554432;
    public const uint NwPermNotUsed27 =67108864;
    public const uint NwPermNotUsed28 =134217728;
    public const uint NwPermNotUsed29 =268435456;
    public const uint NwPermNotUsed30 =536870912;
    public const uint NwPermNotUsed31 =1073741824;
    /// <summary>
    /// 2147483648 is 1u &lt;&lt; 31, which is above int.MaxValue and fits only because the type is
    /// uint.
    /// </summary>
    public const uint NwPermNotUsed32 =2147483648;
	}
} // namespace NetWeaver2.Engine
