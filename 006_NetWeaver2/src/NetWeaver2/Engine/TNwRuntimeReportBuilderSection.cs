/*
 * Builds a report section whose items are report items: each item shows its content when its
 * criteria are met and its anti-content otherwise, and BuildContent renders them as an HTML table
 * with a selector and a text cell per row. The base constructor sets up four option properties and
 * ten placeholders. The other two constructors chain to it and then fill the section, either from
 * a goal split into value bands or from a goal group with one item per child. SaveToStream and
 * LoadFromStream mirror each other: base data, the four options, the placeholders, a version value
 * of 0, then the item count and each item.
 */
using System.Text;
using JalveLia.DotNetHelpers;
using DKnowledgeBaseClass;
using DorroDex.JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

internal class TNwRuntimeReportBuilderSection : TNwRuntimeSection
{
	private readonly TNwRuntimeProperty propRBSecExtra0;
	private readonly TNwRuntimeProperty propRBSecExtra1;
	private readonly TNwRuntimeProperty propRBSecExtra2;
	private readonly TNwRuntimeProperty propRBSecExtra3;
	private readonly TNwRuntimeProperty propRBSecExtra4;
	private readonly TNwRuntimeProperty propRBSecExtra5;
	private readonly TNwRuntimeProperty propRBSecExtra6;
	private readonly TNwRuntimeProperty propRBSecExtra7;
	private readonly TNwRuntimeProperty propRBSecExtra8;
	private readonly TNwRuntimeProperty propRBSecExtra9;

	// Create/Destroy Methods
	public TNwRuntimeReportBuilderSection( TNwRuntimeModule AOwner ) : base( AOwner )
	{
		// propUserInput is created here but is neither added to fProperties nor written by
		// SaveToStream.
		propUserInput = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnUserItemInput,
			TNwRuntimeValueType.rvtString );

		propRankItemsByValue = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnRankItemsByValue,
			TNwRuntimeValueType.rvtBoolean );

		propCompetitiveItems = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnCompetitiveItems,
			TNwRuntimeValueType.rvtBoolean );

		propEnableUserInput = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnEnableUserItem,
			TNwRuntimeValueType.rvtBoolean );

		propEnableItemEdit = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnEnableItemEditing,
			TNwRuntimeValueType.rvtBoolean );

		// Nameless, untyped placeholders that only hold slots in the saved layout.
		propRBSecExtra0 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra1 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra2 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra3 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra4 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra5 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra6 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra7 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra8 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		propRBSecExtra9 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone,
			TNwRuntimeValueType.rvtNone );

		// The description and the four options are listed; the placeholders and propUserInput are
		// not.
		fProperties.Add( propDescription );
		fProperties.Add( propRankItemsByValue );
		fProperties.Add( propCompetitiveItems );
		fProperties.Add( propEnableUserInput );
		fProperties.Add( propEnableItemEdit );

		propTitle.AsWideString = "Report Section Title";
		propDescription.AsWideString = "Report Section Description";
		propPageTemplate.AsWideString = "XHTML_PAGE_REPORT";
		fHintTextType = TNwRuntimeHintTextType.htReportSectionDescription;
	}

	/// <summary>
	/// Creates n items for one goal, all titled with the goal's name and pointing at the goal as
	/// their topic; an n of 0 or less leaves the section empty.
	/// </summary>
	public TNwRuntimeReportBuilderSection( TNwRuntimeModule AOwner, DGoalNode goal, int n ) : this( AOwner )
	{
		if ( goal != null )
		{
			TNwRuntimeReportItem item;
			string title = goal.GetName();
			propTitle.AsWideString = "Report" + " - " + title;
			int i0 = n;
			int i = 1;

			// Counts i from 1 to n: i0 is raised to n + 1 so the do-while stops after the nth
			// item.
			if ( i <= i0 )
			{
				i0++;
				do
				{
					TNwRuntimeItem item0 = NewItem();
					item0.propTitle.AsWideString = title;
					item0.propTopic.AsTopic = goal;
					fItems.Add( item0 );
					i++;
				} while ( i != i0 );
			}

			// For three items the range -1 to 1 is split into (0.5, 1], [-0.5, 0.5] and [-1,
			// -0.5); the include flags put each boundary in exactly one band, so 0.5 and -0.5 both
			// fall in Moderate.
			if ( n == 3 )
			{
				item = ( TNwRuntimeReportItem )fItems[0];

				item.propTitle.AsWideString = title + " - " + "Class High";
				item.propMaxValue.AsFloat = 1;
				item.propMaxIncludeValue.AsBoolean = true;
				item.propMinValue.AsFloat = 0.5;
				item.propMinIncludeValue.AsBoolean = false;

				item = ( TNwRuntimeReportItem )fItems[1];
				item.propTitle.AsWideString = title + " - " + "Class Moderate";
				item.propMaxValue.AsFloat = 0.5;
				item.propMaxIncludeValue.AsBoolean = true;
				item.propMinValue.AsFloat = -0.5;
				item.propMinIncludeValue.AsBoolean = true;

				item = ( TNwRuntimeReportItem )fItems[2];
				item.propTitle.AsWideString = title + " - " + "Class Low";
				item.propMaxValue.AsFloat = -0.5;
				item.propMaxIncludeValue.AsBoolean = false;
				item.propMinValue.AsFloat = -1;
				item.propMinIncludeValue.AsBoolean = true;
			}

			// For five items the bands are (0.67, 1], (0.33, 0.67], [-0.33, 0.33], [-0.67, -0.33)
			// and [-1, -0.67). Any other count sets no limits here.
			if ( n == 5 )
			{
				item = ( TNwRuntimeReportItem )fItems[0];

				item.propTitle.AsWideString = title + " - " + "Class Very High";
				item.propMaxValue.AsFloat = 1;
				item.propMaxIncludeValue.AsBoolean = true;
				item.propMinValue.AsFloat = 0.67;
				item.propMinIncludeValue.AsBoolean = false;

				item = ( TNwRuntimeReportItem )fItems[1];
				item.propTitle.AsWideString = title + " - " + "Class High";
				item.propMaxValue.AsFloat = 0.67;
				item.propMaxIncludeValue.AsBoolean = true;
				item.propMinValue.AsFloat = 0.33;
				item.propMinIncludeValue.AsBoolean = false;

				item = ( TNwRuntimeReportItem )fItems[2];
				item.propTitle.AsWideString = title + " - " + "Class Moderate";
				item.propMaxValue.AsFloat = 0.33;
				item.propMaxIncludeValue.AsBoolean = true;
				item.propMinValue.AsFloat = -0.33;
				item.propMinIncludeValue.AsBoolean = true;

				item = ( TNwRuntimeReportItem )fItems[3];
				item.propTitle.AsWideString = title + " - " + "Class Low";
				item.propMaxValue.AsFloat = -0.33;
				item.propMaxIncludeValue.AsBoolean = false;
				item.propMinValue.AsFloat = -0.67;
				item.propMinIncludeValue.AsBoolean = true;

				item = ( TNwRuntimeReportItem )fItems[4];
				item.propTitle.AsWideString = title + " - " + "Class Very Low";
				item.propMaxValue.AsFloat = -0.67;
				item.propMaxIncludeValue.AsBoolean = false;
				item.propMinValue.AsFloat = -1;
				item.propMinIncludeValue.AsBoolean = true;
			}
		}
	}

	/// <summary>
	/// Creates one item per child of the goal group, each titled with the child's name and using
	/// the child as its topic; the section takes the group's name.
	/// </summary>
	public TNwRuntimeReportBuilderSection( TNwRuntimeModule AOwner, DGoalGroupNode group ) : this( AOwner )
	{
		if ( group != null )
		{
			propTitle.AsWideString = group.GetName();
			int i0 = group.ChildrenCount() - 1;
			int i = 0;

			if ( i <= i0 )
			{
				i0++;
				do
				{
					TNwRuntimeItem item = NewItem();
					// The child is cast with as, so the node that GetChild returns must be a
					// DBossNode for the next line to read its name.
					var topic = group.GetChild( i ) as DBossNode;
					item.propTitle.AsWideString = topic.GetName();
					item.propTopic.AsTopic = topic;
					fItems.Add( item );
					i++;
				} while ( i != i0 );
			}
		}
	}

	public TNwRuntimeProperty propCompetitiveItems { get; }

	public TNwRuntimeProperty propEnableItemEdit { get; }

	public TNwRuntimeProperty propEnableUserInput { get; }

	public TNwRuntimeProperty propRankItemsByValue { get; }

	public TNwRuntimeProperty propUserInput { get; }

	/// <summary>
	/// Every selector shares the name snippet, so radio buttons allow one choice across the whole
	/// table while checkboxes allow several; the value identifies the row, either an item index or
	/// user.
	/// </summary>
	public static string MakeButton( string name, bool itemsCompete )
	{
		var str = itemsCompete
			? "<INPUT TYPE=\"radio\" NAME=\"snippet\" VALUE=\"" + name + "\">"
			: "<INPUT TYPE=\"checkbox\" NAME=\"snippet\" VALUE=\"" + name + "\">";

		return str;
	}

	public static string MakeTextArea( string name, string s, bool itemsEditable )
	{
		// The user row always gets a text area, even when item editing is off; other rows show
		// plain text unless items are editable.
		var str = itemsEditable || ( name == "user" )
			? "<TEXTAREA NAME=\"" + name + "\" ROWS=6 COLS=0>" + s + "</TEXTAREA>"
			: s;

		return str;
	}

	public override string BuildContent()
	{
		string str;
		bool itemsCompete = propCompetitiveItems.AsBoolean;
		bool itemsEditable = propEnableItemEdit.AsBoolean;
		try
		{
			var buf = new StringBuilder();
			buf.Append( "<table>" );
			// Walks i from 0 to ItemCount - 1; with no items the loop is skipped and only the user
			// row, if enabled, is emitted.
			int i1 = ItemCount() - 1;
			int i = 0;

			if ( i <= i1 )
			{
				i1++;
				do
				{
					// An item whose criteria fail gets a row only when its anti-content is
					// non-empty; otherwise it is skipped, but later rows still use their own index
					// i as the button value, so values keep mapping to Items positions.
					if ( !Items[i].MeetsCriteria() )
					{
						int l;
						string s = ( ( TNwRuntimeReportItem )Items[i] ).propAntiContent.AsWideString;
						// A null anti-content counts as length 0 and, like an empty one, produces
						// no row.
						if ( s == null )
							l = 0;
						else
							l = s.Length;
						if ( l > 0 )
						{
							buf.AppendLine( "<tr><td>" );
							buf.AppendLine( MakeButton( SysUtils.IntToStr( i ), itemsCompete ) );
							buf.AppendLine( "</td><td>" );
							buf.AppendLine( MakeTextArea( SysUtils.IntToStr( i ),
								itsModule.ProcessPageTag( ( ( TNwRuntimeReportItem )Items[i] ).propAntiContent
									.AsWideString ), itemsEditable ) );
							buf.AppendLine( "</td></tr>" );
						} // anti
					} // !criteria
					else
					{
						buf.AppendLine( "<tr><td>" );
						buf.AppendLine( MakeButton( SysUtils.IntToStr( i ), itemsCompete ) );
						buf.AppendLine( "</td><td>" );
						buf.AppendLine( MakeTextArea( SysUtils.IntToStr( i ),
							itsModule.ProcessPageTag( ( ( TNwRuntimeReportItem )Items[i] ).propContent.AsWideString ),
							itemsEditable ) );
						buf.AppendLine( "</td></tr>" );
					} // criteria
					i++;
				} while ( i != i1 );
			}

			// The free-text row uses the name user for both its selector and its text area.
			if ( propEnableUserInput.AsBoolean ) // display edit box and button
			{
				buf.AppendLine( "<tr><td>" );
				buf.AppendLine( MakeButton( "user", itemsCompete ) );
				buf.AppendLine( "</td><td>" );
				buf.AppendLine( MakeTextArea( "user", "", itemsEditable ) );
				buf.AppendLine( "</td></tr>" );
			}

			buf.AppendLine( "</table>" );
			str = buf.ToString();
		} // try..
		finally
		{
		}

		return str;
	}

	public override string CurrentPage()
	{
		// Unlike the message section, the template is expanded whether or not there is a current
		// item.
		return itsModule.ProcessPageTag( propPageTemplate.AsWideString );
	}

	public override void LoadFromStream( Stream stream )
	{
		base.LoadFromStream( stream );

		propRankItemsByValue.LoadFromStream( stream );
		propCompetitiveItems.LoadFromStream( stream );
		propEnableUserInput.LoadFromStream( stream );
		propEnableItemEdit.LoadFromStream( stream );

		propRBSecExtra0.LoadFromStream( stream );
		propRBSecExtra1.LoadFromStream( stream );
		propRBSecExtra2.LoadFromStream( stream );
		propRBSecExtra3.LoadFromStream( stream );
		propRBSecExtra4.LoadFromStream( stream );
		propRBSecExtra5.LoadFromStream( stream );
		propRBSecExtra6.LoadFromStream( stream );
		propRBSecExtra7.LoadFromStream( stream );
		propRBSecExtra8.LoadFromStream( stream );
		propRBSecExtra9.LoadFromStream( stream );

		// Must follow the ten placeholders, matching the 0 that SaveToStream writes at the same
		// point.
		stream.ReadVersion( 0, "TNwRuntimeReportBuilderSection.LoadFromStream" );

		// 1 :: Read Items ++

		int n = stream.ReadInt() - 1;
		if ( n >= 0 )
		{
			for ( int i = 0; i <= n; i++ )
			{
				var reportItem = ( TNwRuntimeReportItem )NewItem();
				Items[i] = reportItem;
				reportItem.LoadFromStream( stream );
			}
		}
	}

	public override TNwRuntimeItem NewItem()
	{
		// Items are created without the second constructor argument; the goal and group
		// constructors set topic and title afterwards.
		return new TNwRuntimeReportItem( this, null );
	}

	public override void SaveToStream( ref Stream stream )
	{
		// Written ahead of the base data and not read back by this class's LoadFromStream; the
		// message section writes 0 here instead.
		stream.WriteInt( 3 );
		base.SaveToStream( ref stream );

		propRankItemsByValue.SaveToStream( ref stream );
		propCompetitiveItems.SaveToStream( ref stream );
		propEnableUserInput.SaveToStream( ref stream );
		propEnableItemEdit.SaveToStream( ref stream );

		propRBSecExtra0.SaveToStream( ref stream );
		propRBSecExtra1.SaveToStream( ref stream );
		propRBSecExtra2.SaveToStream( ref stream );
		propRBSecExtra3.SaveToStream( ref stream );
		propRBSecExtra4.SaveToStream( ref stream );
		propRBSecExtra5.SaveToStream( ref stream );
		propRBSecExtra6.SaveToStream( ref stream );
		propRBSecExtra7.SaveToStream( ref stream );
		propRBSecExtra8.SaveToStream( ref stream );
		propRBSecExtra9.SaveToStream( ref stream );

		stream.WriteInt( 0 );

		// 1 :: Save Items ++
		int i0 = ItemCount();
		stream.WriteInt( i0 );
		int n = i0 - 1;
		if ( n >= 0 )
		{
			for ( int i = 0; i <= n; i++ )
				Items[i].SaveToStream( ref stream );
		}
	}

	public override int UpdateStatus()
	{
		// Report sections carry no status entries: the array is emptied and 0 returned.
		Array.Resize( ref status, 0 );
		return 0;
	}
}
