/*
 * Holds a runtime object's title, description, text and image tag databases, ten spare properties
 * and an identifier that is created on first use, and writes them to a binary stream in a fixed
 * order. The constructors create every property bound to this object, but only the two
 * tag-database properties join the indexed list behind prop and PropCount. LoadFromStream must
 * read exactly what SaveToStream writes: text tags, title, description, the ten extras, then a
 * version integer, image tags, the ID and a trailing secondary version. Creating an ID marks the
 * owning module dirty; without a module nothing is marked.
 */
using System;
using System.IO;
using JalveLia.IniFiles;
using JalveLia.RuntimeDatabase;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

public class TNwRuntimeBossObject : TNwRuntimeObject
{
  /// <summary>
  /// The ten extras have no name or value type and are not in fProperties; they are only streamed,
  /// so each one keeps a fixed position in the layout.
  /// </summary>
  private readonly TNwRuntimeProperty propBOExtra0;
  private readonly TNwRuntimeProperty propBOExtra1;
  private readonly TNwRuntimeProperty propBOExtra2;
  private readonly TNwRuntimeProperty propBOExtra3;
  private readonly TNwRuntimeProperty propBOExtra4;
  private readonly TNwRuntimeProperty propBOExtra5;
  private readonly TNwRuntimeProperty propBOExtra6;
  private readonly TNwRuntimeProperty propBOExtra7;
  private readonly TNwRuntimeProperty propBOExtra8;
  private readonly TNwRuntimeProperty propBOExtra9;

  /// <summary>
  /// Written only through the write-only Excluded property; nothing in this class reads it.
  /// </summary>
  protected bool fExcluded;
  /// <summary>
  /// Empty until the ID is first read or a version-2 stream supplies one.
  /// </summary>
  private string FID = "";
  protected TNwRuntimeModule? fModule;
  /// <summary>
  /// Backs prop(i) and PropCount; the constructor adds text tags at index 0 and image tags at index
  /// 1.
  /// </summary>
  protected TNwRuntimePropertyList fProperties = new();
  public TLannenoImageTagDatabase imageTags { get; } = new();

  /// <summary>
  /// The cast is needed because a bare null would match both the module and the section overloads.
  /// </summary>
  public TNwRuntimeBossObject() : this((TNwRuntimeModule?)null)
  {
  }

  public TNwRuntimeBossObject(TNwRuntimeModule? aModule)
  {
    fModule = aModule;

    propTextTags = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnTextTagDatabase,
      TNwRuntimeValueType.rvtTextTagDb);
    propImageTags = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnImageTagDatabase,
      TNwRuntimeValueType.rvtImageTagDb);
    propTitle = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnTitle,
      TNwRuntimeValueType.rvtString);
    propDescription = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnDescription,
      TNwRuntimeValueType.rvtString);

    propBOExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propBOExtra9 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);

    // Both tag properties hold the literal text [database]; the tag data itself is kept in
    // textTags and imageTags, which the stream methods handle directly.
    propTextTags.AsWideString = "[database]";
    propImageTags.AsWideString = "[database]";

    fProperties.Add(propTextTags);
    fProperties.Add(propImageTags);
  }

  /// <summary>
  /// Takes the section's module; a null section gives a null module.
  /// </summary>
  public TNwRuntimeBossObject(TNwRuntimeSection? aSection) : this(aSection?.itsModule)
  {
  }

  public bool Excluded
  {
    set => fExcluded = value;
  }

  /// <summary>
  /// Reading this can generate a new GUID and dirty the module, so it is not a side-effect-free
  /// getter.
  /// </summary>
  public string ID => GetID();

  public TNwRuntimeModule? itsModule => fModule;
  public TNwRuntimeProperty propDescription { get; }
  public TNwRuntimeProperty propImageTags { get; }

  public TNwRuntimeProperty propTextTags { get; }
  public TNwRuntimeProperty propTitle { get; }

  public TLannenoTextTagDatabase textTags { get; } = new();

  /// <summary>
  /// Valid indices run from 0 to PropCount() - 1.
  /// </summary>
  public TNwRuntimeProperty prop(int i)
  {
    return GetProp(i);
  }

  /// <summary>
  /// Compares against ID, so an object that has no ID gets one assigned by this call.
  /// </summary>
  public virtual TNwRuntimeBossObject? FindBossObjectByID(string anID)
  {
    return ID == anID ? this : null;
  }

  private string GetID()
  {
    if (!string.IsNullOrEmpty(FID)) 
      return FID;
    
    var newGuid = Guid.NewGuid();
    // Guid's default format is 36 characters with hyphens, so with the braces added the stored ID
    // is 38 characters long.
    FID = $"{{{newGuid}}}";
    // Marks the module dirty so that the newly created ID is saved.
    SetDirty();

    return FID;
  }

  private TNwRuntimeProperty GetProp(int i)
  {
    return fProperties[i];
  }

  public virtual void LoadFromStream(Stream stream)
  {
    textTags.LoadFromStream(stream);
    propTitle.LoadFromStream(stream);
    propDescription.LoadFromStream(stream);
    propBOExtra0.LoadFromStream(stream);
    propBOExtra1.LoadFromStream(stream);
    propBOExtra2.LoadFromStream(stream);
    propBOExtra3.LoadFromStream(stream);
    propBOExtra4.LoadFromStream(stream);
    propBOExtra5.LoadFromStream(stream);
    propBOExtra6.LoadFromStream(stream);
    propBOExtra7.LoadFromStream(stream);
    propBOExtra8.LoadFromStream(stream);
    propBOExtra9.LoadFromStream(stream);

    // Version 0 stops here, version 1 adds the image tags, and version 2 also adds the stored ID.
    // Without a stored ID, FID stays empty and the next read of ID creates a new one.
    var version = stream.ReadVersion(2, "TNwRuntimeBossObject.LoadFromStream (1)");
    if (version > 0)
    {
      imageTags.LoadFromStream(stream);
      if (version > 1)
        FID = stream.ReadString();

      // The secondary version is read only when version > 0, and its value is discarded.
      stream.ReadVersion(0, "TNwRuntimeBossObject.LoadFromStream (2)");
    }
  }

  /// <summary>
  /// Does nothing here; session state is handled by overrides.
  /// </summary>
  public virtual void LoadSessionData(TLannenoMemIniFile ini)
  {
  }

  public int PropCount()
  {
    return fProperties.Count;
  }

  public virtual void SaveSessionData(TLannenoMemIniFile ini)
  {
  }

  public virtual void SaveToStream(ref Stream? stream)
  {
    textTags.SaveToStream(ref stream);
    propTitle.SaveToStream(ref stream);
    propDescription.SaveToStream(ref stream);
    propBOExtra0.SaveToStream(ref stream);
    propBOExtra1.SaveToStream(ref stream);
    propBOExtra2.SaveToStream(ref stream);
    propBOExtra3.SaveToStream(ref stream);
    propBOExtra4.SaveToStream(ref stream);
    propBOExtra5.SaveToStream(ref stream);
    propBOExtra6.SaveToStream(ref stream);
    propBOExtra7.SaveToStream(ref stream);
    propBOExtra8.SaveToStream(ref stream);
    propBOExtra9.SaveToStream(ref stream);

    // Version 2 is always written, so every save includes the image tags and the ID.
    stream!.WriteInt(2); // version
    imageTags.SaveToStream(ref stream);
    // Writing ID rather than FID means an object saved without an ID gets a new GUID and dirties
    // its module during the save.
    stream.WriteString(ID);

    stream.WriteInt(0); // secondary version
  }

  /// <summary>
  /// Does nothing when the object has no module.
  /// </summary>
  public virtual void SetDirty()
  {
    itsModule?.SetDirty();
  }

  public override string Description()
  {
    return propDescription.AsWideString;
  }

  public override string Title()
  {
    return propTitle.AsWideString;
  }
}
