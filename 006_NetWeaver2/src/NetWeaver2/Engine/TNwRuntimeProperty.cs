/*
 * Represents one named, typed setting owned by a runtime object, stored in three slots: a string
 * Value, a number ValueX and a knowledge-base node ValueTopic. The boolean, integer and float
 * accessors work on ValueX, and the integer and float getters prefer Value when it parses as a
 * number; a topic is kept in ValueTopic with its node ID mirrored into ValueX. Each setter marks
 * the owner dirty only when the stored value changes. GetValue turns the stored value into display
 * text according to the value type, and the stream methods persist only Value and ValueX,
 * rebuilding a topic reference from its ID on load.
 */
using JalveLia.DotNetHelpers;
using JalveLia.Lists;
using JalveLia.Math;
using NetWeaver2.Data.KB;
using DorroDex.JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

public class TNwRuntimeProperty : TNwRuntimeObject
{
	private static readonly string[] Cn_GetPropertyName;

	private readonly TNwRuntimePropertyNameType fPropertyNameType;

	private string Value;

	private DBossNode ValueTopic;

	private double ValueX;

	static TNwRuntimeProperty()
	{
		// Indexed by the integer value of fPropertyNameType, so the order must follow that
		// enumeration; pnNone and pnLast get an empty string before any indexing.
		Cn_GetPropertyName = new[]
		{
			"", "strAntiContentTag", "strAuthor", "strCaption", "strCompetitiveItems", "strContentTag",
			"strControllingDependencyNetwork", "strControllingTopic", "strCoreTags", "strDataSortMethod", "strDataType",
			"strDefaultValue", "strDescription", "strEnableItemEditing", "strEnableUserItem", "strExcludeFromSort",
			"strHiddenWhenHasData", "strImageTagDatabase", "strIncludeMaxDataSatisfaction", "strIncludeMaxValue",
			"strIncludeMinDataSatisfaction", "strIncludeMinValue", "strIntermediatesDisplayLevel",
			"strMaxDataSatisfaction", "strMaxValue", "strMinDataSatisfaction", "strMinValue", "strOnCloseScript",
			"strOnOpenScript", "strOrganization", "strPageTemplateTag", "strPhoneHomeDestination",
			"strPhoneHomeUrl", "strProjectGuid", "strRankItemsByValue", "strRequiredNoSkipping", "strRuntimePassword",
			"strSectionEnableVariable", "strSendSessionData", "strSessionDataEmail", "strSessionDataIsRestored",
			"strShowDevelopmentDocs", "strShowPrivateDocs", "strSortOrder", "strTextTagDatabase", "strTitle", "strTopic",
			"strUserEditedContent", "strUserItemInput", ""
		};
	}

	public TNwRuntimeProperty( TNwRuntimeBossObject AOwner, TNwRuntimePropertyNameType aPropertyNameType,
		TNwRuntimeValueType aValueType )
	{
		Owner = AOwner;
		fPropertyNameType = aPropertyNameType;
		fValueType = aValueType;
		Value = "";
		ValueX = 0;
		ValueTopic = null;
		// AllowEdit has only a getter, so it stays true for every property.
		AllowEdit = true;
	}

	public bool AllowEdit { get; }

	public bool AsBoolean
	{
		get => GetBoolean();
		set => SetBoolean( value );
	}

	public double AsFloat
	{
		get => GetFloat();
		set => SetFloat( value );
	}

	public int AsInteger
	{
		get => GetInteger();
		set => SetInteger( value );
	}

	public DBossNode AsTopic
	{
		get => GetTopic();
		set => SetTopic( value );
	}

	public TNwRuntimeBossObject Owner { get; }

	public string PropertyName => GetPropertyName();

	public static TNwRuntimeProperty Create( TNwRuntimeBossObject AOwner,
		TNwRuntimePropertyNameType aPropertyNameType, TNwRuntimeValueType aValueType )
	{
		return new TNwRuntimeProperty( AOwner, aPropertyNameType, aValueType );
	}

	public override string Description()
	{
		return PropertyName;
	}

	private void Dirty()
	{
		Owner.SetDirty();
	}

	protected bool GetBoolean()
	{
		// Any nonzero ValueX reads as true, including -1.
		var bool0 = !( ValueX == 0 );
		return bool0;
	}

	protected double GetFloat()
	{
		double d2;
		double d0 = 0;
		// A numeric Value takes precedence; ValueX is the fallback when Value does not parse.
		d2 = !TLannenoMathUtils.LannenoVal( Value, ref d0 ) ? ValueX : d0;
		return d2;
	}

	protected int GetInteger()
	{
		double d0 = 0;
		if ( !TLannenoMathUtils.LannenoVal( Value, ref d0 ) ) d0 = ValueX;
		// Math.Round uses banker's rounding here, so 2.5 gives 2 and 3.5 gives 4; a value outside
		// the Int32 range makes Convert.ToInt32 throw.
		return Convert.ToInt32( Math.Round( d0 ) );
	}

	private string GetPropertyName()
	{
		var str = fPropertyNameType is TNwRuntimePropertyNameType.pnNone or TNwRuntimePropertyNameType.pnLast
			? ""
			: Cn_GetPropertyName[
				( int )fPropertyNameType ];
		return str;
	}

	protected virtual DBossNode GetTopic()
	{
		DBossNode pvalue0;
		pvalue0 = ValueTopic;
		// A topic that the module's knowledge base no longer includes is reported as null, while
		// ValueTopic itself keeps the reference.
		if ( ( pvalue0 != null ) && !Owner.itsModule.itsKB.Includes( pvalue0 ) )
		{
			pvalue0 = null;
		}

		return pvalue0;
	}

	protected override string GetValue()
	{
		string str;
		int i;
		str = null;
		// Dispatches on the numeric value of the value type. Codes with no case, such as 16, and
		// integer codes outside an inner switch, such as a sort value of 5, leave the result null.
		switch ( ( int )ValueType )
		{
			case 0:
				str = "";
				break;

			case 1:
			case 22:
				str = Value;
				break;

			case 2:
				str = SysUtils.IntToStr( AsInteger );
				break;

			case 3:
			case 4:
			case 5:
				str = SysUtils.FloatToStr( AsFloat );
				break;

			case 6:
				// Booleans are shown as an unchecked or a checked ballot-box glyph.
				str = !AsBoolean ? "☐" : "☑";
				break;

			case 7:
			case 8:
			case 9:
			case 10:
			case 11:
			case 12:
				// AsTopic is already null for nodes missing from the knowledge base, so those show
				// as empty text.
				str = AsTopic == null ? "" : AsTopic.GetName();
				break;

			case 13:
			case 14:
				str = Value;
				break;

			case 15:
				i = AsInteger;
				switch ( i )
				{
					case 0: // TNwRuntimeDataValueType.dvtString
						str = "String";
						break;

					case 1: // TNwRuntimeDataValueType.dvtBoolean
						str = "strBoolean";
						break;

					case 2: // TNwRuntimeDataValueType.dvtInteger
						str = "strInteger";
						break;

					case 3: // TNwRuntimeDataValueType.dvtFloat
						str = "strFloat";
						break;
				}

				break;

			// These three cases report the status of the owner's text tags, the owner's image tags
			// and the module's core tags rather than the stored value.
			case 17:
				str = Owner.textTags.Status();
				break;

			case 18:
				str = Owner.imageTags.Status();
				break;

			case 19:
				str = Owner.itsModule.coreTags.Status();
				break;

			case 20:
				i = AsInteger;
				switch ( i )
				{
					case 0: // TNwRuntimeSortType.stNone
						str = "strAsDesigned";
						break;

					case 1: // TNwRuntimeSortType.stValuesAscending
						str = "strValuesAscending";
						break;

					case 2: // TNwRuntimeSortType.stValuesDescending
						str = "strValuesDescending";
						break;

					case 3: // TNwRuntimeSortType.stDataNeedsAscending
						str = "strDataNeedsAscending";
						break;

					case 4: // TNwRuntimeSortType.stDataNeedsDescending
						str = "strDataNeedsDescending";
						break;
				}

				break;

			case 21:
				i = AsInteger;
				if ( i == 0 )
					str = "strLeftToRight";
				else if ( i == 1 )
					str = "strMostInfluential";
				break;

			case 23: // strIntermediatesDisplayLevel
				i = AsInteger;
				switch ( i )
				{
					case 0:
						str = "strNever";
						break;

					case 1:
						str = "strAskIfNotDone";
						break;

					case 2:
						str = "strAskAlways";
						break;

					case 3:
						str = "strAlways";
						break;
				}

				break;

			case 24: // strRequiredNoSkipping
				i = AsInteger;
				switch ( i )
				{
					case 0: // TNwRuntimeBoolAskType.baNever
						str = "strNever";
						break;

					case 1: // TNwRuntimeBoolAskType.baAsk
						str = "strAskPermission";
						break;

					case 2: // TNwRuntimeBoolAskType.baAlways
						str = "strAlways";
						break;
				}

				break;
		}

		return str;
	}

	public override int ImageIndex()
	{
		return 113;
	}

	public void LoadFromStream( Stream stream )
	{
		Value = stream.ReadString();
		ValueX = stream.ReadDouble();
		stream.ReadVersion( 0, "TNwRuntimeProperty.LoadFromStream" );
		// Only topic properties with a nonzero stored ID are resolved; the rounded ID is looked up
		// in the module's knowledge base after the version check.
		if ( ValueX != 0 && fValueType == TNwRuntimeValueType.rvtTopic )
			ValueTopic = Owner.itsModule.itsKB.GetNodeFromID( Convert.ToInt32( Math.Round( ValueX ) ) );
	}

	public void SaveToStream( ref Stream stream )
	{
		// Only Value and ValueX are written, in the order LoadFromStream reads them, followed by a
		// version value of 0; a topic survives only through its ID in ValueX.
		stream.WriteString( Value );
		stream.WriteDouble( ValueX );
		stream.WriteInt( 0 );
	}

	protected void SetBoolean( bool aValue )
	{
		var d0 = ValueX;
		// Stored as 1 or 0; the owner is marked dirty only when this changes the number, so
		// setting true over a stored -1 still counts as a change.
		if ( !aValue )
			ValueX = 0;
		else
			ValueX = 1;

		if ( d0 != ValueX ) Dirty();
	}

	protected void SetFloat( double aValue )
	{
		if ( aValue != ValueX ) Dirty();
		ValueX = aValue;
	}

	protected void SetInteger( int aValue )
	{
		if ( aValue != ValueX ) Dirty();
		ValueX = aValue;
	}

	protected void SetTopic( DBossNode aValue )
	{
		if ( ValueTopic != aValue ) Dirty();
		ValueTopic = aValue;
		// ValueX carries the node ID so the topic can be saved and resolved again on load; -1
		// marks no topic.
		if ( aValue == null )
			ValueX = -1;
		else
			ValueX = ValueTopic.ID;
	}

	protected override void SetValue( string aValue )
	{
		// Ordinal string comparison; assigning the same text again does not dirty the owner.
		if ( aValue != Value ) Dirty();
		Value = aValue;
	}

	public override string Title()
	{
		return PropertyName;
	}
}

public class TNwRuntimePropertyList : TLannenoObjectList<TNwRuntimeProperty>
{
	public TNwRuntimePropertyList( IEnumerable<TNwRuntimeProperty> collection ) : base( collection )
	{
	}

	public TNwRuntimePropertyList( int capacity ) : base( capacity )
	{
	}

	public TNwRuntimePropertyList()
	{
	}
}
