// Stand-in for ArcObjects (ESRI.ArcGIS.Geoprocessing): the one tool the plug-in runs, CopyRaster,
// copies a .rst/.rdc pair. Not the real library.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessor2
    {
        bool OverwriteOutput { get; set; }
        bool AddOutputsToMap { get; set; }
        void SetEnvironmentValue(string environmentName, object Value);
        void Execute(string Name, IVariantArray ValueArray, object trackCancel);
        string GetMessages(ref object severity);
    }

    public class GeoProcessorClass : IGeoProcessor2
    {
        private readonly Dictionary<string, object> environment = new Dictionary<string, object>();
        private string messages = "";

        public bool OverwriteOutput { get; set; }
        public bool AddOutputsToMap { get; set; }

        public void SetEnvironmentValue(string environmentName, object Value) { environment[environmentName] = Value; }

        // CopyRaster's first two parameters: the input .rst and the output raster's path without extension.
        public void Execute(string Name, IVariantArray ValueArray, object trackCancel)
        {
            VarArrayClass values = (VarArrayClass)ValueArray;
            messages = "Executing: " + Name + " " + string.Join(" ", values);
            if (Name != "CopyRaster") throw new COMException("Tool not found: " + Name);
            string source = (string)values[0], target = (string)values[1];
            File.Copy(source, target + ".rst", OverwriteOutput);
            File.Copy(Path.ChangeExtension(source, ".rdc"), target + ".rdc", OverwriteOutput);
        }

        public string GetMessages(ref object severity) { return messages; }
    }
}
