/*
 * Persists everything the game keeps on disk or in player preferences: save games and their
 * screenshots, level definitions from built-in resources, the community folder and Storage.Steam,
 * workshop upload staging, best scores and finish markers. Save files are named
 * "<levelUuid[#discriminator]>_<saveName>_<hh-mm-ss>_<suffix>" plus an extension, and that name is
 * their only metadata. GetSaves, LastSave and GetSaveFile scan the save folder and rebuild
 * SaveFile objects by splitting that name on underscores, so every writer must keep the four-part
 * shape. Save writes MessagePack with LZ4, while Load also reads the older gzip BinaryFormatter
 * files. Level lookups map a LevelCategory to an ordered list of Storage values and read either
 * Unity Resources or real folders, depending on the storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Game.Context.Ctx;
using FMODUnity;
using Game.Context;
using Game.Controller;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using Serialization;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Game.Level
{
    /// <summary>
    /// A Unity component that also serves as IStorageController; persistentDataPath is captured in
    /// Awake, so save paths are only valid after Awake has run.
    /// </summary>
    public class StorageController : AbstractController, IStorageController
    {
        /// <summary>
        /// Shared by save screenshots and by level screenshot and preview files; callers append it
        /// to extensionless base paths.
        /// </summary>
        public const string ScreenshotExtension = ".png";

        /// <summary>
        /// Folder name under the persistent data path that holds save files and their screenshots.
        /// </summary>
        public string SaveDirectory = "saves";

        /// <summary>
        /// Written as the last name segment of autosaves; ComposeSaveFileObject sets
        /// SaveFile.Autosave only when the fourth segment equals it.
        /// </summary>
        private const string AutosaveUuid = "autosave";
        /// <summary>
        /// PruneAutosaves keeps this many newest autosaves per level name and deletes the rest.
        /// </summary>
        private const int NumberOfAutosaves = 5;

        /// <summary>
        /// Resources-relative root for built-in levels; LevelDirs below adds a subfolder per
        /// Storage.
        /// </summary>
        private const string LevelsDirectory = "Levels";
        
        /// <summary>
        /// Subfolders of LevelsDirectory for storages loaded through Resources; Community and Steam
        /// are resolved elsewhere and never look here.
        /// </summary>
        private static readonly Dictionary<Storage, string> LevelDirs = new Dictionary<Storage, string> {
            {Storage.Main, "main"},
            {Storage.Tutorial, "tutorial"},
            {Storage.Test, "test"},
            {Storage.Unused, "unused"}
        };

        /// <summary>
        /// CreatePreview copies screenshots under this byte count unchanged and shrinks larger ones
        /// until the written PNG is no larger than it.
        /// </summary>
        private const int PreviewSizeLimit = 1000 * 1000; // 1MB
        
        /// <summary>
        /// Copied in Awake because Unity only allows Application.persistentDataPath on the main
        /// thread, and Save builds its paths after the await in that method.
        /// </summary>
        private string persistentDataPath;
        /// <summary>
        /// Frame number of the cached listing; -1 means no valid cache, and GetSaveDir resets it to
        /// -1 on every call.
        /// </summary>
        private int saveFilesCacheFrame = -1;
        /// <summary>
        /// Full paths returned by Directory.GetFiles for the save folder, valid only while
        /// saveFilesCacheFrame matches the current frame.
        /// </summary>
        private string[] saveFilesFrameCached;

        /// <summary>
        /// Gzip-compressed BinaryFormatter saves; these are only ever read, never written.
        /// </summary>
        private const string OldSaveExtension = ".gd.gz";
        /// <summary>
        /// Current save format, written by Save; when both formats exist for one name, SaveExists
        /// reports this one.
        /// </summary>
        private const string NewSaveExtension = ".mp.lz4";
        
        private readonly Regex safeFilenamePattern = new Regex("[\t\r\n_:/<>\"\\|?*]"); // sync with DisallowedCharacters in the SavePanel
        
        /// <summary>
        /// Builds fresh options on each access. Save and Load must use the same resolver and LZ4
        /// block-array compression or the stream will not round-trip; the contractless resolver
        /// with private members lets SavedGame be written without attributes.
        /// </summary>
        public static MessagePackSerializerOptions MessagePackOptions => ContractlessStandardResolverAllowPrivate.Options
            .WithCompression(MessagePackCompression.Lz4BlockArray);
        
        protected override void Awake()
        {
            base.Awake();
            persistentDataPath = Application.persistentDataPath;
        }

        /// <summary>
        /// Subscribes only while the component is enabled; OnDisable removes the same handler, so a
        /// disabled controller records no completions.
        /// </summary>
        private void OnEnable()
        {
            Deps.EventManager.StartListening(Deps.EventManager.LevelCompleted, LevelCompleted);
        }

        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelCompleted, LevelCompleted);
        }

        /// <summary>
        /// Expects args[0] to be the completed Level and adds its uuid to the finished set stored
        /// in PlayerSettings. HashSet.Add returns false for a uuid already present, so repeated
        /// completions cause no write.
        /// </summary>
        private void LevelCompleted(object[] args)
        {
            var level = (Level) args[0];
            var finished = GetFinishedLevels();
            if (finished.Add(level.LevelDefinition.Uuid))
            {
                StoreFinished(finished);
            }
        }

        /// <summary>
        /// The finished set lives in PlayerSettings as one string of uuids joined with '|', so a
        /// uuid containing '|' would be split into two entries. A fresh set is parsed on each call,
        /// and changes persist only through StoreFinished.
        /// </summary>
        private HashSet<string> GetFinishedLevels()
        {
            return new HashSet<string>(PlayerSettings.GetFinishedLevels().Split('|').ToList());
        }

        /// <summary>
        /// Reads, removes and writes the set back; when the uuid is absent nothing is written.
        /// </summary>
        public void RemoveFinished(string uuid)
        {
            var finished = GetFinishedLevels();
            if (!finished.Contains(uuid)) return;
            finished.Remove(uuid);
            StoreFinished(finished);
        }

        public bool IsFinished(string uuid)
        {
            return GetFinishedLevels().Contains(uuid);
        }

        private void StoreFinished(HashSet<string> finishedLevels)
        {
            PlayerSettings.SetFinishedLevels(string.Join("|", finishedLevels));
        }

        /// <summary>
        /// Returns a newly parsed copy each time, so editing the returned set does not change what
        /// is stored.
        /// </summary>
        public HashSet<string> FinishedLevels => GetFinishedLevels();

        /// <summary>
        /// Writes the game to "&lt;saveName&gt;.mp.lz4" in the save folder and replaces any file of
        /// that name. An older ".gd.gz" file with the same name is left in place, and SaveExists
        /// will then prefer the new one.
        /// </summary>
        public async Task Save(string saveName, GameController.SavedGame savedGame)
        {
            // Everything after this await runs wherever WaitForBackgroundThread resumes it, which
            // is why only the cached persistentDataPath is used on this path.
            await new WaitForBackgroundThread();
            EnsureSaveDirectoryCreated();
            using (Stream saveFile = File.Create(GetSavePath(saveName, NewSaveExtension)))
            {
                MessagePackSerializer.Serialize(saveFile, savedGame, MessagePackOptions);
            }
        }

        /// <summary>
        /// Probes the new extension first, then the old one, and reports the one found through
        /// fileExtension; on false the extension is null.
        /// </summary>
        private bool SaveExists(string fileName, out string fileExtension)
        {
            fileExtension = NewSaveExtension;
            if (File.Exists(GetSavePath(fileName, fileExtension)))
            {
                return true;
            }
            
            fileExtension = OldSaveExtension;
            if (File.Exists(GetSavePath(fileName, fileExtension)))
            {
                return true;
            }

            fileExtension = null;
            return false;
        }
        
        /// <summary>
        /// Chooses the reader by saveFile.FileExtension. The old extension goes through gzip and
        /// BinaryFormatter and returns from inside its block; any other extension is read as
        /// MessagePack. Streams are closed in finally blocks, so a failed deserialization still
        /// releases the file.
        /// </summary>
        public GameController.SavedGame Load(SaveFile saveFile)
        {
            var fileName = saveFile.FileName;
            var fileExtension = saveFile.FileExtension;
            Stream dataStream = null;
            
            if (fileExtension == OldSaveExtension)
            {
                BinaryFormatter bf = new BinaryFormatter();
                AddSurrogates(bf);
                // Assigned after AddSurrogates, which sets its own binder, so this binder is the
                // one in effect for the read; swapping the two lines would change which binder
                // resolves types.
                bf.Binder = new RailRouteDeserializationBinder();
                Stream verStream = null;
                try
                {
                    dataStream = File.OpenRead(GetSavePath(fileName, fileExtension));
                    verStream = new GZipStream(dataStream, CompressionMode.Decompress);                
                    var savedGame = (GameController.SavedGame) bf.Deserialize(verStream);
                    return savedGame;
                }
                finally
                {
                    if (dataStream != null)
                    {
                        dataStream.Close();
                    }

                    if (verStream != null)
                    {
                        verStream.Close();
                    }
                }
            }

            // Reached for the new extension and for any other extension a caller passes.
            try
            {
                dataStream = File.OpenRead(GetSavePath(fileName, fileExtension));
                return MessagePackSerializer.Deserialize<GameController.SavedGame>(dataStream, MessagePackOptions);
            }
            finally
            {
                if (dataStream != null)
                {
                    dataStream.Close();
                }
            }
        }

        /// <summary>
        /// Registers the Vector3 surrogate for all streaming contexts so Vector3 values in old
        /// saves can be rebuilt. It also sets a VersionDeserializationBinder, which Load then
        /// replaces.
        /// </summary>
        private void AddSurrogates(IFormatter bf)
        {
            var ss = new SurrogateSelector();
            ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
            bf.SurrogateSelector = ss;
            
            bf.Binder = new VersionDeserializationBinder();
        }
        
        /// <summary>
        /// saveName is expected without extension; going through GetSaveDir also clears the
        /// per-frame listing cache.
        /// </summary>
        private string GetSavePath(string saveName, string saveExtension)
        {
            return Path.Combine(GetSaveDir(), saveName + saveExtension);
        }

        /// <summary>
        /// The screenshot sits next to the save and shares its base name, so deleting or renaming a
        /// save must handle both files.
        /// </summary>
        public string GetScreenshotPath(string saveName)
        {
            return Path.Combine(GetSaveDir(), saveName + ScreenshotExtension);
        }


        /// <summary>
        /// Builds a unique save base name. Example: uuid "abc", discriminator "42", name "My:Run"
        /// and 01:02:03 in game give "abc#42_My-Run_01-02-03_" followed by the first five
        /// characters of a new Guid. The name is sanitized so it cannot add underscores and break
        /// the four-way split that ComposeSaveFileObject relies on.
        /// </summary>
        public string GetSaveFileName(string levelUuid, string discriminator, string saveName, TimeSpan inGameTime)
        {
            if (!string.IsNullOrEmpty(discriminator))
            {
                levelUuid = levelUuid + "#" + discriminator;
            }
            return $"{levelUuid}_{SafeFilenameCharacters(saveName)}_{inGameTime:hh\\-mm\\-ss}_{Guid.NewGuid().ToString().Substring(0, 5)}";
        }

        /// <summary>
        /// Uses the same layout as GetSaveFileName, but the name segment gets an "Autosave " prefix
        /// and the last segment is the fixed AutosaveUuid. Repeated autosaves with the same name
        /// and in-game time therefore reuse one file. Example: "abc_Autosave
        /// My-Run_01-02-03_autosave".
        /// </summary>
        public string GetAutoSaveFileName(string levelUuid, string discriminator, string saveName, TimeSpan inGameTime)
        {
            if (!string.IsNullOrEmpty(discriminator))
            {
                levelUuid = levelUuid + "#" + discriminator;
            }
            return $"{levelUuid}_Autosave {SafeFilenameCharacters(saveName)}_{inGameTime:hh\\-mm\\-ss}_{AutosaveUuid}";
        }

        /// <summary>
        /// Every path built from the save folder passes through here, so any save, load, delete or
        /// rename clears the listing cache and the next LastSave call rescans the folder.
        /// </summary>
        private string GetSaveDir()
        {
            saveFilesCacheFrame = -1; // Clear the cached value of save files!

            return Path.Combine(persistentDataPath, SaveDirectory);
        }

        /// <summary>
        /// Removes the save and its screenshot; File.Delete does nothing for a missing file, so a
        /// save without a screenshot still deletes, but the save folder must exist.
        /// </summary>
        public void DeleteSave(SaveFile saveFile)
        {
            File.Delete(GetSavePath(saveFile.FileName, saveFile.FileExtension));
            File.Delete(GetScreenshotPath(saveFile.FileName));
        }

        /// <summary>
        /// Scans the whole save folder on every call, keeping files whose name starts with the
        /// level uuid (or every save when levelDefinition is null) and whose name parses. A null
        /// discriminator accepts every discriminator; a non-null one must match exactly, so it
        /// excludes saves without one. Results come newest first by file write time.
        /// </summary>
        public IOrderedEnumerable<SaveFile> GetSaves(LevelDefinition levelDefinition = null, string discriminator = null)
        {
            var saveFiles = new List<SaveFile>();
            EnsureSaveDirectoryCreated();
            foreach (var file in Directory.GetFiles(GetSaveDir()))
            {
                if (!IsMatchingSave(levelDefinition, file, out var fileName, out var fileExtension)) continue;
                var saveFile = ComposeSaveFileObject(levelDefinition, fileName, fileExtension, File.GetLastWriteTime(file));
                if (saveFile == null) continue;
                if (discriminator != null && discriminator != saveFile.Discriminator) continue;
                saveFiles.Add(saveFile);
            }

            return saveFiles.OrderByDescending(file => file.LastWriteTime);
        }

        /// <summary>
        /// Classifies a path as a save by its extension and returns the base name and extension; it
        /// does not parse the name itself.
        /// </summary>
        private static bool IsMatchingSave(LevelDefinition levelDefinition, string path, out string fileName, out string fileExtension)
        {
            // Splitting SavedLevel part - UUID will never ever change.
            var file = Path.GetFileName(path);

            fileName = null;
            fileExtension = null;
            
            // This is only a prefix test, so uuid "ab" also accepts files of "abc";
            // ComposeSaveFileObject repeats the exact uuid comparison for four-part names.
            if (levelDefinition != null && !file.StartsWith(levelDefinition.Uuid)) return false;
            if (file.EndsWith(NewSaveExtension))
            {
                fileExtension = NewSaveExtension;
            }
            else if (file.EndsWith(OldSaveExtension))
            {
                fileExtension = OldSaveExtension;
            }
            else
            {
                return false;
            }

            // Example: "abc_x_01-02-03_autosave.mp.lz4" yields the base name
            // "abc_x_01-02-03_autosave" and the extension ".mp.lz4".
            fileName = file.Substring(0, file.Length - fileExtension.Length);
            return true;
        }

        public bool HasSaves(LevelDefinition levelDefinition, string discriminator)
        {
            return GetSaves(levelDefinition, discriminator).Any();
        }

        /// <summary>
        /// Finds the newest save of one level using the per-frame cached listing, so repeated calls
        /// in one frame do not rescan the folder. levelDefinition must not be null, because its
        /// Uuid is compared below. Three-part names carry no level uuid and are therefore never
        /// returned here.
        /// </summary>
        public SaveFile LastSave(LevelDefinition levelDefinition, string discriminator)
        {
            var files = GetSaveFilesFrameCached();
            
            SaveFile lastSave = null;
            foreach (var file in files)
            {
                if (!IsMatchingSave(
                    levelDefinition, 
                    file,
                    out var fileName,
                    out var fileExtension
                )) continue;

                var time = File.GetLastWriteTime(file);

                // Files no newer than the current best are skipped before their name is parsed; on
                // equal times the file that comes first in the listing wins.
                if (lastSave != null && lastSave.LastWriteTime >= time)
                {
                    continue;
                }
                
                var saveFile = ComposeSaveFileObject(
                    levelDefinition,
                    fileName, 
                    fileExtension,
                    time
                );
                
                if (saveFile == null) continue;
                // Rejects three-part names, whose LevelUuid is null; four-part names of other
                // levels were already dropped in ComposeSaveFileObject.
                if (saveFile.LevelUuid != levelDefinition.Uuid) continue;
                if (discriminator != null && saveFile.Discriminator != discriminator) continue;
                lastSave = saveFile;
            }

            return lastSave;
        }

        /// <summary>
        /// A discriminator separates saves and scores of one level under different start settings.
        /// It is null when the settings are null or not a contest; otherwise it is the random seed,
        /// or "contest" when no seed is set.
        /// </summary>
        public string LevelDiscriminator(IMapSettings startSettings)
        {
            if (startSettings == null) return null;
            string discriminator = null;
            if (startSettings.ContestParticipation)
            {
                discriminator = startSettings.RandomGeneratorSeed ?? "contest";
            }

            return discriminator;
        }
        
        /// <summary>
        /// Returns the same array for repeated calls within one Unity frame. GetSaveDir clears the
        /// cache frame before this method stores the new frame number, so the cache lasts only
        /// until the next save path is built.
        /// </summary>
        private string[] GetSaveFilesFrameCached()
        {
            var frameCount = UnityEngine.Time.frameCount;
            if (frameCount == saveFilesCacheFrame)
            {
                return saveFilesFrameCached;
            }
            
            EnsureSaveDirectoryCreated();
            saveFilesFrameCached = Directory.GetFiles(GetSaveDir());
            saveFilesCacheFrame = frameCount;
            return saveFilesFrameCached;
        }

        /// <summary>
        /// Looks up a save by its base name, preferring the new format, and returns null when
        /// neither file exists. The level uuid is not checked, because no LevelDefinition is
        /// passed.
        /// </summary>
        public SaveFile GetSaveFile(string saveName)
        {
            if (!SaveExists(saveName, out var fileExtension))
            {
                return null;
            }

            var path = GetSavePath(saveName, fileExtension);
            
            return ComposeSaveFileObject(null, saveName, fileExtension, File.GetLastWriteTime(path));
        }

        /// <summary>
        /// Parses a base name into a SaveFile. It returns null for names that do not have three or
        /// four underscore-separated parts, and for four-part names of a level other than
        /// levelDefinition. The screenshot is left null; LoadScreenshot adds it.
        /// </summary>
        private SaveFile ComposeSaveFileObject(LevelDefinition levelDefinition, string fileName,
            string fileExtension, DateTime lastWriteTime)
        {
            // "Autosave_" is turned into "Autosave " so such a name splits into the same four
            // segments as one written by GetAutoSaveFileName.
            var split = (fileName.Contains("Autosave_") ? fileName.Replace("Autosave_", "Autosave ") : fileName)
                .Split('_');

            string saveName;
            string inGameTimeString;
            string uuid;
            string levelUuid = null;
            var discriminator = (string) null;
            // Example: "abc#42_My-Run_01-02-03_k1k2k" splits into four parts, giving level "abc",
            // discriminator "42", name "My-Run" and in-game time 1:02:03.
            switch (split.Length)
            {
                case 3: // v0.1 compatibility
                    saveName = split[0];
                    inGameTimeString = split[1];
                    uuid = split[2];
                    break;
                case 4:
                    levelUuid = split[0];
                    if (levelUuid.Contains("#"))
                    {
                        // Only the text between the first and any second '#' is kept as the
                        // discriminator.
                        var uuidSplit = levelUuid.Split('#');
                        levelUuid = uuidSplit[0];
                        discriminator = uuidSplit[1];
                    }
                    if (levelDefinition != null && levelUuid != levelDefinition.Uuid) return null;
                    saveName = split[1];
                    inGameTimeString = split[2];
                    uuid = split[3];
                    break;
                default:
                    return null; // improper save
            }

            // "01-02-03" becomes "01:02:03" and parses to one hour, two minutes and three seconds.
            // When parsing fails the out value is zero, so a bad time segment does not reject the
            // save.
            TimeSpan.TryParse(inGameTimeString.Replace("-", ":"), out var inGameTime);

            return new SaveFile(
                fileName,
                fileExtension,
                saveName,
                levelUuid,
                discriminator,
                inGameTime,
                lastWriteTime,
                uuid == AutosaveUuid,
                null
            );
        }
        
        /// <summary>
        /// Returns the input unchanged when no texture loads; otherwise it returns a copy carrying
        /// the texture, since SaveFile fields are read-only.
        /// </summary>
        public SaveFile LoadScreenshot(SaveFile saveFile)
        {
            var screenshot = ImageUtils.LoadTexture(GetScreenshotPath(saveFile.FileName));
            
            if (screenshot is null)
            {
                Destroy(screenshot);
                return saveFile;
            }

            return new SaveFile(
                saveFile.FileName,
                saveFile.FileExtension,
                saveFile.SaveName,
                saveFile.LevelUuid,
                saveFile.Discriminator,
                saveFile.InGameTime,
                saveFile.LastWriteTime,
                saveFile.Autosave,
                screenshot
            );
        }
        
        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so this can run
        /// before every scan or write.
        /// </summary>
        private void EnsureSaveDirectoryCreated()
        {
            Directory.CreateDirectory(GetSaveDir());
        }

        /// <summary>
        /// The community folder is created on demand so Directory.GetDirectories in
        /// LevelDefinitions finds it even when no level has been saved yet.
        /// </summary>
        private void EnsureCommunityLevelsDirectoryCreated()
        {
            Directory.CreateDirectory(StoragePath(Storage.Community));
        }
        
        /// <summary>
        /// Written as a coroutine, but all deletion happens on the first step, before the single
        /// yield. Autosaves match on SaveName "Autosave " + levelName, which holds the sanitized
        /// name, so levelName must already be free of the characters SafeFilenameCharacters
        /// replaces. The five newest are kept; older ones are deleted with their screenshots.
        /// </summary>
        public IEnumerator PruneAutosaves(string levelName)
        {
            // Called without a level, GetSaves lists every save, so matching here relies on the
            // save name alone.
            var autosaves = GetSaves()
                .Where(file =>
                    file.Autosave &&
                    file.SaveName == ("Autosave " + levelName))
                .OrderByDescending(file => file.LastWriteTime)
                .Skip(NumberOfAutosaves);

            autosaves.ForEach(DeleteSave);

            yield return null;
        }

        /// <summary>
        /// True when any storage of the level's category holds level text with this uuid;
        /// categories that Storages does not list throw.
        /// </summary>
        public bool HasLevel(LevelDefinition levelDefinition)
        {
            return Storages(levelDefinition.LevelCategory).Any(
                storage => HasLevel(storage, levelDefinition)
            );
        }

        public bool HasLevel(Storage storage, LevelDefinition levelDefinition)
        {
            return GetLevelDefinition(storage, levelDefinition.Uuid) != null;
        }

        /// <summary>
        /// Reads the text from levelDefinition.Storage and parses it, then copies Storage and Uuid
        /// from the given definition over the parsed values. The place a level was found in
        /// therefore decides its identity, even when the text holds another uuid.
        /// </summary>
        public Level LoadLevel(LevelDefinition levelDefinition)
        {
            string levelString = LevelString(levelDefinition.Storage, levelDefinition.Uuid);
            Debug.Log($"Loading level for levelDefinition {levelDefinition}");
            var level = LevelStorage.Codec.ParseLevel(levelString);
            level.LevelDefinition.Storage = levelDefinition.Storage;
            level.LevelDefinition.Uuid = levelDefinition.Uuid;
            return level;
        }

        /// <summary>
        /// Sets the texture on the definition in place instead of returning it.
        /// </summary>
        public void LoadScreenshot(LevelDefinition levelDefinition)
        {
            var screenshot = LevelScreenshot(levelDefinition);
            levelDefinition.Screenshot = screenshot;
        }
        
        /// <summary>
        /// Reads the first line of steamId.txt in the level's community folder; returns null when
        /// the file is missing, has no lines or does not hold a valid unsigned 64-bit number.
        /// </summary>
        public ulong? GetCustomLevelSteamId(LevelDefinition levelDefinition)
        {
            var path = SteamIdFileName(levelDefinition);
            if (!File.Exists(path)) return null;

            var steamIdString = File.ReadLines(path).FirstOrDefault();
            if (steamIdString == null) return null;

            if (!ulong.TryParse(steamIdString, out var steamId)) return null;
            
            return steamId;
        }

        /// <summary>
        /// Overwrites steamId.txt; the community level folder must already exist.
        /// </summary>
        public void StoreCustomLevelSteamId(LevelDefinition levelDefinition, ulong steamFileId)
        {
            File.WriteAllText(SteamIdFileName(levelDefinition), steamFileId.ToString());
        }

        public void DeleteCustomLevelSteamId(LevelDefinition levelDefinition)
        {
            File.Delete(SteamIdFileName(levelDefinition));
        }

        /// <summary>
        /// Always points under Storage.Community, whatever levelDefinition.Storage is.
        /// </summary>
        private string SteamIdFileName(LevelDefinition levelDefinition)
        {
            return Path.Combine(LevelDirPath(Storage.Community, levelDefinition.Uuid), "steamId.txt");
        }

        /// <summary>
        /// Like the steam id file, the screenshot and preview paths ignore levelDefinition.Storage
        /// and always point into the community folder.
        /// </summary>
        public string ScreenshotFileName(LevelDefinition levelDefinition)
        {
            return ScreenshotPath(Storage.Community, levelDefinition.Uuid) + ScreenshotExtension;
        }

        public bool ScreenshotExists(LevelDefinition levelDefinition)
        {
            return File.Exists(ScreenshotFileName(levelDefinition));
        }
        
        public string PreviewFileName(LevelDefinition levelDefinition)
        {
            return PreviewPath(Storage.Community, levelDefinition.Uuid) + ScreenshotExtension;
        }

        /// <summary>
        /// Produces preview.png in the community level folder from screenshot.png and returns its
        /// path. Example: a 4,000,000-byte screenshot gives a start factor of sqrt(1,000,000 /
        /// 4,000,000) = 0.5, the square root turning a size ratio into a side-length ratio. The
        /// first attempt then scales by 0.45, the next by 0.405, and so on until the output fits.
        /// Each attempt rescales the original screenshot, not the previous preview.
        /// </summary>
        public string CreatePreview(LevelDefinition levelDefinition)
        {
            var inPath = ScreenshotFileName(levelDefinition);
            var outPath = PreviewFileName(levelDefinition);

            var inLength = new FileInfo(inPath).Length;
            // Files strictly below the limit are copied unchanged; overwrite is allowed so an
            // older preview is replaced.
            if (inLength < PreviewSizeLimit)
            {
                File.Copy(inPath, outPath, true);
                return outPath;
            }

            var scaleFactor = Math.Sqrt((float) PreviewSizeLimit / inLength);
            do
            {
                scaleFactor *= 0.9;
                var tex = ImageUtils.LoadTexture(inPath);
                ImageUtils.WriteToPng(ImageUtils.ScaleTexture(tex, scaleFactor), outPath);
                inLength = new FileInfo(outPath).Length;
            } while (inLength > PreviewSizeLimit);

            return outPath;
        }
        
        /// <summary>
        /// Main, Community and Steam each hold Waves, Endless and Timetable levels, so every
        /// storage is filtered by category. Results are newest first; built-in levels carry
        /// DateTime.MinValue and therefore sort after all file-based ones.
        /// </summary>
        public List<LevelDefinition> GetLevelDefinitions(LevelCategory category)
        {
            return Storages(category)
                .SelectMany(storage => 
                    LevelDefinitions(storage)
                        .Where(definition => definition.LevelCategory == category)
                )
                .OrderByDescending(definition => definition.LastWriteDateTime)
                .ToList();
        }

        /// <summary>
        /// The order matters: DetermineStorage takes the first storage that holds the uuid, so a
        /// built-in Main level wins over a community or Storage.Steam copy with the same uuid.
        /// </summary>
        private IEnumerable<Storage> Storages(LevelCategory levelCategory)
        {
            switch (levelCategory)
            {
                case LevelCategory.Waves:
                case LevelCategory.Endless:
                case LevelCategory.Timetable:
                    return new[] {Storage.Main, Storage.Community, Storage.Steam};
                case LevelCategory.Tutorial:
                    return new[] {Storage.Tutorial};
                case LevelCategory.Test:
                    return new[] {Storage.Test};
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(levelCategory), levelCategory, null);
            }
        }

        /// <summary>
        /// Returns null when no level text is found for the uuid; otherwise it extracts the
        /// definition and tags it with the storage it was read from.
        /// </summary>
        public LevelDefinition GetLevelDefinition(Storage storage, string uuid)
        {
            var text = LevelString(storage, uuid);
            if (text == null) return null;
            
            var levelDefinition = LevelStorage.Codec.ExtractLevelDefinition(text);
            levelDefinition.Storage = storage;
            
            return levelDefinition;
        }

        /// <summary>
        /// Assigns the first storage in Storages order that contains the uuid, or Storage.Unused
        /// when none does. ToList runs the whole query, so every candidate storage is read and
        /// parsed, even after the first hit.
        /// </summary>
        public void DetermineStorage(LevelDefinition levelDefinition)
        {
            var possibleStorages = Storages(levelDefinition.LevelCategory)
                .Where(s => GetLevelDefinition(s, levelDefinition.Uuid) != null)
                .ToList();
            levelDefinition.Storage = possibleStorages.Count > 0 
                ? possibleStorages.First()
                : Storage.Unused;
        }

        /// <summary>
        /// For Community and Storage.Steam, each level folder's level.txt is parsed, and unreadable
        /// folders are logged and skipped; other storages load every TextAsset under their
        /// Resources path. The Select queries are deferred, so files are read only when the caller
        /// enumerates the result.
        /// </summary>
        private IEnumerable<LevelDefinition> LevelDefinitions(Storage storage)
        {
            LevelDefinition Parse(string text, DateTime lastWriteTime)
            {
                var levelDefinition = LevelStorage.Codec.ExtractLevelDefinition(text);
                levelDefinition.LastWriteDateTime = lastWriteTime;
                levelDefinition.Storage = storage;
                return levelDefinition;
            }

            if (storage == Storage.Community) EnsureCommunityLevelsDirectoryCreated();
            
            // Returns an empty list when the Storage.Steam dependency is absent, so callers that
            // list levels still get the other storages.
            if (storage == Storage.Steam && Deps.SteamStorageController == null) {
                Debug.LogWarning("You should see this only during TEST. SteamUGCStorageController not initialized.");
                return new List<LevelDefinition>();
            }
            
            if (storage == Storage.Community || storage == Storage.Steam)
            {
                return (
                    storage == Storage.Community ? 
                        Directory.GetDirectories(StoragePath(storage)) : 
                        Deps.SteamStorageController.LevelDirPaths()
                ).Select(levelDir =>
                {
                    var levelFile = Path.Combine(levelDir, "level.txt");
                    if (!File.Exists(levelFile)) return null;

                    LevelDefinition levelDefinition;
                    try
                    {
                        levelDefinition = Parse(File.ReadAllText(levelFile), File.GetLastWriteTime(levelFile));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Cannot parse level for: " + levelFile);
                        Debug.LogWarning(e);
                        return null;
                    }

                    if (storage == Storage.Steam)
                    {
                        // Workaround for an issue in paths in Steam Cloud being broken with spaces
                        var uuid = Path.GetFileName(levelDir);
                        // The folder name replaces the parsed uuid, so later lookups through
                        // LevelDirPath use that same folder name.
                        levelDefinition.Uuid = uuid;
                    }

                    return levelDefinition;
                }).Where(s => s != null);
            }

            return Resources.LoadAll<TextAsset>(StoragePath(storage))
                .Select(textAsset => textAsset.text)
                .Select(text => Parse(text, DateTime.MinValue));
        }

        /// <summary>
        /// Community levels live under the real persistent data folder, and built-in storages are
        /// Resources-relative paths under "Levels". Storage.Steam has no single root and throws, so
        /// callers must reach it through LevelDirPath. A storage missing from LevelDirs maps to the
        /// "Levels" root itself.
        /// </summary>
        private string StoragePath(Storage storage)
        {
            if (storage == Storage.Steam)
            {
                throw new ArgumentException("Steam storage path not directly accessible");
            }

            if (storage == Storage.Community)
            {
                return Path.Combine(Application.persistentDataPath, "community levels");
            }

            return LevelDirs.ContainsKey(storage) ? Path.Combine(LevelsDirectory, LevelDirs[storage]) : LevelsDirectory;
        }
        
        /// <summary>
        /// Returns the path without an extension because Resources.Load takes extensionless paths;
        /// file-based callers append ".txt". It is null only for Storage.Steam when its controller
        /// is absent.
        /// </summary>
        private string LevelFilePath(Storage storage, string uuid)
        {
            var levelDirPath = LevelDirPath(storage, uuid);
            if (storage == Storage.Steam && levelDirPath == null)
            {
                return null;
            }

            return Path.Combine(levelDirPath, "level");
        }

        /// <summary>
        /// For Storage.Steam the folder comes from SteamStorageController, or is null when that
        /// controller is absent; for every other storage it is the storage root joined with the
        /// uuid.
        /// </summary>
        public string LevelDirPath(Storage storage, string uuid)
        {
            if (storage == Storage.Steam)
            {
                if (Deps.SteamStorageController == null) {
                    Debug.LogWarning("You should see this only during TEST. SteamUGCStorageController not initialized.");
                    return null;
                }
                return Deps.SteamStorageController.LevelDirPath(uuid);
            }
            return Path.Combine(StoragePath(storage), uuid);
        }
        
        private string ScreenshotPath(Storage storage, string uuid)
        {
            return Path.Combine(LevelDirPath(storage, uuid), "screenshot");
        }

        private string PreviewPath(Storage storage, string uuid)
        {
            return Path.Combine(LevelDirPath(storage, uuid), "preview");
        }

        /// <summary>
        /// Community and Storage.Steam levels are read from disk as "&lt;dir&gt;/level.txt", and
        /// built-in ones as a TextAsset named "level" through Resources; both paths return null
        /// when nothing is found.
        /// </summary>
        public string LevelString(Storage storage, string uuid)
        {
            if (storage == Storage.Community || storage == Storage.Steam)
            {
                var filePath = LevelFilePath(storage, uuid) + ".txt";
                if (!File.Exists(filePath)) return null;
                return File.ReadAllText(filePath);
            }

            var textAsset = Resources.Load<TextAsset>(LevelFilePath(storage, uuid));
            if (textAsset == null) return null;
            return textAsset.text;
        }

        /// <summary>
        /// Storage.Steam levels use preview.png, community levels screenshot.png, and built-in
        /// levels a Texture2D resource named "screenshot" in their Resources folder.
        /// </summary>
        public Texture2D LevelScreenshot(LevelDefinition levelDefinition)
        {
            if (levelDefinition.Storage == Storage.Steam)
            {
                return ImageUtils.LoadTexture(PreviewPath(levelDefinition.Storage, levelDefinition.Uuid) + ScreenshotExtension);
            }
            if (levelDefinition.Storage == Storage.Community)
            {
                return ImageUtils.LoadTexture(ScreenshotPath(levelDefinition.Storage, levelDefinition.Uuid) + ScreenshotExtension);
            }
            return Resources.Load<Texture2D>(ScreenshotPath(levelDefinition.Storage, levelDefinition.Uuid));
        }

        /// <summary>
        /// Creates the community level folder if needed and writes level.txt, replacing any earlier
        /// version. A null or empty levelString means the level is encoded with LevelStorage.Codec;
        /// otherwise the given text is written as it is.
        /// </summary>
        public void SaveCommunityLevel(Level level, string levelString="")
        {
            var dirPath = LevelDirPath(Storage.Community, level.LevelDefinition.Uuid);
            var filePath = LevelFilePath(Storage.Community, level.LevelDefinition.Uuid) + ".txt";

            Directory.CreateDirectory(dirPath);
            File.WriteAllText(filePath, string.IsNullOrEmpty(levelString) ? LevelStorage.Codec.WriteLevel(level) : levelString);
        }

        /// <summary>
        /// Deletes only the screenshots of this level's saves; the save files themselves stay. A
        /// Storage.Steam level is then unsubscribed through SteamController, and any other level
        /// has its community folder deleted recursively.
        /// </summary>
        public void RemoveCommunityLevel(LevelDefinition level)
        {
            foreach (var save in GetSaves(level))
            {
                save.DeleteScreenshot();
            }

            if (level.Storage == Storage.Steam)
            {
                Deps.SteamController.Unsubscribe(level);
            }
            else
            {
                Directory.Delete(LevelDirPath(Storage.Community, level.Uuid), true);
            }
        }

        /// <summary>
        /// Builds a fresh save name with a new random suffix and moves both the save and its
        /// screenshot to it. Level, discriminator, in-game time, write time and autosave flag are
        /// carried over. SaveName is stored sanitized so it matches what parsing the new file name
        /// would give.
        /// </summary>
        public SaveFile Rename(SaveFile oldSave, string newName)
        {
            var fileName = GetSaveFileName(oldSave.LevelUuid, oldSave.Discriminator, newName, oldSave.InGameTime);
            File.Move(GetSavePath(oldSave.FileName, oldSave.FileExtension), GetSavePath(fileName, oldSave.FileExtension));
            File.Move(GetScreenshotPath(oldSave.FileName), GetScreenshotPath(fileName));
            return new SaveFile(
                fileName,
                oldSave.FileExtension,
                SafeFilenameCharacters(newName),
                oldSave.LevelUuid,
                oldSave.Discriminator,
                oldSave.InGameTime,
                oldSave.LastWriteTime,
                oldSave.Autosave,
                oldSave.Screenshot
            );
        }

        /// <summary>
        /// Replaces each disallowed character with '-', so "a_b:c" becomes "a-b-c"; removing '_' is
        /// what keeps the save name a single segment.
        /// </summary>
        private string SafeFilenameCharacters(string name)
        {
            return safeFilenamePattern.Replace(name, "-");
        }

        /// <summary>
        /// PlayerPrefs key "score_&lt;uuid&gt;", with "-&lt;discriminator&gt;" appended when one is
        /// given, so each discriminator keeps its own best score.
        /// </summary>
        private static string GetScoreKey(string uuid, string discriminator)
        {
            var key = "score_" + uuid;
            if (discriminator != null) key = key + "-" + discriminator;
            return key;
        }

        /// <summary>
        /// Keeps only the best score. With no stored value the baseline is 0, so a score of 0 or
        /// less is never stored; otherwise the new score must be strictly higher. Returns whether
        /// the score was written.
        /// </summary>
        public static bool SubmitScore(LevelDefinition level, string discriminator, int score)
        {
            var currentScore = 0;
            var key = GetScoreKey(level.Uuid, discriminator);
            if (PlayerPrefs.HasKey(key))
            {
                currentScore = PlayerPrefs.GetInt(key);
            }
            
            if (score <= currentScore) return false;

            PlayerPrefs.SetInt(key, score);
            return true;
        }

        /// <summary>
        /// Returns -1 when no score is stored for this key.
        /// </summary>
        public int GetScore(LevelDefinition level, string discriminator)
        {
            return PlayerPrefs.GetInt(GetScoreKey(level.Uuid, discriminator), -1);
        }

        public static void DeleteScore(LevelDefinition level, string discriminator)
        {
            PlayerPrefs.DeleteKey(GetScoreKey(level.Uuid, discriminator));
        }

        /// <summary>
        /// Same pattern as the score key, with the "lastfinish_" prefix.
        /// </summary>
        private static string GetLastFinishedKey(string uuid, string discriminator)
        {
            var key = "lastfinish_" + uuid;
            if (discriminator != null) key = key + "-" + discriminator;
            return key;
        }

        /// <summary>
        /// Stores the local time as a tick-count string, since PlayerPrefs has no 64-bit integer
        /// type.
        /// </summary>
        public void FlagFinished(LevelDefinition level, string discriminator)
        {
            PlayerPrefs.SetString(GetLastFinishedKey(level.Uuid, discriminator), DateTime.Now.Ticks.ToString());
        }

        /// <summary>
        /// Converts the stored ticks back to a DateTime; a value that does not parse as a long
        /// gives null.
        /// </summary>
        public DateTime? GetLastFinished(LevelDefinition level, string discriminator)
        {
            var serialized = PlayerPrefs.GetString(GetLastFinishedKey(level.Uuid, discriminator));
            if (serialized == null) return null;
            return long.TryParse(serialized, out var ticks) ? (DateTime?) new DateTime(ticks) : null;
        }

        /// <summary>
        /// Copies level.txt and preview.png from the community level folder into a "WorkshopUpload"
        /// subfolder, overwriting earlier copies. It reports the outcome as a status string instead
        /// of throwing. Only IOException is caught, and a missing preview.png is one, so running
        /// this before CreatePreview ends with the file failure message.
        /// </summary>
        public string CopyLevelForWorkshopUpload(string uuid)
        {
            var levelDirPath = LevelDirPath(Storage.Community, uuid);
            var workshopUploadDir = Path.Combine(levelDirPath, "WorkshopUpload");
            var filesToCopy = new[] { "level.txt", "preview.png" };
            
            if (!Directory.Exists(workshopUploadDir))
            {
                try
                {
                    Directory.CreateDirectory(workshopUploadDir);
                }
                catch (IOException e)
                {
                    Debug.LogError(e);
                    return "Folder upload preparation failed";
                }
            }

            // Stops at the first failed copy and leaves earlier copies in place.
            foreach (var file in filesToCopy)
            {
                try
                {
                    File.Copy(Path.Combine(levelDirPath, file), Path.Combine(workshopUploadDir, file), true);
                }
                catch (IOException e)
                {
                    Debug.LogError(e);
                    return "File upload preparation failed";
                }
            }

            return "Success";
        }

        /// <summary>
        /// Empties and removes the staging folder made by CopyLevelForWorkshopUpload, returning a
        /// status string. Attributes are reset first so read-only files can be deleted. The final
        /// delete is not recursive, so a subfolder inside, or a missing staging folder, ends with
        /// the error message.
        /// </summary>
        public string CleanupAfterWorkshopUpload(string uuid)
        {
            var workshopUploadDir = Path.Combine(LevelDirPath(Storage.Community, uuid), "WorkshopUpload");
            try {
                var files = Directory.GetFiles(workshopUploadDir);
                foreach (var file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                
                Directory.Delete(workshopUploadDir, false);
            }
            catch (IOException e)
            {
                Debug.LogError(e);
                return "Temporary folder deletion failed";
            }
            return "Success";
        }
        
        /// <summary>
        /// Read-only description of one save, parsed from its file name; operations that change it,
        /// such as Rename and LoadScreenshot, return a new instance.
        /// </summary>
        public class SaveFile
        {
            /// <summary>
            /// Base name without extension; the save path and the screenshot path are both derived
            /// from it.
            /// </summary>
            public readonly string FileName;
            
            public readonly string FileExtension;
            public readonly string SaveName;
            public readonly string LevelUuid;
            public readonly string Discriminator;
            public readonly TimeSpan InGameTime;
            public readonly DateTime LastWriteTime;
            public readonly Texture2D Screenshot;
            public readonly bool Autosave;

            public SaveFile(string fileName, string fileExtension, string saveName, string levelUuid, string discriminator, TimeSpan inGameTime, DateTime lastWriteTime, bool autosave, Texture2D screenshot)
            {
                FileName = fileName;
                FileExtension = fileExtension;
                SaveName = saveName;
                LevelUuid = levelUuid;
                Discriminator = discriminator;
                InGameTime = inGameTime;
                LastWriteTime = lastWriteTime;
                Autosave = autosave;
                Screenshot = screenshot;
            }

            /// <summary>
            /// Resolves the path through the storage controller registered in Ctx.Deps, so it only
            /// works while that controller is set.
            /// </summary>
            public void DeleteScreenshot()
            {
                File.Delete(GetScreenshotPath());
            }

            private string GetScreenshotPath()
            {
                return Ctx.Deps.StorageController.GetScreenshotPath(FileName);
            }
        }
    }
}
