using System;
using System.Data;
using System.Drawing;
using System.IO;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A boss node's link to a data column, with an optional data-quality column and the legend
    /// colours and breaks used to colour the node. Moving the linked table to a row applies that
    /// row's value to the node.
    /// </summary>
    public class TDbLinkInfo
    {
        private readonly DBossNode fOwner;
        private TDbTableInfo fTable;
        private DataColumn fField;

        public TDbLinkInfo(DBossNode anOwner)
        {
            fOwner = anOwner;
            fieldname = "";
            dataQualityFieldname = "";
        }

        public double[] breaks { get; set; }
        public Color[] colors { get; set; }
        public DataColumn dataQualityField { get; set; }
        public string dataQualityFieldname { get; set; }
        public TDbTableInfo dataQualityTable { get; set; }
        public string fieldname { get; set; }

        public DataColumn field
        {
            get { return fField; }
            set
            {
                fField = value;
                if (value != null)
                    fieldname = value.ColumnName;
            }
        }

        /// <summary>
        /// Linking to a table makes its row moves apply values to the node.
        /// </summary>
        public TDbTableInfo table
        {
            get { return fTable; }
            set
            {
                fTable?.RemoveAssociation(this);
                fTable?.RemoveDbLinkInfo(this);
                fTable = value;
                fTable?.AddAssociation(this);
                fTable?.AddDbLinkInfo(this);
                UpdateField();
            }
        }

        /// <summary>
        /// Gives a variable the value of the linked field in the current row, with the quality in
        /// the data-quality field when there is one. Off record, or on an empty cell, the value is
        /// cleared.
        /// </summary>
        public void ApplyValue()
        {
            if (!(fOwner is DVarNode aVar) || fTable == null || fField == null)
                return;
            if (!fTable.OnRecord() || fTable.CurrentRow == null || fTable.CurrentRow.IsNull(fField))
            {
                aVar.ClearValue();
                return;
            }
            object cell = fTable.CurrentRow[fField];
            DChoiceItem item = cell is string s
                ? new DChoiceItem(s, "", "", false, NW_ArgumentOperators.EQ, false)
                : new DChoiceItem(Convert.ToDouble(cell), "", "", NW_ArgumentOperators.EQ);
            if (dataQualityTable != null && dataQualityField != null && dataQualityTable.OnRecord()
                && dataQualityTable.CurrentRow != null && !dataQualityTable.CurrentRow.IsNull(dataQualityField))
                item.DataQuality = Convert.ToDouble(dataQualityTable.CurrentRow[dataQualityField]);
            aVar.SetValue(item);
        }

        /// <summary>
        /// Finds the linked columns by name in the linked tables.
        /// </summary>
        public void UpdateField()
        {
            if (fTable?.dataset != null && fieldname.Length > 0)
                fField = fTable.dataset.Columns[fieldname];
            if (dataQualityTable?.dataset != null && dataQualityFieldname.Length > 0)
                dataQualityField = dataQualityTable.dataset.Columns[dataQualityFieldname];
        }

        /// <summary>
        /// Layout: field name, data-quality field name, colour count and colours (ARGB), break
        /// count and breaks, version 0.
        /// </summary>
        public void WriteBin(Stream stream)
        {
            if (dataQualityField != null)
                dataQualityFieldname = dataQualityField.ColumnName;
            stream.WriteString(fieldname);
            stream.WriteString(dataQualityFieldname);
            stream.WriteInt(colors?.Length ?? 0);
            foreach (Color c in colors ?? Array.Empty<Color>())
                stream.WriteInt(c.ToArgb());
            stream.WriteInt(breaks?.Length ?? 0);
            foreach (double b in breaks ?? Array.Empty<double>())
                stream.WriteDouble(b);
            stream.WriteInt(0);
        }

        public void ReadBin(Stream stream)
        {
            fieldname = stream.ReadString();
            dataQualityFieldname = stream.ReadString();
            int n = stream.ReadInt();
            colors = n > 0 ? new Color[n] : null;
            for (int i = 0; i < n; i++)
                colors[i] = Color.FromArgb(stream.ReadInt());
            n = stream.ReadInt();
            breaks = n > 0 ? new double[n] : null;
            for (int i = 0; i < n; i++)
                breaks[i] = stream.ReadDouble();
            stream.ReadVersion(0, "TDbLinkInfo.ReadBin (\"" + fieldname + "\")");
            UpdateField();
        }
    }
}
