// Plain stand-in for the host application's Datastore: the application's SQLite file (through sqlite-net-pcl), with a table for each Entity type loaded.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SQLite;

namespace ZenbeLio.MatterControl.DataStorage
{
	public class Datastore
	{
		private static readonly object SyncRoot = new object();
		private static Datastore instance;

		private Datastore()
		{
			Directory.CreateDirectory(ApplicationDataStorage.ApplicationUserDataPath);
			dbSQLite = new SQLiteConnection(DatastoreLocation);
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(EntityTypes))
			{
				dbSQLite.CreateTable(type);
			}
		}

		public static Datastore Instance
		{
			get
			{
				lock (SyncRoot)
				{
					return instance ??= new Datastore();
				}
			}
		}

		public static string DatastoreLocation => Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "datastore3.db");

		public SQLiteConnection dbSQLite { get; }

		/// <summary>Closes the file; the next use of Instance opens it again.</summary>
		public void Exit()
		{
			lock (SyncRoot)
			{
				dbSQLite.Close();
				instance = null;
			}
		}

		private static Type[] EntityTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract).ToArray();
			}
			catch (ReflectionTypeLoadException)
			{
				return new Type[0];
			}
		}
	}
}
