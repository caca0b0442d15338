/*
 * Describes one join between a master and a slave table by their table and field names. It can
 * render the join as text and, in Init, look both table names up in a knowledge base. Setting a
 * name through a property marks the object Dirty; reading or saving clears it. Loading takes a
 * binary stream if one is given and an ini section otherwise. Saving always writes the stream and
 * also writes the section when one is supplied.
 */
using JalveLia.IniFiles;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
	public class TDbTableJoinInfo
	{
		/// <summary>
		/// Backing fields are written directly when loading, so a load does not mark the object
		/// Dirty.
		/// </summary>
		private string fMasterFieldName;
	    private string fMasterTableName;
	    private string fSlaveFieldName;
	    private string fSlaveTableName;

	    public TDbTableJoinInfo()
	    {
		    fMasterTableName = "";
		    fMasterFieldName = "";
		    masterTable      = null;
		    fSlaveTableName  = "";
		    fSlaveFieldName  = "";
		    slaveTable       = null;
		    Dirty            = false;
	    }

	    public bool Dirty { get; private set; }

	    public string masterFieldName
	    {
		    set => SetMasterFieldName(value);
		    get => fMasterFieldName;
	    }

	    public TDbTableInfo? masterTable { get; private set; }

	    public string masterTableName
	    {
		    set => SetMasterTableName(value);
		    get => fMasterTableName;
	    }

	    public string slaveFieldName
	    {
		    set => SetSlaveFieldName(value);
		    get => fSlaveFieldName;
	    }

	    public TDbTableInfo? slaveTable { get; private set; }

	    public string slaveTableName
	    {
		    set => SetSlaveTableName(value);
		    get => fSlaveTableName;
	    }

	    public string AsString()
	    {
		    // For example, Orders.CustId joined to Customers.Id gives "[Orders].[CustId] =
		    // [Customers].[Id]".
		    return "[" + masterTableName + "].[" + masterFieldName + "] = [" + slaveTableName + "].[" + slaveFieldName + "]";
	    }

	    public void ClearMaster()
	    {
		    masterTable = null;
	    }

	    public void ClearSlave()
	    {
		    slaveTable = null;
    	}

	    public void Init(DKnowledgeBase aKB)
	    {
			// Tables are resolved from the names current at this call; changing a name afterwards
			// leaves the old table until Init runs again.
			masterTable = aKB.GetDbTable(masterTableName);
			slaveTable = aKB.GetDbTable(slaveTableName);
	    }

	    public void ReadFromStream(Stream? stream, TLannenoMemIniFileSection? iniSection)
	    {
		    if (stream != null)
		    {
			    // Reads must follow the order SaveToStream writes: master table, master field,
			    // slave table, slave field, then the version.
			    fMasterTableName = stream.ReadString();
			    fMasterFieldName = stream.ReadString();
			    fSlaveTableName = stream.ReadString();
			    fSlaveFieldName = stream.ReadString();
			    // The version value is discarded; the text passed in is built from the names just
			    // read.
			    _ = stream.ReadVersion(0, "TDbTableJoinInfo.ReadFromStream @ " + masterTableName + "." +
			                              masterFieldName + " -> " + slaveTableName + "." + slaveFieldName);
			    Dirty = false;
		    }
		    else if (iniSection != null)
		    {
			    // Keys missing from the section fall back to the empty string passed as the
			    // default.
			    fMasterTableName = iniSection.ReadString("MasterTableName", "");
			    fMasterFieldName = iniSection.ReadString("MasterFieldName", "");
			    fSlaveTableName = iniSection.ReadString("SlaveTableName", "");
			    fSlaveFieldName = iniSection.ReadString("SlaveFieldName", "");
			    Dirty = false;
		    }
	    }

	    public void SaveToStream(Stream? stream, TLannenoMemIniFileSection? iniSection)
	    {
		    stream.WriteString(fMasterTableName);
		    stream.WriteString(fMasterFieldName);
		    stream.WriteString(fSlaveTableName);
		    stream.WriteString(fSlaveFieldName);
		    // The 0 written here is the version value that ReadFromStream reads back.
		    stream.WriteInt(0);
		    Dirty = false;
		    if (iniSection != null)
		    {
			    iniSection.WriteString("MasterTableName", fMasterTableName);
			    iniSection.WriteString("MasterFieldName", fMasterFieldName);
			    iniSection.WriteString("SlaveTableName", fSlaveTableName);
			    iniSection.WriteString("SlaveFieldName", fSlaveFieldName);
		    }
	    }

	    /// <summary>
	    /// Marks the object Dirty even when the new name equals the old one.
	    /// </summary>
	    private void SetMasterFieldName(string aName)
	    {
		    fMasterFieldName = aName;
		    Dirty = true;
	    }

	    private void SetMasterTableName(string aName)
	    {
		    fMasterTableName = aName;
		    Dirty = true;
	    }

	    private void SetSlaveFieldName(string aName)
	    {
		    fSlaveFieldName = aName;
		    Dirty = true;
	    }

	    private void SetSlaveTableName(string aName)
	    {
		    fSlaveTableName = aName;
		    Dirty = true;
	    }
    }
}
