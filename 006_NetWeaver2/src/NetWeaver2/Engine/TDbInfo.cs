/*
 * Describes a database target that the constructor restricts to the in-memory type, answers
 * whether a file name refers to the same database and whether the setup is usable, and saves its
 * settings to a stream and optionally an ini section.
 */
using System;
using System.IO;

using JalveLia.DbUtils;
using JalveLia.Types;
using JalveLia.IniFiles;
using JalveLia.ConnectionStrings;
using JalveLia.Time;
using System.Data.Common;
using JalveLia.File;
using DorroDex.JalveLia.Stream;
using JalveLia.DotNetHelpers;

namespace NetWeaver2.Engine
{
  public class TDbInfo
  {
    /***************************************************************************
    * Related Methods to handle db Connections                                 *
    ***************************************************************************/
    // Properties

    public bool Dirty { get; private set; }
    public DbConnection dbConnection { get; }
    public TDbType dbType { get; }
    public string FileName { get; }
    public string DbName { get; }
    public bool Moved { get; }

    #region Fields
    private readonly string fConnectionString;
    private string fFilename;
    private readonly bool fNeedsLogin;
    private readonly string fPwd;
    private readonly bool fRemember;
    private readonly string fUid;
    #endregion

    #region Constructors
    public TDbInfo(string aFilename, Boolean suppressLogin)
    {
      dbConnection=null;
      this.FileName = aFilename;
      fFilename = this.FileName;
      fUid = "";
      fPwd = "";
      fRemember = false;
      Moved = false;
      // The type comes from the file name, and anything but in-memory throws NetWeaverDbException,
      // so each instance has DbName "memory", that same connection string, empty credentials and
      // no login requirement.
      dbType = TDbUtils.GetDbType(this.FileName);
      if (dbType != TDbType.dbtInMemory)
        throw new NetWeaverDbException("Only in-memory databases allowed.");
      DbName = "memory";
      fConnectionString = DbName;
      fNeedsLogin = false;
    }
    #endregion

    #region Methods
    public bool IsSameDB(string fn)
    {
      // Builds a connection string for fn with empty user and password and compares it to the
      // stored one with SameText.
      bool __result = SysUtils.SameText(fConnectionString, TAdoConnectionStrings.MakeConnString(fn, "", ""));
      return __result;
    }

    public bool IsValid()
    {
      bool __result;
      // A null connection passes only for in-memory or dBase types; the constructor leaves
      // dbConnection null and allows only in-memory, so instances built here report true.
      if (dbConnection == null)
      {
        switch (dbType)
        {
          case TDbType.dbtInMemory:
          case TDbType.dbtDBase:
            __result = true;
            break;
          default:
            __result = false; 
            break;
        }
      }
      else
        __result = true;
      return __result;
    }

    public void SaveToStream(Stream stream, TLannenoMemIniFileSection iniSection)
    {
      String relPathToFile;
      String filePath = TLannenoFileUtils.gFilePath;
      // The relative path is empty when the global file path is null or empty, otherwise FileName
      // relative to it.
      if ((filePath == null ? 0 : filePath.Length) <= 0)
         relPathToFile = "";
      else
        relPathToFile = SysUtils.ExtractRelativePath(TLannenoFileUtils.gFilePath, FileName);
      // Stream order is user, password, name, file name, relative path, two flags and a trailing
      // 0.
      stream.WriteString(fUid);
      stream.WriteString(fPwd);
      stream.WriteString(DbName);
      stream.WriteString(FileName);
      stream.WriteString(relPathToFile);
      stream.WriteBool(fNeedsLogin);
      stream.WriteBool(fRemember);
      stream.WriteInt(0);
      Dirty = false;
      // The optional ini section gets the same values under named keys, without the trailing
      // integer.
      if (iniSection != null)
      {
        iniSection.WriteString("Uid", fUid);
        iniSection.WriteString("Pwd", fPwd);
        iniSection.WriteString("DbName", DbName);
        iniSection.WriteString("Filename", FileName);
        iniSection.WriteString("relPathToFile", relPathToFile);
        iniSection.WriteBool("NeedsLogin", fNeedsLogin);
        iniSection.WriteBool("Remember", fRemember);
      }
    }

    
    #endregion
  }
}
