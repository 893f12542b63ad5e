// Stand-in for ArcObjects (ESRI.ArcGIS.Geodatabase, ESRI.ArcGIS.Geometry): workspaces, datasets and
// an in-memory table. Only what the plug-in calls. Not the real library.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public interface IEnvelope
    {
        double XMin { get; }
        double XMax { get; }
        double YMin { get; }
        double YMax { get; }
    }

    public class EnvelopeClass : IEnvelope
    {
        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
    }
}

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDatasetType { esriDTRasterDataset }

    public interface IWorkspaceName { }

    public interface IWorkspace
    {
        IEnumDataset get_Datasets(esriDatasetType datasetType);
        IEnumDatasetName get_DatasetNames(esriDatasetType datasetType);
    }

    public interface IWorkspaceFactory
    {
        bool IsWorkspace(string fileName);
        IWorkspaceName Create(string parentDirectory, string Name, object ConnectionProperties, int hWnd);
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    public interface IWorkspaceFactory2 : IWorkspaceFactory { }

    public interface IDataset
    {
        string Name { get; }
        void Delete();
    }

    public interface IDatasetName
    {
        string Name { get; }
    }

    public interface IEnumDataset
    {
        IDataset Next();
    }

    public interface IEnumDatasetName
    {
        IDatasetName Next();
    }

    public class EnumDatasetClass : ObjectEnumerator<IDataset>, IEnumDataset, IEnumDatasetName
    {
        public EnumDatasetClass(List<IDataset> datasets) : base(datasets) { }

        IDatasetName IEnumDatasetName.Next() { return (IDatasetName)Next(); }
    }

    public interface ISaveAs
    {
        bool CanSaveAs(string format);
        IDataset SaveAs(string Name, IWorkspace workspace, string format);
    }

    public enum esriFieldType { esriFieldTypeInteger, esriFieldTypeString }

    public interface IField
    {
        string Name { get; }
        esriFieldType Type { get; }
        bool Editable { get; }
    }

    public interface IFieldEdit
    {
        string Name { set; }
        esriFieldType Type { set; }
        bool Editable { set; }
    }

    public class FieldClass : IField, IFieldEdit
    {
        public string Name { get; set; }
        public esriFieldType Type { get; set; }
        public bool Editable { get; set; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int Index);
    }

    public interface IRow
    {
        int OID { get; }
        object get_Value(int Index);
        void set_Value(int Index, object Value);
        void Store();
    }

    public interface ICursor
    {
        IRow NextRow();
    }

    public interface ITable
    {
        IFields Fields { get; }
        int FindField(string Name);
        void AddField(IField Field);
        void DeleteField(IField Field);
        int RowCount(object QueryFilter);
        IRow GetRow(int OID);
        ICursor Search(object QueryFilter, bool Recycling);
    }

    // A table held in memory: its rows are the stored rows, so Store has nothing left to write.
    public class TableClass : ITable, IFields
    {
        private readonly List<IField> fields = new List<IField>();
        private readonly List<RowClass> rows = new List<RowClass>();

        public IFields Fields { get { return this; } }

        public int FieldCount { get { return fields.Count; } }

        public IField get_Field(int Index) { return fields[Index]; }

        public int FindField(string Name)
        {
            return fields.FindIndex(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void AddField(IField Field)
        {
            fields.Add(Field);
            foreach (RowClass row in rows) row.Values.Add(null);
        }

        public void DeleteField(IField Field)
        {
            int index = fields.IndexOf(Field);
            fields.RemoveAt(index);
            foreach (RowClass row in rows) row.Values.RemoveAt(index);
        }

        public void AddRow(params object[] values) { rows.Add(new RowClass(rows.Count, values)); }

        /// <summary>
        /// The query filter is ignored, so every row is counted; ArcObjects counts only the rows
        /// the filter selects.
        /// </summary>
        public int RowCount(object QueryFilter) { return rows.Count; }

        public IRow GetRow(int OID) { return rows.Find(r => r.OID == OID); }

        /// <summary>
        /// Filter and recycling flag are ignored: the cursor walks all rows, each its own object,
        /// where a recycling cursor in ArcObjects reuses one row object.
        /// </summary>
        public ICursor Search(object QueryFilter, bool Recycling) { return new CursorClass(rows); }

        private class RowClass : IRow
        {
            public readonly List<object> Values;

            public RowClass(int oid, object[] values) { OID = oid; Values = new List<object>(values); }

            public int OID { get; }

            public object get_Value(int Index) { return Values[Index]; }

            public void set_Value(int Index, object Value) { Values[Index] = Value; }

            public void Store() { }
        }

        private class CursorClass : ObjectEnumerator<RowClass>, ICursor
        {
            public CursorClass(List<RowClass> rows) : base(rows) { }

            public IRow NextRow() { return Next(); }
        }
    }
}
