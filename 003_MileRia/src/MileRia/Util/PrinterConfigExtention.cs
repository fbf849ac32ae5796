/*
 * Puts library items or files onto a printer's bed scene. The general AddToPlate switches to model
 * view, adds an InsertionGroupObject3DW inside one scene.Children.Modify call, and positions each
 * item by auto-arranging the scene around the bed centre or by moving it clear of items already
 * placed. The file-path overload loads a lone G-code file straight in as bed content. Otherwise it
 * collects model files, expanding ZIP project archives, on a worker thread and hands them to the
 * short overload, which places them at the bed centre with auto-arrange.
 */
using ZenbeLio.Agg;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.VectorMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MileRia.Util
{
    public static class PrinterConfigExtention 
    {
        public static InsertionGroupObject3DW AddToPlate(this PrinterConfig printer, IEnumerable<ILibraryItem> itemsToAdd, Vector2 initialPosition, bool autoArrange, EventHandler<Object3D> addCallback = null)
        {
            if (printer != null && printer.ViewState.ViewMode != PartViewMode.Model)
            {
                printer.ViewState.ViewMode = PartViewMode.Model;
            }

            // Set inside the Modify callback and returned once that call has finished.
            InsertionGroupObject3DW insertionGroup = null;

            var scene = printer.Bed.Scene;
            scene.Children.Modify((list) =>
            {
                insertionGroup = new InsertionGroupObject3DW(itemsToAdd, scene, initialPosition, (item, itemsToAvoid) =>
                {
                    // Auto-arrange rearranges the whole scene around the bed centre at Z 0, not
                    // only the newly inserted item.
                    if (autoArrange)
                    {
                        // The arrange runs here, on the thread that places the items, so it is done
                        // before this returns.
                        SceneActions.AutoArrangeChildrenSync(scene, new Vector3(printer.Bed.BedCenter, 0));
                    }
                    else
                    {
                        PlatingHelper.MoveToOpenPositionRelativeGroup(item, itemsToAvoid);
                    }
                }, false);

                list.Add(insertionGroup);
                if (addCallback != null)
                {
                    // The callback is attached to the group's ProgressStart after the group has
                    // been added to the children list.
                    insertionGroup.ProgressStart += addCallback;
                }
            });

            return insertionGroup;
        }

        public static InsertionGroupObject3DW AddToPlate(this PrinterConfig printer, IEnumerable<ILibraryItem> itemsToAdd)
        {
            // Places at the bed centre, auto-arranges and passes no callback.
            return AddToPlate(printer, itemsToAdd, printer.Bed.BedCenter, true,default(EventHandler<Object3D>));
        }

        /// <summary>
        /// 把文件添加到打印平台
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="filesToLoadIncludingZips"></param>
        public static async void AddToPlate(this PrinterConfig printer,string[] filesToLoadIncludingZips) 
        {
            // The method is async void, so callers cannot await it; with no bed it returns at
            // once.
            var sceneContext = printer.Bed;
            if(sceneContext == null)
            {
                return;
            }
            // A null or empty array does nothing.
            if (filesToLoadIncludingZips?.Any() == true)
            {
                var scene = sceneContext.Scene;

                // Only a single .GCODE file takes this path, compared case-insensitively through
                // ToUpper, e.g. "part.gcode" gives ".GCODE". A G-code file among several is
                // dropped by the filter below.
                if (filesToLoadIncludingZips.Count() == 1 
                    && filesToLoadIncludingZips.FirstOrDefault() is string filePath 
                    && Path.GetExtension(filePath).ToUpper() == ".GCODE")
                {
                    await sceneContext.LoadContent(new EditContext()
                    {
                        SourceItem = new FileSystemFileItem(filePath),
                        ContentStore = null
                    });

                    return;
                }

                // Filtering and archive import run on a thread-pool thread, and placement resumes
                // after the await.
                var libraryItems = await Task.Run(() =>
                {
                    var accumulatedFiles = new List<string>();
                    foreach (var file in filesToLoadIncludingZips)
                    {
                        var extension = Path.GetExtension(file).ToUpper();
                        // Files with no extension, ZIP or G-code files, and types missing from the
                        // library filter are not added directly; "a.STL" passes the first checks,
                        // then IsContentFileType tests "stl".
                        if (extension != "" && extension != ".ZIP" && extension != ".GCODE" && IsContentFileType(file))
                        {
                            accumulatedFiles.Add(file);
                        }
                        else if (extension == ".ZIP")
                        {
                            // A null result from the archive is skipped, and G-code entries inside
                            // it are left out.
                            var items = ProjectFileHandler.ImportFromProjectArchive(file);
                            if (items != null)
                            {
                                foreach (PrintItem item in items)
                                {
                                    if (Path.GetExtension(item.FileLocation).ToUpper() != ".GCODE")
                                    {
                                        accumulatedFiles.Add(item.FileLocation);
                                    }
                                }
                            }
                        }
                    }

                    return accumulatedFiles;
                });

                // Each path becomes a FileSystemFileItem and is placed through the short overload.
                printer.Bed.Printer.AddToPlate(libraryItems.Select(f => new FileSystemFileItem(f)));
            }
        }

        public static bool IsContentFileType(string fileName)
        {
            // "Model.STL" becomes ".STL", then ".stl", then "stl"; a name without an extension
            // gives an empty string and returns false.
            var extension = Path.GetExtension(fileName).ToLower().Trim('.');
            return !string.IsNullOrEmpty(extension)
                && ApplicationSettings.LibraryFilterFileExtensions.Contains(extension);
        }
    }
}
