/*
 * Builds ADO/ODBC connection strings for file-based data sources and works out a source's type
 * from an existing connection string. MakeConnString lowercases the file's extension and hands the
 * path, user and password to the matching builder. The builders only place their arguments into
 * fixed templates. DbTypeFromConnString works independently, by substring matching. Every member
 * is static and no state is shared.
 */
#region Using directives

using JalveLia.DotNetHelpers;
using JalveLia.Types;

#endregion

namespace JalveLia.ConnectionStrings;

public static class TAdoConnectionStrings
{
    /// <summary>
    /// Checks run in a fixed order: driver names, then extension fragments, then the MSDASQL
    /// provider. For example, MakeAccessConnString output also contains "provider=msdasql;" but
    /// returns dbtAccess, because the driver test comes first.
    /// </summary>
    public static TDbType DbTypeFromConnString(string connString)
    {
        // Lowercasing makes matching case-insensitive, since every pattern is lowercase; a null
        // argument throws here.
        string connStr = connString.ToLower();
        if (connStr.Contains("driver={microsoft access driver (*.mdb)}"))
            return TDbType.dbtAccess;
        if (connStr.Contains("driver={microsoft excel driver (*.xls)}"))
            return TDbType.dbtExcel;
        if (connStr.Contains("driver={microsoft excel driver (*.xls, *.xlsx, *.xlsm, *.xlsb)}"))
            return TDbType.dbtExcel;
        if (connStr.Contains("driver={microsoft dbase driver (*.dbf)}"))
            return TDbType.dbtDBase;
        // This pattern has no closing brace, unlike the driver patterns above.
        if (connStr.Contains("driver={microsoft paradox driver (*.db)"))
            return TDbType.dbtParadox;
        // Each fallback needs a semicolon right after the extension, so "x.xlsx;" does not match
        // ".xls;". Jet OLE DB strings from MakeAccessConnString3 ending in "Data Source=a.mdb;"
        // are caught here as Access.
        if (connStr.Contains(".mdb;"))
            return TDbType.dbtAccess;
        if (connStr.Contains(".xls;"))
            return TDbType.dbtExcel;
        if (connStr.Contains(".dbf;"))
            return TDbType.dbtDBase;
        if (connStr.Contains(".db;"))
            return TDbType.dbtParadox;
        if (connStr.Contains("provider=msdasql;"))
            return TDbType.dbtSql;
        return TDbType.dbtUnknown;
    }

    /// <summary>
    /// An empty uid becomes "Admin". DefaultDir is the folder part of fn, and the password is
    /// written both as Password and as Pwd.
    /// </summary>
    public static string MakeAccessConnString(string fn, string uid, string pwd)
    {
        string def = SysUtils.ExtractFilePath(fn);
        string uidd = string.IsNullOrEmpty(uid) ? "Admin" : uid;
        return
            $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=True;DRIVER={{Microsoft Access Driver (*.mdb)}};DBQ={fn};DefaultDir={def};DriverId=281;Exclusive=0;Uid={uidd};Pwd={pwd};";
    }

    /// <summary>
    /// This is a driver-only variant with no provider, DefaultDir or DriverId, using the same
    /// "Admin" default.
    /// </summary>
    public static string MakeAccessConnString2(string fn, string uid, string pwd)
    {
        string uidd = string.IsNullOrEmpty(uid) ? "Admin" : uid;
        return $"DRIVER={{Microsoft Access Driver (*.mdb)}};DBQ={fn};Uid={uidd};Pwd={pwd};";
    }

    /// <summary>
    /// This uses the Jet OLE DB provider instead of MSDASQL, with the same "Admin" default for an
    /// empty uid.
    /// </summary>
    public static string MakeAccessConnString3(string fn, string uid, string pwd)
    {
        string uidd = string.IsNullOrEmpty(uid) ? "Admin" : uid;
        return
            $@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={fn};User Id={uidd};Password={pwd};";
    }

    /// <summary>
    /// Returns null for a non-empty extension not listed below.
    /// </summary>
    public static string MakeConnString(string s, string uid, string pwd)
    {
        string result = null;
        // The extension is lowercased, so "Book.XLSX" still reaches MakeExcelXConnString.
        string ext = SysUtils.ExtractFileExt(s).ToLower();

        switch (ext)
        {
            case ".mdb" or ".mde":
                result = MakeAccessConnString(s, uid, pwd);
                break;
            case ".xls":
                result = MakeExcelConnString(s, uid, pwd);
                break;
            // The three newer Excel extensions all share one builder.
            case ".xlsx":
                result = MakeExcelXConnString(s, uid, pwd);
                break;
            case ".xlsm":
                result = MakeExcelXConnString(s, uid, pwd);
                break;
            case ".xlsb":
                result = MakeExcelXConnString(s, uid, pwd);
                break;
            case ".dbf" or ".shp":
                result = MakeDbfConnString(s, uid, pwd);
                break;
            case ".db":
                result = MakeParadoxConnString(s, uid, pwd);
                break;
            case ".dsn":
                result = MakeFileDsnConnString(s, uid, pwd);
                break;
            case ".udl":
                result = MakeUDLConnString(s, uid, pwd);
                break;
            default:
            {
                // A name with no extension, such as "Sales", is treated as a machine DSN name.
                if (string.IsNullOrEmpty(ext))
                    result = MakeMachineDsnConnString(s, uid, pwd);
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// DBQ and DefaultDir both get fn's folder, not the file itself. Unlike the Access builders,
    /// uid is passed through with no "Admin" default.
    /// </summary>
    public static string MakeDbfConnString(string fn, string uid, string pwd)
    {
        string filePath = SysUtils.ExtractFilePath(fn);
        return
            $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=True;DRIVER={{Microsoft dBASE Driver (*.dbf)}};Extended Properties=dBASE IV;DBQ={filePath};DefaultDir={filePath};DriverId=277;Exclusive=0;Uid={uid};Pwd={pwd};";
    }

    public static string MakeExcelConnString(string fn, string uid, string pwd)
    {
        string filePath = SysUtils.ExtractFilePath(fn);
        return
            $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=True;DRIVER={{Microsoft Excel Driver (*.xls)}};DBQ={fn};DefaultDir={filePath};DriverId=790;Exclusive=0;Uid={uid};Pwd={pwd};";
    }

    /// <summary>
    /// Only the first and last parts are interpolated. The middle verbatim literal therefore uses
    /// single braces, and this template sets no DriverId.
    /// </summary>
    public static string MakeExcelXConnString(string fn, string uid, string pwd)
    {
        string filePath = SysUtils.ExtractFilePath(fn);
        return
            $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=True;" +
            @"DRIVER={Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)};" +
            $"DBQ={fn};DefaultDir={filePath};Exclusive=0;Uid={uid};Pwd={pwd};";
    }

    /// <summary>
    /// fn is used directly as the FILEDSN path.
    /// </summary>
    public static string MakeFileDsnConnString(string fn, string uid, string pwd) =>
        $"FILEDSN={fn};Password=\"{pwd}\";Uid={uid};Pwd={pwd};";

    /// <summary>
    /// dsn is used as the Data Source name, with Persist Security Info set to False.
    /// </summary>
    public static string MakeMachineDsnConnString(string dsn, string uid, string pwd) =>
        $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=False;Data Source={dsn};Uid={uid};Pwd={pwd};";

    /// <summary>
    /// Like the dBASE builder, this puts the folder, not the file, into both DBQ and DefaultDir.
    /// </summary>
    public static string MakeParadoxConnString(string fn, string uid, string pwd)
    {
        string filePath = SysUtils.ExtractFilePath(fn);
        return
            $"Provider=MSDASQL;Password=\"{pwd}\";Persist Security Info=True;DRIVER={{Microsoft Paradox Driver (*.db)}};DBQ={filePath};DefaultDir={filePath};DriverId=538;Exclusive=0;Uid={uid};Pwd={pwd};";
    }

    /// <summary>
    /// The .udl file path goes in File Name, followed by the credentials.
    /// </summary>
    public static string MakeUDLConnString(string fn, string uid, string pwd) =>
        $"File Name={fn};Uid={uid};Pwd={pwd};";
}
