// Stand-in for ArcObjects (ESRI.ArcGIS.ArcMapUI, ESRI.ArcGIS.Carto): documents, maps, raster layers
// and renderers, holding what is set and added. Only what the plug-in calls. Not the real library.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxDocument
    {
        IMap FocusMap { get; }
        void UpdateContents();
    }

    public class MxDocumentClass : IMxDocument
    {
        public IMap FocusMap { get; } = new MapClass();

        /// <summary>
        /// Does nothing in this stub; in ArcMap, UpdateContents refreshes the table of contents.
        /// </summary>
        public void UpdateContents() { }
    }
}

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer { }

    public interface IMap
    {
        int LayerCount { get; }
        ILayer get_Layer(int index);
        void AddLayer(ILayer layer);
        void DeleteLayer(ILayer layer);
    }

    public interface IActiveView
    {
        IScreenDisplay ScreenDisplay { get; }
        void Refresh();
    }

    public interface IMapCache
    {
        bool AutoCacheActive { get; set; }
        void EmptyCache();
    }

    public class MapClass : IMap, IActiveView, IMapCache
    {
        private readonly List<ILayer> layers = new List<ILayer>();

        public int LayerCount { get { return layers.Count; } }

        public ILayer get_Layer(int index) { return layers[index]; }

        public void AddLayer(ILayer layer) { layers.Add(layer); }

        public void DeleteLayer(ILayer layer) { layers.Remove(layer); }

        public IScreenDisplay ScreenDisplay { get; } = new ScreenDisplayClass();

        /// <summary>
        /// Draws nothing here, unlike ArcObjects, where Refresh redraws the whole view.
        /// </summary>
        public void Refresh() { }

        public bool AutoCacheActive { get; set; } = true;

        /// <summary>
        /// Does nothing here; in ArcObjects, EmptyCache clears the map's display caches.
        /// </summary>
        public void EmptyCache() { }
    }

    public interface IDataLayer2
    {
        void Disconnect();
    }

    public interface IRasterLayer : ILayer
    {
        string FilePath { get; }
        bool Cached { get; set; }
        IRaster Raster { get; }
        IRasterRenderer Renderer { get; set; }
        void CreateFromDataset(IRasterDataset rasterDataset);
    }

    [ProgId("esriCarto.RasterLayer")]
    public class RasterLayerClass : IRasterLayer, IDataLayer2
    {
        public string FilePath { get; private set; }
        public bool Cached { get; set; }
        public IRaster Raster { get; private set; }
        public IRasterRenderer Renderer { get; set; }

        public void CreateFromDataset(IRasterDataset rasterDataset)
        {
            FilePath = ((RasterDatasetClass)rasterDataset).FilePath;
            Raster = rasterDataset.CreateDefaultRaster();
        }

        public void Disconnect() { Raster = null; }
    }

    public interface IRasterRenderer
    {
        IRaster Raster { get; set; }
        void Update();
    }

    public class RasterRendererClass : IRasterRenderer
    {
        public IRaster Raster { get; set; }

        public void Update() { }
    }

    public interface IRasterUniqueValueRenderer
    {
        int HeadingCount { get; set; }
        string Field { get; set; }
        void set_ClassCount(int heading, int count);
        void AddValue(int heading, int classIndex, object value);
        void set_Label(int heading, int classIndex, string label);
        void set_Symbol(int heading, int classIndex, ISymbol symbol);
    }

    public class RasterUniqueValueRendererClass : RasterRendererClass, IRasterUniqueValueRenderer
    {
        public readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        public readonly Dictionary<int, string> Labels = new Dictionary<int, string>();
        public readonly Dictionary<int, ISymbol> Symbols = new Dictionary<int, ISymbol>();

        public int HeadingCount { get; set; }
        public string Field { get; set; }
        public int ClassCount { get; private set; }

        /// <summary>
        /// The heading argument is ignored, and each class keeps one value, one label and one
        /// symbol. ArcObjects keeps them per heading, and there AddValue may give one class several
        /// values.
        /// </summary>
        public void set_ClassCount(int heading, int count) { ClassCount = count; }

        public void AddValue(int heading, int classIndex, object value) { Values[classIndex] = value; }

        public void set_Label(int heading, int classIndex, string label) { Labels[classIndex] = label; }

        public void set_Symbol(int heading, int classIndex, ISymbol symbol) { Symbols[classIndex] = symbol; }
    }

    public enum esriRasterStretchTypesEnum { esriRasterStretch_StandardDeviations }

    public interface IRasterStretch
    {
        esriRasterStretchTypesEnum StretchType { get; set; }
        double StandardDeviationsParam { get; set; }
    }

    public interface IRasterStretchColorRampRenderer
    {
        int BandIndex { get; set; }
        IColorRamp ColorRamp { get; set; }
    }

    public class RasterStretchColorRampRendererClass : RasterRendererClass, IRasterStretchColorRampRenderer, IRasterStretch
    {
        public int BandIndex { get; set; }
        public IColorRamp ColorRamp { get; set; }
        public esriRasterStretchTypesEnum StretchType { get; set; }
        public double StandardDeviationsParam { get; set; }
    }

    public interface IRasterClassifyColorRampRenderer
    {
        int ClassCount { get; set; }
        void set_Symbol(int classIndex, ISymbol symbol);
    }

    public interface IRasterClassifyUIProperties
    {
        UID ClassificationMethod { get; set; }
    }

    public class RasterClassifyColorRampRendererClass : RasterRendererClass, IRasterClassifyColorRampRenderer, IRasterClassifyUIProperties
    {
        public readonly Dictionary<int, ISymbol> Symbols = new Dictionary<int, ISymbol>();

        public int ClassCount { get; set; }
        public UID ClassificationMethod { get; set; }

        public void set_Symbol(int classIndex, ISymbol symbol) { Symbols[classIndex] = symbol; }
    }
}
