// Stand-in for ArcObjects (ESRI.ArcGIS.Display): colours, symbols and colour ramps, holding what is
// set. Only what the plug-in calls. Not the real library.
namespace ESRI.ArcGIS.Display
{
    public interface IColor { }

    public interface IRgbColor : IColor
    {
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }

    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    public interface ISymbol { }

    public interface ISimpleFillSymbol : ISymbol
    {
        IColor Color { get; set; }
    }

    public class SimpleFillSymbolClass : ISimpleFillSymbol
    {
        public IColor Color { get; set; }
    }

    public interface IColorRamp
    {
        int Size { get; set; }
        void CreateRamp(out bool ok);
    }

    public interface IRandomColorRamp : IColorRamp
    {
        int Seed { get; set; }
    }

    public interface IAlgorithmicColorRamp : IColorRamp
    {
        IColor FromColor { get; set; }
        IColor ToColor { get; set; }
    }

    // A ramp can be made of one colour or more.
    public class RandomColorRampClass : IRandomColorRamp
    {
        public int Size { get; set; }
        public int Seed { get; set; }

        /// <summary>
        /// Only sets ok from Size; unlike ArcObjects, this stub makes no colours.
        /// </summary>
        public void CreateRamp(out bool ok) { ok = Size > 0; }
    }

    public class AlgorithmicColorRampClass : IAlgorithmicColorRamp
    {
        public int Size { get; set; }
        public IColor FromColor { get; set; }
        public IColor ToColor { get; set; }

        public void CreateRamp(out bool ok) { ok = Size > 0 && FromColor != null && ToColor != null; }
    }

    public interface IScreenDisplay
    {
        void RemoveAllCaches();
    }

    public class ScreenDisplayClass : IScreenDisplay
    {
        /// <summary>
        /// Does nothing in this stub; ArcObjects clears the display's caches here.
        /// </summary>
        public void RemoveAllCaches() { }
    }
}
