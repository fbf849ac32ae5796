namespace MileRia.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using ZenbeLio.Agg.UI;
    using ZenbeLio.DataConverters3D;
    using ZenbeLio.MatterControl.Library;
    using ZenbeLio.VectorMath;

    /// <summary>
    /// Placeholder that sits in the scene while library items load; once they are loaded it gives
    /// its place to them, placing each through the layout callback.
    /// </summary>
    public class InsertionGroupObject3DW : Object3D
    {
        /// <summary>
        /// Raised with this group when loading starts.
        /// </summary>
        public event EventHandler<Object3D> ProgressStart;

        public InsertionGroupObject3DW(IEnumerable<ILibraryItem> items, InteractiveScene scene, Vector2 newItemOffset, Action<IObject3D, IEnumerable<IObject3D>> layoutParts, bool trackSourceFiles)
        {
            Name = "Loading";
            // Loading waits for the next idle so that the caller can add the group to the scene and
            // subscribe first.
            UiThread.RunOnIdle(() =>
            {
                try
                {
                    ProgressStart?.Invoke(this, this);
                    var loaded = new List<IObject3D>();
                    foreach (var item in items.ToList())
                    {
                        var object3D = item is FileSystemFileItem fileItem ? Object3D.Load(fileItem.FilePath, CancellationToken.None) : null;
                        if (object3D != null)
                        {
                            object3D.Matrix = Matrix4X4.CreateTranslation(newItemOffset.X, newItemOffset.Y, 0);
                            loaded.Add(object3D);
                        }
                    }

                    scene.Children.Modify(list =>
                    {
                        list.Remove(this);
                        list.AddRange(loaded);
                    });

                    var placed = new List<IObject3D>();
                    foreach (var object3D in loaded)
                    {
                        layoutParts?.Invoke(object3D, placed.ToList());
                        placed.Add(object3D);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            });
        }
    }
}
