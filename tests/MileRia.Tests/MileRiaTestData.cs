using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.DataStorage;

namespace MileRia.Tests
{
    // The part keeps its machine list, slicer and settings in singletons, so its tests run one at a time.
    [CollectionDefinition("MileRia", DisableParallelization = true)]
    public class MileRiaCollection
    {
    }

    public static class MileRiaTestData
    {
        public static string Folder { get; private set; }

        // Before any host singleton starts: the user data and install folders are fresh folders of this run.
        [ModuleInitializer]
        public static void PointHostAtTestFolder()
        {
            Folder = Directory.CreateTempSubdirectory("mileria-tests").FullName;
            ApplicationDataStorage.ApplicationUserDataPath = Path.Combine(Folder, "user");
            ApplicationDataStorage.Instance.ApplicationPath = Path.Combine(Folder, "app");

            // The engines, laid in the install folder where the code looks: the CuraEngine stand-in over Debian's engine, Debian's PrusaSlicer.
            Link("CuraEngine", "CuraEngine", Path.Combine(AppContext.BaseDirectory, "CuraEngine", "CuraEngine"));
            Link("PrusaSlicer", "prusa-slicer", "/usr/bin/prusa-slicer");
            if (Environment.GetEnvironmentVariable("CURA_ENGINE_SEARCH_PATH") == null)
            {
                Environment.SetEnvironmentVariable("CURA_ENGINE_SEARCH_PATH", "/opt/cura/usr/share/cura/resources/definitions");
            }
        }

        static void Link(string folder, string name, string target)
        {
            var path = Path.Combine(ApplicationDataStorage.Instance.ApplicationPath, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.CreateSymbolicLink(path, target);
        }

        /// <summary>An ASCII STL of an axis-aligned box from min to max.</summary>
        public static string WriteBox(string name, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var c = new[] { (x0, y0, z0), (x1, y0, z0), (x1, y1, z0), (x0, y1, z0), (x0, y0, z1), (x1, y0, z1), (x1, y1, z1), (x0, y1, z1) };
            int[][] faces = { new[] { 0, 2, 1 }, new[] { 0, 3, 2 }, new[] { 4, 5, 6 }, new[] { 4, 6, 7 }, new[] { 0, 1, 5 }, new[] { 0, 5, 4 },
                new[] { 1, 2, 6 }, new[] { 1, 6, 5 }, new[] { 2, 3, 7 }, new[] { 2, 7, 6 }, new[] { 3, 0, 4 }, new[] { 3, 4, 7 } };
            var text = new StringBuilder("solid box\n");
            foreach (var face in faces)
            {
                text.Append("facet normal 0 0 0\nouter loop\n");
                foreach (var i in face)
                {
                    text.Append(string.Format(CultureInfo.InvariantCulture, "vertex {0} {1} {2}\n", c[i].Item1, c[i].Item2, c[i].Item3));
                }

                text.Append("endloop\nendfacet\n");
            }

            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, text.Append("endsolid box\n").ToString());
            return path;
        }

        /// <summary>Runs the action in the named culture, e.g. "de-DE", which writes 2.5 as 2,5.</summary>
        public static void InCulture(string name, Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo(name);
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>Pumps the host's idle queue until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                UiThread.InvokePendingActions();
                Thread.Sleep(20);
            }
        }
    }
}
