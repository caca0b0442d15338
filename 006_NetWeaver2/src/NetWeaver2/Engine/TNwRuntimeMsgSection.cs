/*
 * Implements a message section, a runtime section whose items are message items; each item's
 * content is shown for the current item after the module expands its page tags. The constructor
 * sets up ten placeholder properties and the default title, description, page template and hint
 * type. SaveToStream and LoadFromStream mirror each other field by field: base section data, the
 * ten placeholders, a version value of 0, then an item count followed by each item. A field added
 * to one method must go in the same position in the other, or every later read is shifted.
 */
using DorroDex.JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

public class TNwRuntimeMsgSection : TNwRuntimeSection
{
    /// <summary>
    /// Placeholder properties with no name and no value type; they are only read and written with
    /// the stream, which keeps their slots in the saved layout.
    /// </summary>
    private readonly TNwRuntimeProperty propMsgSecExtra0;
    private readonly TNwRuntimeProperty propMsgSecExtra1;
    private readonly TNwRuntimeProperty propMsgSecExtra2;
    private readonly TNwRuntimeProperty propMsgSecExtra3;
    private readonly TNwRuntimeProperty propMsgSecExtra4;
    private readonly TNwRuntimeProperty propMsgSecExtra5;
    private readonly TNwRuntimeProperty propMsgSecExtra6;
    private readonly TNwRuntimeProperty propMsgSecExtra7;
    private readonly TNwRuntimeProperty propMsgSecExtra8;
    private readonly TNwRuntimeProperty propMsgSecExtra9;

    public TNwRuntimeMsgSection(TNwRuntimeModule aModule) : base( aModule )
    {
        propMsgSecExtra0 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra1 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra2 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra3 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra4 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra5 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra6 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra7 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra8 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );
        propMsgSecExtra9 = TNwRuntimeProperty.Create( this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone );

        // Only the description joins fProperties; the placeholders stay out of the list.
        fProperties.Add( propDescription );

        propTitle.AsWideString = "Messages Section Title";
        propDescription.AsWideString = "Messages Section Description";
        propPageTemplate.AsWideString = "XHTML_PAGE_MESSAGE";
        fHintTextType = TNwRuntimeHintTextType.htMessagesSectionDescription;
    }

    public override string BuildContent()
    {
        // With no current item the content is empty; otherwise cItem is taken to be a message
        // item, as NewItem creates, and its content has its page tags expanded.
        string str = cItem == null ? "" : itsModule.ProcessPageTag( ( ( TNwRuntimeMessageItem )cItem ).propContent.AsWideString );
        return str;
    }

    public override string CurrentPage()
    {
        // The template is expanded only while there is a current item, so a section with none
        // yields an empty page.
        var str = cItem == null ? "" : itsModule.ProcessPageTag( propPageTemplate.AsWideString );
        return str;
    }

    public override void LoadFromStream( Stream stream )
    {
        base.LoadFromStream( stream );

        propMsgSecExtra0.LoadFromStream( stream );
        propMsgSecExtra1.LoadFromStream( stream );
        propMsgSecExtra2.LoadFromStream( stream );
        propMsgSecExtra3.LoadFromStream( stream );
        propMsgSecExtra4.LoadFromStream( stream );
        propMsgSecExtra5.LoadFromStream( stream );
        propMsgSecExtra6.LoadFromStream( stream );
        propMsgSecExtra7.LoadFromStream( stream );
        propMsgSecExtra8.LoadFromStream( stream );
        propMsgSecExtra9.LoadFromStream( stream );

        // Must stay after the ten placeholders, matching the 0 that SaveToStream writes at the
        // same point.
        stream.ReadVersion( 0, "TNwRuntimeMsgSection.LoadFromStream" );

        // 1 :: Read Items ++
        int n = stream.ReadInt() - 1;

        if ( n >= 0 )
            for ( int i = 0; i <= n; i++ )
            {
                var item = ( TNwRuntimeMessageItem )NewItem();
                Items[i] = item;
                item.LoadFromStream( stream );
            }
    }

    public override TNwRuntimeItem NewItem()
    {
        return new TNwRuntimeMessageItem( this );
    }

    public override void SaveToStream( ref Stream stream )
    {
        // Written ahead of the base data and not read by this class's LoadFromStream; the report
        // builder section writes 3 in the same position.
        stream.WriteInt( 0 );
        base.SaveToStream( ref stream );

        propMsgSecExtra0.SaveToStream( ref stream );
        propMsgSecExtra1.SaveToStream( ref stream );
        propMsgSecExtra2.SaveToStream( ref stream );
        propMsgSecExtra3.SaveToStream( ref stream );
        propMsgSecExtra4.SaveToStream( ref stream );
        propMsgSecExtra5.SaveToStream( ref stream );
        propMsgSecExtra6.SaveToStream( ref stream );
        propMsgSecExtra7.SaveToStream( ref stream );
        propMsgSecExtra8.SaveToStream( ref stream );
        propMsgSecExtra9.SaveToStream( ref stream );

        stream.WriteInt( 0 );

        // 1 :: Save Items ++
        int i0 = ItemCount();
        stream.WriteInt( i0 );
        int n = i0 - 1;

        if ( n >= 0 )
            for ( int i = 0; i <= n; i++ )
                Items[i].SaveToStream( ref stream );
    }

    public override int UpdateStatus()
    {
        // Message sections carry no status entries: the array is emptied and 0 returned.
        Array.Resize( ref status, 0 );
        return 0;
    }
}
