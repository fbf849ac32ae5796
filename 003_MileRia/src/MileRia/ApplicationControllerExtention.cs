namespace MileRia
{
    using System.Collections.Generic;
    using System.IO;
    using Belraren.Slicing;
    using MileRia.Setting;
    using ZenbeLio.Agg.Platform;
    using ZenbeLio.MatterControl;
    using ZenbeLio.MatterControl.DataStorage;

    /// <summary>
    /// The product's members on the host's ApplicationController: the machine list, the slicer,
    /// the temporary STL files and the copy of the default slicing files.
    /// </summary>
    public static class ApplicationControllerExtention
    {
        private static readonly object SyncRoot = new object();
        private static WMachine wMachine;
        private static Slicer slicer;
        private static readonly List<string> tempStlsPath = new List<string>();

        /// <summary>
        /// The printer definitions shipped in the static data.
        /// </summary>
        public static string MachinesXmlPath => Path.Combine(StaticData.RootPath, "Belraren", "machines.xml");

        extension(ApplicationController controller)
        {
            /// <summary>
            /// The machine list, loaded from MachinesXmlPath on first use.
            /// </summary>
            public WMachine WMachine
            {
                get
                {
                    lock (SyncRoot)
                    {
                        if (wMachine == null)
                        {
                            wMachine = new WMachine();
                            if (File.Exists(MachinesXmlPath))
                            {
                                wMachine.LoadPrinters(MachinesXmlPath);
                            }
                        }

                        return wMachine;
                    }
                }
            }

            /// <summary>
            /// The slicer, which follows the current printer.
            /// </summary>
            public Slicer Slicer
            {
                get
                {
                    var machines = controller.WMachine;
                    lock (SyncRoot)
                    {
                        if (slicer == null)
                        {
                            controller.Copydata(false);
                            slicer = new Slicer();
                            machines.PrinterChanged += slicer.OnPrinterChanged;
                            slicer.OnPrinterChanged(machines, machines.CurrentPrinter);
                        }

                        return slicer;
                    }
                }
            }

            /// <summary>
            /// STL files written for slicing, to delete on exit.
            /// </summary>
            public List<string> TempStlsPath => tempStlsPath;

            /// <summary>
            /// Copies the default slicing files from the static data to the user's folder; existing
            /// files are kept unless overwrite is set.
            /// </summary>
            public void Copydata(bool overwrite)
            {
                var source = new DirectoryInfo(Path.Combine(StaticData.RootPath, "Belraren", "cura"));
                if (!source.Exists)
                {
                    return;
                }

                foreach (var file in source.GetFiles("*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(ApplicationDataStorage.UserJsonFilesPath, Path.GetRelativePath(source.FullName, file.FullName));
                    if (overwrite || !File.Exists(target))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        file.CopyTo(target, true);
                    }
                }
            }
        }
    }
}
