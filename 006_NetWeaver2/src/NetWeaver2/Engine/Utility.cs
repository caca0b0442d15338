/*
 * Holds two engine helpers. Aggregator keeps weighted running totals of numeric values and derives
 * count, sum, mean, variance, standard deviation, minimum and maximum from them on demand.
 * TDbTableInfo wraps a DataTable with a cursor made of fCurrentRow and a 1-based RecNumber, where
 * -1 means no record. Each cursor move runs AfterTableScroll, which applies each association's
 * value and makes each slave table joined to this one re-find the row matching the master's key,
 * so one move can cascade down the join tree.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using JalveLia.DbUtils;
using JalveLia.DotNetHelpers;

#nullable disable
namespace NetWeaver2.Engine
{
    using StreamExtensions = DorroDex.JalveLia.Stream.StreamExtensions;

    #region NetWeaver2.Engine.Aggregator
    #pragma warning disable CS8981
    /// <summary>
    /// Values are summed with their weights, while fCount and the extremes count each accepted
    /// value once regardless of weight.
    /// </summary>
    public class Aggregator
    {
        protected int fCount;
        /// <summary>
        /// fSum and fSumX2 hold the weighted sums of the values and of their squares, from which
        /// the mean and variance are derived.
        /// </summary>
        protected double fSum;
        protected double fSumX2;
        protected double fWeightSum;

        protected object fLock = new Object();
        /// <summary>
        /// NaN marks that no value has been accepted yet; the first value then sets both extremes.
        /// </summary>
        protected double fMax = Double.NaN;
        protected double fMin = Double.NaN;
        public double Average
        {
            get { return GetAverage(); }
        }
        public int Count
        {
            get { return fCount; }
        }
        public double Max
        {
            get { return fMax; }
        }
        public double Min
        {
            get { return fMin; }
        }
        public double StdDeviation
        {
            get { return GetStdDeviation(); }
        }
        public double Sum
        {
            get { return fSum; }
        }
        public double Variance
        {
            get { return GetVariance(); }
        }
        public void Accumulate(object value, double w)
        {
            if (value is DBNull || w == 0)
                return;
            try
            {
                double d = Convert.ToDouble(value);
                if (Double.IsNaN(d))
                    return;
                if (d == Double.MaxValue)
                    return;
                fCount++;
                fSum += (d * w);
                fSumX2 += (d * d * w);
                fWeightSum += w;
                if (Double.IsNaN(fMax) || d > fMax)
                    fMax = d;
                if (Double.IsNaN(fMin) || d < fMin)
                    fMin = d;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Merges another aggregator's totals so the result matches feeding both inputs into one.
        /// An empty source is skipped, so its NaN extremes never replace real ones. This method
        /// takes no lock.
        /// </summary>
        public void Assimilate(Aggregator fromAggregator)
        {
            if (fromAggregator.Count == 0)
                return;
            fCount += fromAggregator.fCount;
            fSum += fromAggregator.fSum;
            fSumX2 += fromAggregator.fSumX2;
            fWeightSum += fromAggregator.fWeightSum;
            if (Double.IsNaN(fMax) || fromAggregator.fMax > fMax)
                fMax = fromAggregator.fMax;
            if (Double.IsNaN(fMin) || fromAggregator.fMin < fMin)
                fMin = fromAggregator.fMin;
        }
        /// <summary>
        /// Returns the weighted mean, or NaN when nothing with weight has been accepted; the
        /// example above gives 14 / 4 = 3.5.
        /// </summary>
        protected double GetAverage()
        {
            if (fWeightSum == 0)
                return Double.NaN;
            else
                return fSum / fWeightSum;
        }
        /// <summary>
        /// none yields NaN and a kind not matched below yields 0.0; count returns the unweighted
        /// count.
        /// </summary>
        public double GetStat(AggregationType statType)
        {
            double result = 0.0;
            AggregationType statKind = statType;
            if (statKind == AggregationType.none)
            {
                result = Double.NaN;
            }
            else if (statKind == AggregationType.avg)
            {
                result = Average;
            }
            else if (statKind == AggregationType.count)
            {
                result = Count;
            }
            else if (statKind == AggregationType.max)
            {
                result = Max;
            }
            else if (statKind == AggregationType.min)
            {
                result = Min;
            }
            else if (statKind == AggregationType.stdev)
            {
                result = StdDeviation;
            }
            else if (statKind == AggregationType.sum)
            {
                result = Sum;
            }
            else if (statKind == AggregationType.var_)
            {
                result = Variance;
            }
            return result;
        }
        protected double GetStdDeviation()
        {
            return Math.Sqrt(GetVariance());
        }
        /// <summary>
        /// Weighted population variance, the mean of squares minus the squared mean: the example
        /// gives 52 / 4 - 3.5 * 3.5 = 0.75. It is 0 when there is no weight or all values are
        /// equal. Math.Abs keeps a tiny negative rounding result from becoming NaN in
        /// GetStdDeviation.
        /// </summary>
        protected double GetVariance()
        {
            if (fWeightSum == 0 || fMin == fMax)
                return 0;
            else
                return Math.Abs(fSumX2 / fWeightSum -
                    (fSum / fWeightSum) * (fSum / fWeightSum));
        }
        /// <summary>
        /// Serializes accumulation on fLock so several threads can feed one aggregator; only this
        /// method takes the lock.
        /// </summary>
        public void ThreadSafeAccumulate(object value, double w)
        {
            if (value is DBNull)
                return;
            lock (fLock)
            {
                Accumulate(value, w);
            }
        }
    }
    #endregion

    #region NetWeaver2.Engine.TDbTableInfo
    #pragma warning disable CS8981
    /// <summary>
    /// One table of a TDbInfo. It holds the rows, the cursor, the joins where it is master (fJoins)
    /// and at most one join where it is slave (itsJoin). It also keeps link infos refreshed when
    /// data is opened and associations applied on every move.
    /// </summary>
    public class TDbTableInfo
    {
        /// <summary>
        /// Link infos whose ApplyValue runs after every cursor move.
        /// </summary>
        private readonly TDbLinkInfoList fAssociations;
        /// <summary>
        /// Link infos whose UpdateField runs when the table data is opened or copied.
        /// </summary>
        private readonly TDbLinkInfoList fDbLinkInfos;
        private readonly string fDisplayName;
        private readonly TDbTableJoinInfoList fJoins;
        private readonly string fSqlText;
        private DataRow fCurrentRow;
        private bool fDirty;  // modified since last write?
        private string fHint;
        private string fIdFieldName;
        private string fLink;
        /// <summary>
        /// Row identifiers cached by GetRowIDs; null until first requested.
        /// </summary>
        private List<string> fRowIDs;
        /// <summary>
        /// Fields are set before AfterTableOpen and First, because First moves to row 1 and
        /// triggers association updates and slave syncs that read this state. Setting Dirty here
        /// reports a change to DSession.
        /// </summary>
        public TDbTableInfo(
            TDbInfo aDb,
            string aTableName,
            DataTable aDataTable)
        {
            DB = aDb;
            fRowIDs = null;
            dataset = null;
            IsSQL = false;
            fSqlText = "";
            tableName = aTableName;
            fJoins = new TDbTableJoinInfoList();
            itsJoin = null;  // nil
            Alias = "";
            fIdFieldName = "";
            fDisplayName = "";
            RecNumber = -1;
            Dirty = true;
            fAssociations = new TDbLinkInfoList();
            fDbLinkInfos = new TDbLinkInfoList();
            dataset = aDataTable;
            AfterTableOpen(dataset);
            First();
        }
        public string Alias
        {
            get;
            private set;
        }
        public DataRow CurrentRow
        {
            get { return fCurrentRow; }
            set { SetCurrentRow(value); }
        }
        public DataTable dataset
        {
            get;
            private set;
        }
        public TDbInfo DB
        {
            get;
        }
        public bool Dirty
        {
            get { return fDirty; }
            set { SetDirty(value); }
        }
        public string Hint
        {
            get { return fHint; }
            set { SetHint(value); }
        }
        public string HyperLink
        {
            get { return fLink; }
            set { SetHyperLink(value); }
        }
        public string idFieldName
        {
            get { return fIdFieldName; }
            set { SetIdFieldName(value); }
        }
        public bool IsSQL
        {
            get;
        }
        public TDbTableJoinInfo itsJoin
        {
            get;
            private set;
        }
        public int RecNumber
        {
            get;
            private set;
        }
        public List<string> RowIDs
        {
            get { return GetRowIDs(); }
        }
        public string tableName
        {
            get;
        }
        public void AddAssociation(TDbLinkInfo anInfo)
        {
            if (!fAssociations.Contains(anInfo))
                fAssociations.Add(anInfo);
        }
        public void AddDbLinkInfo(TDbLinkInfo anInfo)
        {
            if (!fDbLinkInfos.Contains(anInfo))
                fDbLinkInfos.Add(anInfo);
        }
        /// <summary>
        /// A join whose slave is another table is added to fJoins, unless a join from this table to
        /// the same slave already exists. A join whose slave is this table becomes itsJoin only if
        /// none is set. The return value says whether the join was stored.
        /// </summary>
        public bool AddJoin(TDbTableJoinInfo aJoin)
        {
            bool Result = false;
            if (!Equals(aJoin.slaveTable, this))
            {
                bool dup = false;
                if (fJoins != null)
                {
                    foreach (TDbTableJoinInfo existingJoin in fJoins)
                    {
                        if (!(object.Equals(existingJoin.masterTable, this) &&
                            object.Equals(existingJoin.slaveTable, aJoin.slaveTable)))
                        {
                            continue;
                        }
                        dup = true;
                        break;
                    }
                }
                if (!dup)
                {
                    fJoins.Add(aJoin);
                    Result = true;
                }
            }
            else
            {
                if (itsJoin == null)
                {
                    itsJoin = aJoin;
                    Result = true;
                }
            }
            return Result;
        }
        private void AfterTableOpen(DataTable aDataSet)
        {
            UpdateFields();
        }
        /// <summary>
        /// RecNumber becomes the row's index plus one, or -1 past the end. Associations and slave
        /// tables are then updated for the new position. IndexOf scans the rows to find the index.
        /// </summary>
        private void AfterTableScroll(DataTable aDataSet)
        {
            if (!Eof())
                RecNumber = aDataSet.Rows.IndexOf(fCurrentRow) + 1;
            else
                RecNumber = -1;
            UpdateAssociations();
        }
        /// <summary>
        /// Copies the source table's structure and rows and refreshes the link fields; the cursor
        /// is not moved.
        /// </summary>
        public void CopyFrom(TDbTableInfo aTableInfo)
        {
            dataset = aTableInfo.dataset.Copy();
            AfterTableOpen(dataset);
        }
        /// <summary>
        /// Returns the file's last write time as an OLE Automation date; for a .shp table, the
        /// matching .dbf file is read instead.
        /// </summary>
        public double DataAge()
        {
            string fn = Filename();
            if (SysUtils.ExtractFileExt(fn).ToLower() == ".shp")
                fn = SysUtils.ChangeFileExt(fn, ".dbf");
            return new System.IO.FileInfo(fn).LastWriteTimeUtc.ToOADate();
        }
        /// <summary>
        /// Without a display name, Paradox and unassigned databases show the table name alone, and
        /// other types show "DbName : tableName".
        /// </summary>
        public string DisplayName()
        {
            string Result;
            if (!((string.Equals(fDisplayName, null) ? 0 : fDisplayName.Length) > 0))
            {
                switch (DB.dbType)
                {
                    case JalveLia.Types.TDbType.dbtParadox:
                    case JalveLia.Types.TDbType.dbtNotAssigned:
                    {
                        Result = tableName;
                        break;
                    }
                    default:
                    {
                        Result = DB.DbName + " : " + tableName;
                        break;
                    }
                }
            }
            else
            {
                Result = fDisplayName;
            }
            return Result;
        }
        public bool Eof()
        {
            return fCurrentRow == null;
        }
        /// <summary>
        /// For Paradox, dBase and XML, the path is the database file's directory plus the table
        /// name; other types return the database file name itself.
        /// </summary>
        public string Filename()
        {
            string Result;
            switch (DB.dbType)
            {
                case JalveLia.Types.TDbType.dbtParadox:
                case JalveLia.Types.TDbType.dbtDBase:
                case JalveLia.Types.TDbType.dbtXml:
                {
                    Result = SysUtils.ExtractFilePath(DB.FileName) + tableName;
                    break;
                }
                default:
                {
                    Result = DB.FileName;
                    break;
                }
            }
            return Result;
        }
        /// <summary>
        /// Positions on the first row, or off-record when the table is empty, and runs the scroll
        /// updates either way.
        /// </summary>
        public void First()
        {
            if (dataset.Rows.Count > 0)
                fCurrentRow = dataset.Rows[0];
            else
                fCurrentRow = null;
            AfterTableScroll(dataset);
        }
        /// <summary>
        /// Returns the write time of a .shp table file as an OLE Automation date, and 0 for any
        /// other table.
        /// </summary>
        public double GeoAge()
        {
            double Result;
            string fn = Filename();
            if (SysUtils.ExtractFileExt(fn).ToLower() == ".shp")
                Result = new System.IO.FileInfo(fn).LastWriteTimeUtc.ToOADate();
            else
                Result = 0;
            return Result;
        }
        /// <summary>
        /// Builds the list once and then returns it from cache, except for SQL tables, which go
        /// through the fill step on every call. Each entry is the ID column's text for that row, or
        /// the 1-based row number ("1", "2", ...) when the ID column is missing. On an exception
        /// the list is dropped, the message goes to debug output and null is returned. Null is also
        /// returned when there is no dataset.
        /// </summary>
        private List<string> GetRowIDs()
        {
            if (!IsValid())
                return null;
            else
            {
                if (fRowIDs != null && !(IsSQL))
                    return fRowIDs;
                else
                {
                    if (fRowIDs == null)
                        fRowIDs = new List<string>();
                    try
                    {
                        DataColumn fieldIndex = dataset.Columns[fIdFieldName];
                        if (fieldIndex != null)
                        {
                            int endloop = dataset.Rows.Count - 1;
                            int loop = 0;
                            // The empty-table check guards the do-while, which would otherwise
                            // read row 0 of an empty table.
                            if (!(loop > endloop))
                            {
                                endloop += 1;
                                do
                                {
                                    fRowIDs.Add(dataset.Rows[loop][fieldIndex].ToString());
                                    loop += 1;
                                }
                                while (!(loop == endloop));
                            }
                        }
                        else
                        {
                            int endloop = dataset.Rows.Count - 1;
                            int loop = 0;
                            if (!(loop > endloop))
                            {
                                endloop += 1;
                                do
                                {
                                    fRowIDs.Add(SysUtils.IntToStr(loop + 1));
                                    loop += 1;
                                }
                                while (!(loop == endloop));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        fRowIDs.Clear();
                        fRowIDs = null;
                        Debug.WriteLine(e.Message);
                    }
                    return fRowIDs;
                }
            }
        }
        /// <summary>
        /// True if this table, or any slave table below it followed recursively through fJoins, has
        /// an association.
        /// </summary>
        public bool HasAssociations()
        {
            bool Result = (fAssociations.Count > 0);
            if (!Result)
            {
                if (fJoins != null)
                {
                    foreach (TDbTableJoinInfo otherJoin in fJoins)
                    {
                        Result = otherJoin.slaveTable.HasAssociations();
                        if (!(Result))
                        {
                            continue;
                        }
                        break;
                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// A table counts as a map layer when its name ends in .shp; with goDeep, the master chain
        /// through itsJoin is searched as well.
        /// </summary>
        public bool IsMapLayer(bool goDeep = false)
        {
            bool Result = (SysUtils.ExtractFileExt(tableName).ToLower() == ".shp");
            if (goDeep && !(Result))
            {
                if (itsJoin != null)
                    Result = itsJoin.masterTable.IsMapLayer(true);
            }
            return Result;
        }
        public bool IsSlave()
        {
            return itsJoin != null;
        }
        public bool IsValid()
        {
            return dataset != null;
        }
        /// <summary>
        /// Alias is derived from the table name by TDbUtils.ConvertToFieldname for dBase, given the
        /// aliases already in use, and is also returned.
        /// </summary>
        public string MakeAlias(List<string> existingAliases)
        {
            Alias = TDbUtils.ConvertToFieldname(JalveLia.Types.TDbType.dbtDBase, tableName,
                existingAliases, false);
            return Alias;
        }
        /// <summary>
        /// Record numbers are 1-based: with 3 rows, MoveTo(3) selects Rows[2] and MoveTo(4) goes
        /// off-record. Moving to the current number does nothing, so no updates run. A number of 0
        /// or less sets RecNumber to -1 and runs UpdateAssociations.
        /// </summary>
        public void MoveTo(int aRecNumber)
        {
            if (!(aRecNumber > 0))
            {
                RecNumber = -1;
                UpdateAssociations();
            }
            else
            {
                if (RecNumber != aRecNumber)
                {
                    if (aRecNumber > dataset.Rows.Count)
                    {
                        fCurrentRow = null;
                        RecNumber = -1;
                    }
                    else
                    {
                        fCurrentRow = dataset.Rows[aRecNumber - 1];
                        RecNumber = aRecNumber;
                    }
                    AfterTableScroll(dataset);
                }
            }
        }
        /// <summary>
        /// Advances one row. Stepping past the last row, or calling this on an empty table, leaves
        /// the cursor off-record (Eof). From off-record in a non-empty table, it restarts at the
        /// first row.
        /// </summary>
        public void Next()
        {
            int lastIndex = dataset.Rows.Count;
            if (lastIndex <= 0)
            {
                fCurrentRow = null;
            }
            else
            {
                if (fCurrentRow != null)
                {
                    int idx = dataset.Rows.IndexOf(fCurrentRow);
                    idx += 1;
                    if (idx >= lastIndex)
                        fCurrentRow = null;
                    else
                        fCurrentRow = dataset.Rows[idx];
                }
                else
                {
                    // shouldn't happen
                    fCurrentRow = dataset.Rows[0];
                }
            }
            AfterTableScroll(dataset);
        }
        public bool OnRecord()
        {
            return RecNumber > -1;
        }
        public void RemoveAssociation(TDbLinkInfo anInfo)
        {
            fAssociations.Remove(anInfo);
        }
        public void RemoveDbLinkInfo(TDbLinkInfo anInfo)
        {
            fDbLinkInfos.Remove(anInfo);
        }
        /// <summary>
        /// A join that is not itsJoin is treated as one of this table's master-side joins: its
        /// master is cleared and it leaves fJoins. Otherwise its slave is cleared and this table
        /// stops being a slave.
        /// </summary>
        public void RemoveJoin(TDbTableJoinInfo aJoin)
        {
            if (!Equals(itsJoin, aJoin))
            {
                aJoin.ClearMaster();
                fJoins.Remove(aJoin);
            }
            else
            {
                aJoin.ClearSlave();
                itsJoin = null;
            }
        }
        /// <summary>
        /// Returns an empty string when off-record. Otherwise it returns the current row's ID
        /// column text, or the record number as text when there is no ID column and
        /// useRecNumberAsDefault is set.
        /// </summary>
        public string RowName(bool useRecNumberAsDefault)
        {
            string Result;
            if (!(RecNumber > -1))
                Result = "";
            else
            {
                DataColumn fdef = null;
                if (fIdFieldName.Length > 0)
                    fdef = dataset.Columns[fIdFieldName];
                if (fdef == null)
                    Result = !(useRecNumberAsDefault) ? "" : SysUtils.IntToStr(RecNumber);
                else
                    Result = fCurrentRow[fdef].ToString();
            }
            return Result;
        }
        /// <summary>
        /// Writes a fixed sequence that a loader must read in the same order: the table name
        /// (prefixed "sql::" with the SQL text when there is one), alias, display name, two false
        /// flags, the ints 0 and 3, ID field name, hint, link and a final 0. fDirty is cleared
        /// directly, so no change is reported. The optional ini section receives the name fields
        /// under named keys.
        /// </summary>
        public void SaveToStream(Stream stream, JalveLia.IniFiles.TLannenoMemIniFileSection iniSection)
        {
            if ((string.Equals(fSqlText, null) ? 0 : fSqlText.Length) > 0)
                StreamExtensions.WriteString(stream, "sql::" + tableName + "::" + fSqlText);
            else
                StreamExtensions.WriteString(stream, tableName);
            StreamExtensions.WriteString(stream, Alias);
            StreamExtensions.WriteString(stream, fDisplayName);
            StreamExtensions.WriteBool(stream, false);
            StreamExtensions.WriteBool(stream, false);
            StreamExtensions.WriteInt(stream, 0);
            StreamExtensions.WriteInt(stream, 3);
            StreamExtensions.WriteString(stream, fIdFieldName);
            StreamExtensions.WriteString(stream, fHint);
            StreamExtensions.WriteString(stream, fLink);
            StreamExtensions.WriteInt(stream, 0);
            fDirty = false;
            if (iniSection != null)
            {
                if ((string.Equals(fSqlText, null) ? 0 : fSqlText.Length) > 0)
                    iniSection.WriteString(
                        "TableName", "sql::" + tableName + "::" + fSqlText);
                else
                    iniSection.WriteString(
                        "TableName", tableName);
                iniSection.WriteString(
                    "Alias", Alias);
                iniSection.WriteString(
                    "DisplayName", fDisplayName);
                iniSection.WriteString(
                    "IdFieldName", fIdFieldName);
                iniSection.WriteString(
                    "Hint", fHint);
                iniSection.WriteString(
                    "Link", fLink);
            }
        }
        private void SetCurrentRow(DataRow aRow)
        {
            fCurrentRow = aRow;
            AfterTableScroll(dataset);
        }
        /// <summary>
        /// Only setting true reports to DSession.TrackChange, so clearing the flag never raises a
        /// change notice.
        /// </summary>
        private void SetDirty(bool dirtiness)
        {
            fDirty = dirtiness;
            if (fDirty)
                DSession.TrackChange(NW_ChangeType.changed_dblink, null);
        }
        public bool GetDirty()
        {
            return fDirty;
        }
        /// <summary>
        /// Changing the hint, link or ID field name marks the table dirty, which reports a change.
        /// </summary>
        private void SetHint(string aHint)
        {
            fHint = aHint;
            Dirty = true;
        }
        private void SetHyperLink(string aLink)
        {
            fLink = aLink;
            Dirty = true;
        }
        private void SetIdFieldName(string aFieldName)
        {
            fIdFieldName = aFieldName;
            Dirty = true;
        }
        /// <summary>
        /// Finds the first slave row whose slaveFieldName text matches, by SysUtils.SameText, the
        /// master's current value in masterFieldName. The slave goes off-record when the master is
        /// off-record, the master key is null, the column is missing or no row matches. Scroll
        /// updates run only if RecNumber changed, which stops the cascade where nothing moved.
        /// </summary>
        public void SyncWithMaster()
        {
            if (itsJoin != null)
            {
                int oldRecNumber = RecNumber;
                DataColumn masterFieldIndex = itsJoin.masterTable.dataset.Columns[
                    itsJoin.masterFieldName];
                if (masterFieldIndex != null)
                {
                    if (itsJoin.masterTable.RecNumber != -1 &&
                        !itsJoin.masterTable.CurrentRow.IsNull(masterFieldIndex))
                    {
                        fCurrentRow = null;
                        string masterFieldValue = itsJoin.masterTable.CurrentRow[
                            masterFieldIndex].ToString();
                        foreach (DataRow row in dataset.Rows)
                        {
                            if (!(SysUtils.SameText(row[itsJoin.slaveFieldName
                                ].ToString(), masterFieldValue)))
                                continue;
                            fCurrentRow = row;
                            break;
                        }
                        if (fCurrentRow == null)
                            RecNumber = -1;
                        else
                            RecNumber = dataset.Rows.IndexOf(fCurrentRow) + 1;
                    }
                    else
                        RecNumber = -1;
                }
                else
                {
                    RecNumber = -1;
                }
                if (!(RecNumber == oldRecNumber))
                    AfterTableScroll(dataset);
            }
        }
        /// <summary>
        /// Associations receive the new values first, then each slave re-syncs; a slave whose
        /// record changes runs its own scroll updates, carrying the chain on to its slaves.
        /// </summary>
        private void UpdateAssociations()
        {
            if (fAssociations != null)
            {
                foreach (TDbLinkInfo anInfo in fAssociations)
                    anInfo.ApplyValue();
            }
            if (fJoins != null)
            {
                foreach (TDbTableJoinInfo aJoin in fJoins)
                    aJoin.slaveTable.SyncWithMaster();
            }
        }
        /// <summary>
        /// Lets each link info refresh its field after the data is opened or copied.
        /// </summary>
        private void UpdateFields()
        {
            if (fDbLinkInfos != null)
            {
                foreach (TDbLinkInfo anInfo in fDbLinkInfos)
                    anInfo.UpdateField();
            }
        }

    }
    #endregion
}
