namespace SaveGame
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using UnityEngine;

    /// <summary>
    /// Central singleton class that manages saving and loading of user data. 
    /// </summary>
    public class SaveGameService
    {
        /// <summary>
        /// PlayerPrefs key used to store whether save game syncing has been disabled. Any non zero value means "yes".
        /// </summary>
        public const string SyncOffKey = "SyncOff";

        /// <summary>
        /// Provides control over how saves and loads are stored and from where.
        /// </summary>
        public enum SaveMode
        {
            LocalAndServer,
            OnlyLocal, // will only save into local storage
            OnlyServer, // will only save into server
        }

        private static SaveGameService instance = new SaveGameService();

        private ILoader cachedLocalLoader;
        private SaveGameJsonSaver saverLocal;
        private SaveGameJsonSaver saverServer;
        private bool didCheckForFirstLaunch;
        private bool isFirstLaunch;

        private SaveGameService()
        {
            this.saverLocal = new SaveGameJsonSaver();
            this.saverServer = new SaveGameJsonSaver();
        }

        /// <summary>
        /// Notification which fires anytime previous save data has been (re)loaded.
        /// </summary>
        public event Action LoadedMultiple = delegate { };

        /// <summary>
        /// Gets the singleton instance of the save game service.
        /// </summary>
        /// <value>The instance.</value>
        public static SaveGameService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets a value indicating whether this user data is loaded.
        /// </summary>
        /// <value><c>true</c> if this user data is loaded; otherwise, <c>false</c>.</value>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a collection of all save components registered for save game service.
        /// </summary>
        /// <value>The saveables.</value>
        public List<ISaveable> Saveables { get; private set; }

        /// <summary>
        /// Gets or sets if game data is allowed to save to server. Will also result in making load default data.
        /// </summary>
        public bool IsServerModeSaveBlocked { set; get; }

        /// <summary>
        /// JSON object with default data for all save components.
        /// </summary>
        /// <value>The defaults.</value>
        public JObject Defaults { get; private set; }

        /// <summary>
        /// Gets the cachedLocalLoader, this is used as default loader.
        /// </summary>
        /// <value>The cached local loader.</value>
        public ILoader LocalLoader
        {
            get
            {
                if (this.cachedLocalLoader == null)
                {
                    this.cachedLocalLoader = CreateLocalLoader();
                }

                return this.cachedLocalLoader;
            }
        }

        /// <summary>
        /// Gets whether the game is being loaded for the first time.
        /// </summary>
        /// <value>Whether the game is being loaded for the first time.</value>
        public bool IsFirstLaunch
        {
            get { return CheckIfFirstLaunch(); }
        }

        /// <summary>
        /// Registers the saveable.
        /// </summary>
        /// <param name="saveable">Saveable.</param>
        public void RegisterSaveable(ISaveable saveable)
        {
            if (this.Saveables == null)
                this.Saveables = new List<ISaveable>();

            this.Saveables.Add(saveable);
        }

        private void OnApplicationPaused()
        {
            SaveUserData("OnApplicationPaused");
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <param name="saveEvenIfSavingIsDisabled">If true, the data will be saved even if Settings.LocalSave.IsSavingDisabled is set.</param>
        /// <param name="reportToServer">If false, the save is only logged locally, not reported through the device logger (the sync's own saves).</param>
        public void SaveUserData(string reason,
                                            SaveMode mode = SaveMode.LocalAndServer,
                                            bool saveEvenIfSavingIsDisabled = false,
                                            bool reportToServer = true)
        {
            // Once crashed, including after a too-new save version was seen, nothing is written.
            if (Game.Instance.IsCrashed)
            {
                Debug.LogWarning("SaveGameService.SaveUserData, skipping because game is crashed");
                return;
            }

            // Blocking server saves downgrades LocalAndServer to OnlyLocal but drops an OnlyServer
            // request entirely; OnlyLocal passes through unchanged.
            if (this.IsServerModeSaveBlocked)
            {
                if (mode == SaveMode.LocalAndServer)
                {
                    Debug.Log("SaveGameService.SaveUserData, changing mode from LocalAndServer to OnlyLocal");
                    mode = SaveMode.OnlyLocal;
                }
                else if (mode == SaveMode.OnlyServer)
                {
                    Debug.Log("SaveGameService.SaveUserData, ignoring mode OnlyServer");
                    return;
                }
            }

            // Saving before the first load would replace stored progress with empty state, so it
            // is refused.
            if (!this.IsLoaded)
            {
                Debug.LogWarning("SaveGameService.SaveUserData, can not save because did not load");
                return;
            }

            if (!saveEvenIfSavingIsDisabled && Settings.Instance.LocalSave.IsSavingDisabled)
            {
                Debug.Log("SaveGameService.SaveUserData, DISABLED");
                return;
            }

            // Save the data.
            Save(this.Saveables, reason, mode, reportToServer);
        }

        /// <summary>
        /// Loads the save game sources incl. defaults.
        /// </summary>
        public bool LoadUserData()
        {
            // actually load
            DoLoadUserData();
            // Non-production builds run the whole load twice; production loads once.
            if (!Game.IsProduction)
                // load a second time should avoid some errors, but only on non-release servers
                DoLoadUserData();

            // 26100 is the newest save version this build can read; a newer save marks the game
            // crashed so SaveUserData never overwrites it, and asks the player to update.
            if (SyncManager.Instance.LoadedSaveGameVersion > 26100)
            {
                Game.Instance.IsCrashed = true;
                Debug.LogWarningFormat("ConfigAndDateLoader, tried to load version {0}, but current is {1}",
                    SyncManager.Instance.LoadedSaveGameVersion, 26100);
                Alerts.ShowUpdateRequiredAlert(true);
                return false;
            }

            // Subscribes to pause only on the first successful load, so repeated loads do not add
            // duplicate pause handlers.
            if (!this.IsLoaded)
            {
                this.IsLoaded = true;
                Game.Instance.ApplicationPaused += OnApplicationPaused;
            }

            // notify
            LoadedMultiple();

            return true;
        }

        /// <summary>
        /// Actually loads the save game sources incl. defaults.
        /// </summary>
        private void DoLoadUserData()
        {
            // Throws if nothing registered; a null list (no RegisterSaveable call yet) fails here
            // with a null reference instead.
            if (this.Saveables.Count == 0)
                throw new InvalidOperationException();

            Debug.Log("SaveGameService.DoLoadUserData");

            // note: it's crucial to check for first launch before calling OnLoad on each Saveable because
            // some saveables store local data in the save file and thereby would create a save
            // file even if the game has never been launched (probably better would be to have
            // the whole save game logic not store anything in the save file in such cases)
            CheckIfFirstLaunch();

            // The server loader is built on top of the local loader, so LocalLoader must already
            // be resolved, which CheckIfFirstLaunch above guarantees.
            var serverLoader = SyncManager.Instance.CreateServerProfileLoader(this.LocalLoader);

            // load all saveables 
            Load(this.Saveables, this.LocalLoader, serverLoader);
        }

        /// <summary>
        /// Save the specified saveables.
        /// </summary>
        /// <param name="saveables">Saveables.</param>
        /// <param name="mode">Mode.</param>
        private void Save(IEnumerable<ISaveable> saveables, string reason, SaveMode mode, bool reportToServer)
        {
            if (reportToServer)
                Plugins.IOSLogger.Log(string.Format("SaveGameService.Save, mode={0}, reason \"{1}\"", mode, reason));
            else
                Debug.Log(string.Format("SaveGameService.Save, mode={0}, reason \"{1}\"", mode, reason));

            // A mode that skips one side still gives saveables a saver for it,
            // SaveGameSavers.Default, so OnSave can write to both without null checks.
            var localSaver = mode == SaveMode.OnlyServer ? SaveGameSavers.Default : this.saverLocal;
            var serverSaver = mode == SaveMode.OnlyLocal ? SaveGameSavers.Default : this.saverServer;

            // allow all saveables to save their data
            foreach (var saveable in saveables)
                saveable.OnSave(localSaver, serverSaver);

            if (mode != SaveMode.OnlyServer)
            {
                // Dropping the cached loader makes the next LocalLoader access re-read storage, so
                // it sees the file just written.
                this.cachedLocalLoader = null;
                this.saverLocal.SaveToStorage();
            }
            if (mode != SaveMode.OnlyLocal)
            {
                SyncManager.Instance.SaveToDataset(this.saverServer.JsonObject);

                // Remove from saver to prevent same data being synced again
                this.saverServer.JsonObject.RemoveAll();
            }
        }

        public void LoadWithCustomServerLoader(IEnumerable<ISaveable> saveables, ILoader serverLoader)
        {
            Debug.Log("SaveGameService.LoadWithCustomServerLoader");
            // A custom server loader means an existing profile is being applied, so this no longer
            // counts as a first launch.
            this.isFirstLaunch = false;

            // load all saveables 
            Load(saveables, this.LocalLoader, serverLoader);
            LoadedMultiple();
        }

        private void Load(IEnumerable<ISaveable> saveables, ILoader localLoader, ILoader serverLoader)
        {
            if (localLoader == null)
            {
                Debug.Log("SaveGameService._Load, no savegame to load, using default loader");
                localLoader = new SaveGameDefaultLoader();
            }

            if (serverLoader == null)
            {
                Debug.Log("SaveGameService._Load, using default serverLoader");
                serverLoader = new SaveGameDefaultLoader();
            }

            // collect the defaults only once, and only for the registered saveables
            if (this.Defaults == null && object.ReferenceEquals(saveables, this.Saveables))
            {
                var collector = new SaveGameDefaultsCollector(serverLoader);

                // load it allows collecting saveable defaults
                foreach (var saveable in saveables)
                {
                    saveable.CleanupBeforeOnLoad();
                    saveable.OnLoad(localLoader, collector);
                }

                this.Defaults = collector.Defaults;
            }
            else // load as usual allows collecting state
            {
                foreach (var saveable in saveables)
                {
                    saveable.CleanupBeforeOnLoad();
                    saveable.OnLoad(localLoader, serverLoader);
                }
            }
        }

        private ILoader CreateLocalLoader()
        {
            // previous versions
            List<Pair<int, string>> prevVersionToFile = new List<Pair<int, string>>
            {
                new Pair<int, string>(26000, "26000.sav"),
                new Pair<int, string>(25100, "25100.sav"),
                new Pair<int, string>(25000, "25000.sav"),
                new Pair<int, string>(24100, "24100.sav"),
                new Pair<int, string>(24000, "24000.sav"),
                new Pair<int, string>(23000, "23000.sav"),
                new Pair<int, string>(22300, "22300.sav"),
                new Pair<int, string>(22100, "22100.sav"),
                new Pair<int, string>(22000, "22000.sav"),
                new Pair<int, string>(21100, "21100.sav"),
                new Pair<int, string>(20300, "20300.sav"),
                new Pair<int, string>(20100, "20100.sav"),
                new Pair<int, string>(20000, "20000.sav"),
                new Pair<int, string>(19000, "19000.sav"),
                new Pair<int, string>(18000, "18000.sav"),
                new Pair<int, string>(17000, "17000.sav"),
                new Pair<int, string>(16000, "16000.sav"),
                new Pair<int, string>(15000, "15000.sav"),
                new Pair<int, string>(14900, "14900.sav"),
                new Pair<int, string>(14800, "14800.sav"),
                new Pair<int, string>(14700, "14700.sav"),
                new Pair<int, string>(14600, "14600.sav"),
                new Pair<int, string>(14500, "14500.sav"),
                new Pair<int, string>(14400, "14400.sav"),
                new Pair<int, string>(14300, "14300.sav"),
                new Pair<int, string>(14200, "14200.sav"),
                new Pair<int, string>(14000, "14000.sav"),
                new Pair<int, string>(13000, "13000.sav"),
                new Pair<int, string>(12000, "12000.sav"),
                new Pair<int, string>(11000, "11000.sav"),
            };

            // The current version file is tried first, so a list entry at or above 26100 would
            // shadow it or try it twice.
            if (prevVersionToFile.Any(p => p.Elem1 >= 26100))
            {
                throw new Exception("previous versions list is invalid");
            }

            var newLoader = new SaveGameJsonLoader(26100, "26100.sav");  // note: has naming scheme known from old loader
            if (newLoader.LoadFromStorage())
            {
                return newLoader;
            }

            // Older files are tried newest first; the first that loads wins, so a newer leftover
            // file always beats an older one.
            foreach (var prevVersionPair in prevVersionToFile)
            {
                var oldLoader = new SaveGameJsonLoader(prevVersionPair.Elem1, prevVersionPair.Elem2);
                if (oldLoader.LoadFromStorage())
                {
                    return oldLoader;
                }
            }

            // if we have neither, we don't have a save game
            return new SaveGameDefaultLoader();
        }

        public void Wipe(bool setPrefsSyncOff)
        {
            // Cleared first so nothing still running reads the files about to be deleted through a
            // stale loader.
            this.cachedLocalLoader = null; // invalidate

            FacebookManager.FbLogin.Logout();
            AWSCognito.Instance.Wipe();

            // Delete "data" file
            File.Delete(Path.Combine(Application.persistentDataPath, "data.json"));

            // Delete all "*.sav" files.
            string[] allSaveFiles = Directory.GetFiles(Application.persistentDataPath, "*.sav");

            foreach (var savFile in allSaveFiles)
            {
                Debug.Log("Deleting " + savFile);
                File.Delete(savFile);
            }

            // wipe player pref
            PlayerPrefs.DeleteAll();
            if (setPrefsSyncOff)
            {
                PlayerPrefs.SetInt(SyncOffKey, 1);
            }
            PlayerPrefs.Save();

            // flag we need a fresh start
            Game.Instance.ApplicationPaused -= OnApplicationPaused;
            Game.Quit();
        }

        private bool CheckIfFirstLaunch()
        {
            if (!this.didCheckForFirstLaunch)
            {
                this.didCheckForFirstLaunch = true;
                // Decided once from the first LocalLoader resolved; later saves do not change the
                // cached answer.
                this.isFirstLaunch = this.LocalLoader is SaveGameDefaultLoader;
            }

            return this.isFirstLaunch;
        }

        // Workaround to compile AOT for iOS: https://answers.unity.com/questions/1108532/burst-compilation-failed-newtonsoftjsonutilitiescol.html
        void CompilerHelpMethod()
        {
            // Never called; it exists only so the AOT compiler generates this generic type.
            new Newtonsoft.Json.Utilities.CollectionWrapper<int>(new HashSet<int>());
        }
    }
}
