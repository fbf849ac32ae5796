/*
 * Defines what a slicer back end offers callers: start a slice from model, config and output
 * paths, stop it, and take progress and error callbacks.
 */
using System;

namespace Belraren.Slicing
{
    public interface ISlicerEngine 
    {
        bool RunSlicing(string filePath, string configPath, string outputPath);
        void KillSlicing();
        void RegisterStateEvent(EventHandler<WProgress> SliceProgress);
        void RegisterErrorEvent(Action<string> onError);
    }


    /// <summary>
    /// We send this to UI
    /// </summary>
    public enum ProgressAction
    {
        SavingModel,
        StartSlicing,
        Processing,
        End,
        Error,
        Exit,
        Cancel
    }
}
