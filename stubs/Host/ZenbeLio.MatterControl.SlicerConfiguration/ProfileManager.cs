// Plain stand-in for the host application's ProfileManager: a user's printer profile store (profiles.json and one .printer file a printer) in the user data folder;
// the store is written whenever its list of printers changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.DataStorage;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class ProfileManager
	{
		public const string ProfileExtension = ".printer";

		private static ProfileManager instance;

		public static RootedObjectEventHandler ProfilesListChanged { get; } = new RootedObjectEventHandler();

		/// <summary>The store of the signed-in user, or the guest's.</summary>
		public static ProfileManager Instance
		{
			get => instance ?? (instance = Load(ActiveUserName));
			private set => instance = value;
		}

		private static string ActiveUserName => string.IsNullOrEmpty(AuthenticationData.Instance.ActiveSessionKey) ? "guest" : AuthenticationData.Instance.ActiveSessionUsername;

		public string UserName { get; set; }

		public bool PrintersImported { get; set; }

		public ObservableCollection<PrinterInfo> Profiles { get; } = new ObservableCollection<PrinterInfo>();

		[JsonIgnore]
		public bool IsGuestProfile => UserName == "guest";

		[JsonIgnore]
		public IEnumerable<PrinterInfo> ActiveProfiles => Profiles.Where(p => !p.MarkedForDelete);

		[JsonIgnore]
		public string ProfilesDirectory => Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "Profiles", UserName);

		public PrinterInfo this[string profileID] => Profiles.FirstOrDefault(p => p.ID == profileID);

		/// <summary>Reads a user's store from disk (an empty one if there is none) without making it the active one.</summary>
		public static ProfileManager Load(string userName)
		{
			string path = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "Profiles", userName, "profiles.json");
			var manager = File.Exists(path) ? JsonConvert.DeserializeObject<ProfileManager>(File.ReadAllText(path)) : new ProfileManager();
			manager.UserName = userName;
			manager.Profiles.CollectionChanged += (s, e) => manager.Save();
			return manager;
		}

		/// <summary>Makes the signed-in user's store (or the guest's) the active one.</summary>
		public static void ReloadActiveUser()
		{
			Instance = Load(ActiveUserName);
			ProfilesListChanged.CallEvents(null, EventArgs.Empty);
		}

		public static Task<PrinterSettings> LoadSettingsAsync(string profileID, bool useActiveInstance = true)
		{
			return Task.FromResult(Instance.LoadSettingsWithoutRecovery(profileID));
		}

		public void Save()
		{
			Directory.CreateDirectory(ProfilesDirectory);
			File.WriteAllText(Path.Combine(ProfilesDirectory, "profiles.json"), JsonConvert.SerializeObject(this, Formatting.Indented));
		}

		public PrinterSettings LoadSettingsWithoutRecovery(string profileID)
		{
			string path = this[profileID]?.ProfilePath;
			return path != null && File.Exists(path) ? PrinterSettings.LoadFile(path) : null;
		}
	}
}
