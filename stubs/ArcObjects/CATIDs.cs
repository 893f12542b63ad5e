// Stand-in for ArcObjects (ESRI.ArcGIS.ADF.CATIDs) and for the registration tool that runs a
// component's register functions. Not the real library: the category ids are the stand-in's own.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ESRI.ArcGIS.ADF.CATIDs
{
    // Writes and removes "<class key>\Implemented Categories\{category}" under HKEY_CLASSES_ROOT;
    // the category id is the GUID of the category's class.
    public abstract class ComponentCategory<T>
    {
        private const string ClassesRoot = "HKEY_CLASSES_ROOT\\";

        public static string CATID { get { return typeof(T).GUID.ToString("B").ToUpperInvariant(); } }

        private static string KeyOf(string regKey)
        {
            return regKey.Substring(ClassesRoot.Length) + "\\Implemented Categories\\" + CATID;
        }

        public static void Register(string regKey)
        {
            Registry.ClassesRoot.CreateSubKey(KeyOf(regKey)).Close();
        }

        public static void Unregister(string regKey)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(KeyOf(regKey), false);
        }
    }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F101")] public sealed class MxExtension : ComponentCategory<MxExtension> { }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F102")] public sealed class SxExtensions : ComponentCategory<SxExtensions> { }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F103")] public sealed class GxExtensions : ComponentCategory<GxExtensions> { }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F104")] public sealed class GMxExtensions : ComponentCategory<GMxExtensions> { }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F105")] public sealed class MxCommandBars : ComponentCategory<MxCommandBars> { }

    [Guid("4B0E7A1C-5D2F-4C8E-9A31-6E2B7D90F106")] public sealed class MxCommands : ComponentCategory<MxCommands> { }

    // Runs a class's [ComRegisterFunction] or [ComUnregisterFunction] methods, as a registration
    // with /codebase does: a method taking a string gets the class's key under HKEY_CLASSES_ROOT.
    public static class ESRIRegAsm
    {
        public static void Register(Type type) { Run(type, typeof(ComRegisterFunctionAttribute)); }

        public static void Unregister(Type type) { Run(type, typeof(ComUnregisterFunctionAttribute)); }

        private static void Run(Type type, Type attribute)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!method.IsDefined(attribute, false)) continue;
                bool takesKey = method.GetParameters()[0].ParameterType == typeof(string);
                method.Invoke(null, new object[] { takesKey ? (object)("HKEY_CLASSES_ROOT\\CLSID\\{" + type.GUID + "}") : type });
            }
        }
    }
}
