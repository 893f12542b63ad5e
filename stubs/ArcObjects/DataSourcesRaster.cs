// Stand-in for ArcObjects (ESRI.ArcGIS.DataSourcesRaster, ESRI.ArcGIS.DataSourcesGDB): rasters are
// .rst/.rdc pairs in a folder; a file geodatabase is a folder "*.gdb" holding a file "gdb" and its
// rasters as pairs. Only what the plug-in calls. Not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public enum rstPixelType
    {
        PT_U1, PT_U2, PT_U4, PT_UCHAR, PT_CHAR, PT_USHORT, PT_SHORT, PT_ULONG, PT_LONG, PT_FLOAT, PT_DOUBLE, PT_COMPLEX, PT_DCOMPLEX
    }

    public interface IRasterWorkspace
    {
        IRasterDataset OpenRasterDataset(string Name);
    }

    public interface IRasterDataset
    {
        IRaster CreateDefaultRaster();
    }

    public interface IRaster { }

    public interface IRaster2 : IRaster
    {
        ITable AttributeTable { get; }
        IRasterColormap Colormap { get; set; }
        IRasterDataset RasterDataset { get; }
    }

    public interface IRasterProps
    {
        rstPixelType PixelType { get; }
        IEnvelope Extent { get; }
        bool IsInteger { get; }
    }

    public interface IRasterBandCollection
    {
        IRasterBand Item(int Index);
    }

    public interface IRasterBand
    {
        IRasterStatistics Statistics { get; }
        ITable AttributeTable { get; }
        IRasterColormap Colormap { get; }
    }

    public interface IRasterStatistics
    {
        double Minimum { get; }
        double Maximum { get; }
        void Recalculate();
    }

    public interface IRasterDatasetEdit3
    {
        void AlterColormap(IRasterColormap Colormap);
        void DeleteColormap();
    }

    public interface IRasterColormap
    {
        double[] RedValues { get; set; }
        double[] GreenValues { get; set; }
        double[] BlueValues { get; set; }
    }

    public class RasterColormapClass : IRasterColormap
    {
        public double[] RedValues { get; set; }
        public double[] GreenValues { get; set; }
        public double[] BlueValues { get; set; }
    }

    public class RasterWorkspaceFactoryClass : IWorkspaceFactory2
    {
        public virtual bool IsWorkspace(string fileName) { return Directory.Exists(fileName); }

        public virtual IWorkspaceName Create(string parentDirectory, string Name, object ConnectionProperties, int hWnd)
        {
            return new RasterWorkspaceClass(Directory.CreateDirectory(Path.Combine(parentDirectory, Name)).FullName);
        }

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (!IsWorkspace(fileName)) throw new COMException("Not a workspace: " + fileName);
            return new RasterWorkspaceClass(fileName);
        }
    }

    // A folder of rasters; its datasets are the .rst/.rdc pairs in it.
    public class RasterWorkspaceClass : IWorkspace, IRasterWorkspace, IWorkspaceName
    {
        public RasterWorkspaceClass(string pathName) { PathName = pathName; }

        public string PathName { get; }

        public IRasterDataset OpenRasterDataset(string Name) { return new RasterDatasetClass(Path.Combine(PathName, Name)); }

        public IEnumDataset get_Datasets(esriDatasetType datasetType)
        {
            // The stub ignores datasetType and lists only .rst files. ArcObjects returns the
            // datasets of the requested type in every raster format it reads.
            return new EnumDatasetClass(Directory.GetFiles(PathName, "*.rst").Select(f => (IDataset)new RasterDatasetClass(f)).ToList());
        }

        public IEnumDatasetName get_DatasetNames(esriDatasetType datasetType) { return (IEnumDatasetName)get_Datasets(datasetType); }
    }

    // A raster dataset and its one band: cells from the .rst (byte, 16-bit integer or 32-bit float,
    // little-endian, row by row), the rest from the "key        : value" lines of the .rdc.
    public class RasterDatasetClass : IRasterDataset, IRasterBand, IDataset, IDatasetName, ISaveAs, IRasterDatasetEdit3
    {
        private static readonly string[] HeaderKeys = { "data type", "columns", "rows", "min. X", "max. X", "min. Y", "max. Y" };
        private readonly Dictionary<string, string> header = new Dictionary<string, string>();
        private readonly Dictionary<string, string> legend = new Dictionary<string, string>();
        private readonly double[] cells;
        private RasterStatisticsClass statistics;
        private TableClass attributeTable;

        public RasterDatasetClass(string fileName)
        {
            FilePath = WithoutRstExtension(fileName);
            foreach (string line in File.ReadAllLines(FilePath + ".rdc"))
            {
                if (line.Length < 14) continue;
                string key = line.Substring(0, 14).Trim(' ', ':'), value = line.Substring(14).Trim();
                if (key.StartsWith("code")) legend[key.Substring(4).Trim()] = value;
                else header[key] = value;
            }
            byte[] bytes = File.ReadAllBytes(FilePath + ".rst");
            switch (PixelType)
            {
                case rstPixelType.PT_UCHAR: cells = bytes.Select(b => (double)b).ToArray(); break;
                case rstPixelType.PT_SHORT: cells = Enumerable.Range(0, bytes.Length / 2).Select(i => (double)BitConverter.ToInt16(bytes, 2 * i)).ToArray(); break;
                default: cells = Enumerable.Range(0, bytes.Length / 4).Select(i => (double)BitConverter.ToSingle(bytes, 4 * i)).ToArray(); break;
            }
        }

        /// <summary>The path of the pair without its extension.</summary>
        public string FilePath { get; }

        public string Name { get { return Path.GetFileName(FilePath); } }

        public rstPixelType PixelType
        {
            get
            {
                switch (header["data type"].ToLowerInvariant())
                {
                    case "byte": return rstPixelType.PT_UCHAR;
                    case "integer": return rstPixelType.PT_SHORT;
                    case "real": return rstPixelType.PT_FLOAT;
                    default: throw new COMException("Unknown data type: " + header["data type"]);
                }
            }
        }

        public IEnvelope Extent
        {
            get { return new EnvelopeClass { XMin = Number("min. X"), XMax = Number("max. X"), YMin = Number("min. Y"), YMax = Number("max. Y") }; }
        }

        private double Number(string key) { return double.Parse(header[key], CultureInfo.InvariantCulture); }

        public IRaster CreateDefaultRaster() { return new RasterClass(this); }

        public IRasterStatistics Statistics { get { return statistics ?? (statistics = new RasterStatisticsClass(cells)); } }

        // Integer rasters: one row per cell value with its count, and its class name when the .rdc has a legend.
        public ITable AttributeTable
        {
            get
            {
                // The table built here has no ObjectID field, unlike ArcGIS value attribute
                // tables, which hold one. Float rasters give null here and in ArcGIS alike.
                if (PixelType == rstPixelType.PT_FLOAT || attributeTable != null) return attributeTable;
                attributeTable = new TableClass();
                attributeTable.AddField(new FieldClass { Name = "Value", Type = esriFieldType.esriFieldTypeInteger, Editable = true });
                attributeTable.AddField(new FieldClass { Name = "Count", Type = esriFieldType.esriFieldTypeInteger, Editable = true });
                if (legend.Count > 0)
                    attributeTable.AddField(new FieldClass { Name = "Class_Name", Type = esriFieldType.esriFieldTypeString, Editable = true });
                foreach (IGrouping<int, double> cellsOfValue in cells.GroupBy(c => (int)c).OrderBy(g => g.Key))
                {
                    string className;
                    legend.TryGetValue(cellsOfValue.Key.ToString(), out className);
                    if (legend.Count > 0) attributeTable.AddRow(cellsOfValue.Key, cellsOfValue.Count(), className ?? "");
                    else attributeTable.AddRow(cellsOfValue.Key, cellsOfValue.Count());
                }
                return attributeTable;
            }
        }

        public IRasterColormap Colormap { get; set; }

        /// <summary>
        /// The colormap is kept only in memory: it is not written to the .rdc, and SaveAs does not
        /// copy it. ArcObjects' AlterColormap and DeleteColormap change the stored dataset.
        /// </summary>
        public void AlterColormap(IRasterColormap Colormap) { this.Colormap = Colormap; }

        public void DeleteColormap() { Colormap = null; }

        public void Delete()
        {
            File.Delete(FilePath + ".rst");
            File.Delete(FilePath + ".rdc");
        }

        /// <summary>
        /// Only "RST" can be saved in this stub. ArcObjects' ISaveAs accepts many formats, such as
        /// "TIFF", "GRID" and "IMAGINE Image".
        /// </summary>
        public bool CanSaveAs(string format) { return format == "RST"; }

        // Writes the cells and an .rdc of the header, the cells' minimum and maximum and the legend.
        public IDataset SaveAs(string Name, IWorkspace workspace, string format)
        {
            if (!CanSaveAs(format)) throw new COMException("Cannot save as " + format);
            string target = WithoutRstExtension(Path.Combine(((RasterWorkspaceClass)workspace).PathName, Name));
            File.Copy(FilePath + ".rst", target + ".rst", true);
            List<string> lines = HeaderKeys.Select(key => RdcLine(key, header[key])).ToList();
            lines.Add(RdcLine("min. value", cells.Min()));
            lines.Add(RdcLine("max. value", cells.Max()));
            lines.Add(RdcLine("legend cats", legend.Count));
            lines.AddRange(legend.Select(code => RdcLine("code" + code.Key.PadLeft(7), code.Value)));
            File.WriteAllLines(target + ".rdc", lines);
            return new RasterDatasetClass(target);
        }

        private static string WithoutRstExtension(string fileName)
        {
            return fileName.EndsWith(".rst", StringComparison.OrdinalIgnoreCase) ? fileName.Substring(0, fileName.Length - 4) : fileName;
        }

        private static string RdcLine(string key, object value)
        {
            return key.PadRight(12) + ": " + Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    // The raster of a dataset: its properties and its band, the dataset itself.
    public class RasterClass : IRaster2, IRasterProps, IRasterBandCollection
    {
        private readonly RasterDatasetClass dataset;

        public RasterClass(RasterDatasetClass dataset) { this.dataset = dataset; }

        public rstPixelType PixelType { get { return dataset.PixelType; } }

        public IEnvelope Extent { get { return dataset.Extent; } }

        public bool IsInteger { get { return PixelType != rstPixelType.PT_FLOAT; } }

        /// <summary>
        /// Index is ignored, so every index gives the one band. ArcObjects gives the band at that
        /// index.
        /// </summary>
        public IRasterBand Item(int Index) { return dataset; }

        public ITable AttributeTable { get { return dataset.AttributeTable; } }

        public IRasterColormap Colormap { get { return dataset.Colormap; } set { dataset.Colormap = value; } }

        public IRasterDataset RasterDataset { get { return dataset; } }
    }

    public class RasterStatisticsClass : IRasterStatistics
    {
        private readonly double[] cells;

        public RasterStatisticsClass(double[] cells) { this.cells = cells; }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public void Recalculate()
        {
            Minimum = cells.Min();
            Maximum = cells.Max();
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public class FileGDBWorkspaceFactoryClass : RasterWorkspaceFactoryClass
    {
        public override bool IsWorkspace(string fileName) { return File.Exists(Path.Combine(fileName, "gdb")); }

        public override IWorkspaceName Create(string parentDirectory, string Name, object ConnectionProperties, int hWnd)
        {
            IWorkspaceName workspaceName = base.Create(parentDirectory, Name, ConnectionProperties, hWnd);
            File.WriteAllText(Path.Combine(parentDirectory, Name, "gdb"), "");
            return workspaceName;
        }
    }

    // A personal geodatabase, kept here as a file geodatabase is.
    public class AccessWorkspaceFactoryClass : FileGDBWorkspaceFactoryClass { }
}
