/*
 * Runs an action on the selected item and records the selection's matrix from before and after it
 * as one TransformCommand in the undo buffer, so the change can be undone.
 */
using System;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.VectorMath;
using ZenbeLio.MatterControl.PartPreviewWindow;

namespace MileRia.Util
{
    public static class SceneExtention
    {
        public static void AddUndoBufferAction(this InteractiveScene scene,Action action) 
        {
            // With nothing selected the action is not run at all.
            if(scene.SelectedItem is null)
            {
                return;
            }
            Matrix4X4 last = scene.SelectedItem.Matrix;
            action();
            TransformCommand translateCmd = new TransformCommand(scene.SelectedItem, last, scene.SelectedItem.Matrix);
            scene.UndoBuffer.Add(translateCmd);
        }
    }
}
