/*
 * Base type for runtime objects: AsWideString sends reads and writes through virtual GetValue and
 * SetValue, which default to an empty string and a no-op, and HintText looks up a key from a fixed
 * table by fHintTextType.
 */
namespace NetWeaver2.Engine;

public abstract class TNwRuntimeObject
{
	private static readonly string[] Cn_GetHintText;

	protected TNwRuntimeHintTextType fHintTextType;

	protected TNwRuntimeValueType fValueType;

	static TNwRuntimeObject()
	{
		// Indexed by the integer value of fHintTextType, so its order must follow that
		// enumeration; htNone and htLast get an empty string before any lookup.
		Cn_GetHintText = new[]
		{
			"", "strDataSectionDescription", "strMessageItemDescription", "strMessagesSectionDescription",
			"strReportItemDescription", "strReportSectionDescription", "strSummaryItemDescription",
			"strSummarySectionDescription", ""
		};
	}

	public TNwRuntimeObject()
	{
		fValueType = TNwRuntimeValueType.rvtNone;
	}

	public string AsWideString
	{
		get => GetValue();
		set => SetValue( value );
	}

	public string HintText => GetHintText();
	public TNwRuntimeValueType ValueType => fValueType;

	private string GetHintText()
	{
		var str = fHintTextType is TNwRuntimeHintTextType.htNone or TNwRuntimeHintTextType.htLast
			? ""
			: Cn_GetHintText[
				( int )fHintTextType ];
		return str;
	}

	protected virtual string GetValue()
	{
		return "";
	}

	public virtual int ImageIndex()
	{
		return -1;
	}

	public abstract string Description();

	public abstract string Title();

	protected virtual void SetValue( string aValue )
	{
	}
}
