namespace MileRia.Setting
{
    using ZenbeLio.MatterControl.DataStorage;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Printer config settings stored in WMachineSetting table, all get and setting time complexity is O(1)
    /// </summary>
    public class PrinterDbSettings
    {
        /// <summary>
        /// Created lazily on first access to Instance, so the table is read only when settings are
        /// first needed.
        /// </summary>
        static PrinterDbSettings globalInstance = null;
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Singleton constructor
        /// </summary>
        private PrinterDbSettings()
        {
            settingsDictionary = new Dictionary<string, WMachineSetting>();
            // The whole table is loaded once here; later Set calls update this cache and commit
            // row by row, and rows written by other means are not seen until restart.
            IEnumerable<WMachineSetting> data = Datastore.Instance.dbSQLite.Query<WMachineSetting>(
                    "SELECT * FROM WMachineSetting;");
            foreach (WMachineSetting setting in data)
            {
                // Assigning by index instead of Add keeps the last row when several share a name,
                // rather than throwing.
                settingsDictionary[setting.Name] = setting;
            }
        }

        /// <summary>
        /// Gets singleton instance of PrinterDbSettings.
        /// </summary>
        /// <value>
        /// PrinterDbSettings singleton object.
        /// </value>
        public static PrinterDbSettings Instance
        {
            get
            {
                if (globalInstance == null)
                {
                    lock (SyncRoot)
                    {
                        // Second check inside the lock stops two threads that both saw null from
                        // each building an instance and querying the table twice.
                        if (globalInstance == null)
                        {
                            globalInstance = new PrinterDbSettings();
                        }
                    }
                }

                return globalInstance;
            }
        }

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>new setting item</returns>
        public WMachineSetting Get(string key)
        {
            WMachineSetting v;
            if (settingsDictionary.TryGetValue(key, out v))
            {
                return v;
            }
            // Null means no row was ever stored for this key; callers must handle it.
            return null;
        }

        /// <summary>
        /// Sets the specified setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void Set(WMachineSetting setting)
        {
            // A setting without a name could never be looked up again, so it is neither cached nor
            // committed.
            if (string.IsNullOrEmpty(setting.Name))
            {
                return;
            }
            // Replaces any cached object under the same name; the previous object is not committed
            // again.
            settingsDictionary[setting.Name] = setting;
            setting.Commit();
        }

        /// <summary>
        /// Sets the material.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetMaterial(string key, string value)
        {
            WMachineSetting setting;
            if (!settingsDictionary.TryGetValue(key, out setting))
            {
                // The first material choice for a machine creates its row; Commit below persists
                // it.
                setting = new WMachineSetting {Name = key};
                settingsDictionary[key] = setting;
            }

            setting.Material = value;
            setting.Commit();
        }

        /// <summary>
        /// Sets the profile.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetProfile(string key, string value)
        {
            WMachineSetting setting;
            if (!settingsDictionary.TryGetValue(key, out setting))
            {
                // Same lazy creation as SetMaterial, so either call can be the first to create the
                // row.
                setting = new WMachineSetting { Name = key };
                settingsDictionary[key] = setting;
            }
            setting.Profile = value;
            setting.Commit();
        }

        private Dictionary<string, WMachineSetting> settingsDictionary;
    }
}
