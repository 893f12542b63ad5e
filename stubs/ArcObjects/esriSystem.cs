// Stand-in for ArcObjects (ESRI.ArcGIS.esriSystem): only what the plug-in calls. Not the real library.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriExtensionState { esriESEnabled = 1, esriESDisabled = 2, esriESUnavailable = 3 }

    public interface IExtension
    {
        string Name { get; }
        void Startup(ref object initializationData);
        void Shutdown();
    }

    public interface IExtensionConfig
    {
        string ProductName { get; }
        string Description { get; }
        esriExtensionState State { get; set; }
    }

    public enum esriLicenseProductCode
    {
        esriLicenseProductCodeBasic = 40, esriLicenseProductCodeStandard = 50, esriLicenseProductCodeAdvanced = 60
    }

    public interface IAoInitialize
    {
        esriLicenseProductCode InitializedProduct();
    }

    // The licence server: none answers here, so no desktop product is ever initialized.
    public class AoInitializeClass : IAoInitialize
    {
        public esriLicenseProductCode InitializedProduct()
        {
            // Gives 0, which is no product code, where ArcObjects returns the product it was
            // initialized with.
            return 0;
        }
    }

    // Hands out the objects of a list one by one, then null.
    public class ObjectEnumerator<T> where T : class
    {
        private readonly IList<T> objects;
        private int next;

        public ObjectEnumerator(IList<T> objects) { this.objects = objects; }

        public void Reset() { next = 0; }

        public T Next() { return next < objects.Count ? objects[next++] : null; }
    }

    public interface IObjectFactory
    {
        object Create(string progID);
    }

    public interface IVariantArray
    {
        void Add(object element);
    }

    public class VarArrayClass : List<object>, IVariantArray { }

    public class UID
    {
        public object Value { get; set; }
    }

    public interface IClassify
    {
        object ClassBreaks { get; }
        UID ClassID { get; }
    }

    public interface IClassifyMinMax2
    {
        void ClassifyMinMax(double min, double max, ref int numClasses);
    }

    // Breaks the range [min, max] into classes of equal width.
    public class EqualIntervalClass : IClassify, IClassifyMinMax2
    {
        private double[] breaks = new double[0];

        public object ClassBreaks { get { return breaks; } }

        /// <summary>
        /// The GUID is the one .NET gives this stub type, not the CLSID of the ArcObjects
        /// EqualInterval class.
        /// </summary>
        public UID ClassID { get { return new UID { Value = typeof(EqualIntervalClass).GUID.ToString("B") }; } }

        public void ClassifyMinMax(double min, double max, ref int numClasses)
        {
            breaks = new double[numClasses + 1];
            for (int i = 0; i <= numClasses; i++) breaks[i] = min + (max - min) * i / numClasses;
        }
    }
}
