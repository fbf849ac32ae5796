namespace MileRia
{
    using System.IO;
    using ZenbeLio.MatterControl.DataStorage;

    /// <summary>
    /// The product's folders inside the host's user data folder.
    /// </summary>
    public static class ApplicationDataStorageExtention
    {
        extension(ApplicationDataStorage)
        {
            /// <summary>
            /// The user's CuraEngine setting files.
            /// </summary>
            public static string UserJsonFilesPath => Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "Json");

            /// <summary>
            /// The user's copies of the PrusaSlicer profiles.
            /// </summary>
            public static string UserProfilePath => Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "Profile");
        }
    }
}
