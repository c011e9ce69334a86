// Stand-in for Facepunch.Steamworks: an in-memory, initially empty Workshop (SteamUGC, PublishedFileId, Ugc.Query/ResultPage/Item/Editor/PublishResult).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Data
{
    public partial struct PublishedFileId : IEquatable<PublishedFileId>
    {
        /// <summary>
        /// Keeps a Workshop in static collections guarded by Sync. Editor.Submit creates or updates
        /// items and copies their content under StandInWorkshopDirectory, and Query.GetPageAsync
        /// filters those items. Subscribing or downloading marks an item installed. The library's
        /// events are raised only through SteamClient.Post, so handlers run on the next
        /// RunCallbacks.
        /// </summary>
        public ulong Value;

        public static implicit operator PublishedFileId(ulong value) => new PublishedFileId { Value = value };

        public static implicit operator ulong(PublishedFileId value) => value.Value;

        public bool Equals(PublishedFileId other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PublishedFileId other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}

namespace Steamworks
{
    public static partial class SteamUGC
    {
        internal sealed partial class WorkshopItem
        {
            public ulong Id;
            public uint ConsumerApp;
            public ulong Owner;
            public string Title;
            public string Description;
            public string MetaData;
            public string[] Tags;
            public bool Public;
            public readonly Dictionary<ulong, bool> Votes = new Dictionary<ulong, bool>();
        }

        internal static readonly object Sync = new object();
        internal static readonly Dictionary<ulong, WorkshopItem> Items = new Dictionary<ulong, WorkshopItem>();
        internal static readonly HashSet<ulong> Subscribed = new HashSet<ulong>();
        internal static readonly HashSet<ulong> Installed = new HashSet<ulong>();
        private static readonly HashSet<ulong> playtimeTracked = new HashSet<ulong>();
        private static ulong lastId;

        public static event Action<AppId, PublishedFileId> OnItemSubscribed;
        public static event Action<AppId, PublishedFileId> OnItemUnsubscribed;
        public static event Action<AppId, PublishedFileId> OnItemInstalled;
        public static event Action<Result> OnDownloadItemResult;

        public static string StandInWorkshopDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "steam-standin-workshop");

        internal static string ContentDirectory(ulong id) => Path.Combine(StandInWorkshopDirectory, id.ToString());

        internal static void StandInReset()
        {
            lock (Sync)
            {
                Items.Clear();
                Subscribed.Clear();
                Installed.Clear();
                playtimeTracked.Clear();
                lastId = 0;
            }
        }

        internal static ulong NewId()
        {
            lock (Sync)
            {
                return ++lastId;
            }
        }

        public static Task<bool> StartPlaytimeTracking(PublishedFileId fileId)
        {
            lock (Sync)
            {
                if (!SteamClient.IsValid || !Items.ContainsKey(fileId.Value))
                {
                    return Task.FromResult(false);
                }

                playtimeTracked.Add(fileId.Value);
                return Task.FromResult(true);
            }
        }

        public static Task<bool> StopPlaytimeTracking(PublishedFileId fileId)
        {
            lock (Sync)
            {
                if (!SteamClient.IsValid)
                {
                    return Task.FromResult(false);
                }

                playtimeTracked.Remove(fileId.Value);
                return Task.FromResult(true);
            }
        }

        internal static bool Subscribe(ulong id)
        {
            WorkshopItem item;
            lock (Sync)
            {
                if (!SteamClient.IsValid || !Items.TryGetValue(id, out item))
                {
                    return false;
                }

                Subscribed.Add(id);
            }

            // Subscribing also queues an install, so one RunCallbacks fires OnItemSubscribed,
            // OnDownloadItemResult and OnItemInstalled in turn, with no download step as in Steam.
            SteamClient.Post(() => OnItemSubscribed?.Invoke(item.ConsumerApp, id));
            SteamClient.Post(() => Install(id));
            return true;
        }

        internal static bool Unsubscribe(ulong id)
        {
            WorkshopItem item;
            lock (Sync)
            {
                if (!SteamClient.IsValid || !Items.TryGetValue(id, out item) || !Subscribed.Remove(id))
                {
                    return false;
                }

                Installed.Remove(id);
            }

            SteamClient.Post(() => OnItemUnsubscribed?.Invoke(item.ConsumerApp, id));
            return true;
        }

        internal static bool Install(ulong id)
        {
            WorkshopItem item;
            lock (Sync)
            {
                if (!SteamClient.IsValid || !Items.TryGetValue(id, out item) || !Subscribed.Contains(id))
                {
                    return false;
                }

                if (!Installed.Add(id))
                {
                    return true;
                }
            }

            SteamClient.Post(() =>
            {
                OnDownloadItemResult?.Invoke(Result.OK);
                OnItemInstalled?.Invoke(item.ConsumerApp, id);
            });
            return true;
        }
    }
}

namespace Steamworks.Ugc
{
    public enum UgcType
    {
        Items = 0,
        Items_Mtx = 1,
        Items_ReadyToUse = 2,
        Collections = 3,
        Artwork = 4,
        Videos = 5,
        Screenshots = 6,
        All = 7,
        WebGuides = 8,
        IntegratedGuides = 9,
        UsableInGame = 10,
        ControllerBindings = 11,
        GameManagedItems = 12,
        All_Guides = 13,
        All_Guides_And_Items = 14
    }

    public partial struct PublishResult
    {
        public Result Result;
        public PublishedFileId FileId;
        /// <summary>
        /// Never set by this stub, so always false, whereas Steam reports here whether the user
        /// must still accept the Workshop legal agreement.
        /// </summary>
        public bool NeedsWorkshopAgreement;

        public bool Success => Result == Result.OK;
    }

    public partial struct Item
    {
        internal PublishedFileId _id;
        internal string title;
        internal string description;
        internal string[] tags;
        internal ulong owner;

        public Item(PublishedFileId id)
        {
            _id = id;
            title = null;
            description = null;
            tags = new string[0];
            owner = 0;
        }

        public PublishedFileId Id => _id;

        public string Title => title;

        public bool IsSubscribed
        {
            get
            {
                lock (SteamUGC.Sync)
                {
                    return SteamClient.IsValid && SteamUGC.Subscribed.Contains(_id.Value);
                }
            }
        }

        public bool IsInstalled
        {
            get
            {
                lock (SteamUGC.Sync)
                {
                    return SteamClient.IsValid && SteamUGC.Installed.Contains(_id.Value);
                }
            }
        }

        /// <summary>
        /// Points to the copy Submit made under StandInWorkshopDirectory, not to a Steam install
        /// folder, and is returned even if no content was ever submitted.
        /// </summary>
        public string Directory => IsInstalled ? SteamUGC.ContentDirectory(_id.Value) : null;

        public Task<bool> Subscribe() => Task.FromResult(SteamUGC.Subscribe(_id.Value));

        public Task<bool> Unsubscribe() => Task.FromResult(SteamUGC.Unsubscribe(_id.Value));

        /// <summary>
        /// Completes at once: progress gets only 0 and then 1 on success, and
        /// milisecondsUpdateDelay and ct are ignored, unlike the library, which polls Steam's
        /// download progress.
        /// </summary>
        public Task<bool> DownloadAsync(Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default)
        {
            progress?.Invoke(0f);
            bool installed = SteamUGC.Install(_id.Value);
            if (installed)
            {
                progress?.Invoke(1f);
            }

            return Task.FromResult(installed);
        }

        public Task<Result?> Vote(bool up)
        {
            lock (SteamUGC.Sync)
            {
                if (!SteamClient.IsValid)
                {
                    return Task.FromResult<Result?>(null);
                }

                if (!SteamUGC.Items.TryGetValue(_id.Value, out var item))
                {
                    return Task.FromResult<Result?>(Result.FileNotFound);
                }

                item.Votes[SteamClient.SteamId.Value] = up;
                return Task.FromResult<Result?>(Result.OK);
            }
        }

        public override string ToString() => $"{Title} ({Id})";
    }

    public partial struct ResultPage : IDisposable
    {
        internal Item[] items;
        internal int totalCount;

        public int ResultCount => items?.Length ?? 0;

        public IEnumerable<Item> Entries => items ?? new Item[0];

        public void Dispose()
        {
        }
    }

    public partial struct Query
    {
        private const int PageSize = 50;

        private UgcType type;
        private PublishedFileId[] files;
        private SteamId? subscribedBy;
        private List<string> requiredTags;

        public Query(UgcType type)
        {
            this.type = type;
            files = null;
            subscribedBy = null;
            requiredTags = null;
        }

        public static Query Items => new Query(UgcType.Items);

        public Query WithFileId(params PublishedFileId[] files)
        {
            this.files = files;
            return this;
        }

        public Query WhereUserSubscribed(SteamId user = default)
        {
            subscribedBy = user;
            return this;
        }

        public Task<ResultPage?> GetPageAsync(int page)
        {
            if (!SteamClient.IsValid || page < 1)
            {
                return Task.FromResult<ResultPage?>(null);
            }

            lock (SteamUGC.Sync)
            {
                IEnumerable<SteamUGC.WorkshopItem> matches = SteamUGC.Items.Values.OrderBy(i => i.Id);
                if (files != null)
                {
                    var ids = new HashSet<ulong>(files.Select(f => f.Value));
                    matches = matches.Where(i => ids.Contains(i.Id));
                }
                else
                {
                    matches = matches.Where(i => i.Public || i.Owner == SteamClient.SteamId.Value);
                }

                if (subscribedBy.HasValue)
                {
                    // Asking for another user's subscriptions always yields no items in this stub,
                    // whereas Steam would list that user's subscribed items.
                    matches = subscribedBy.Value.Value == SteamClient.SteamId.Value ? matches.Where(i => SteamUGC.Subscribed.Contains(i.Id)) : Enumerable.Empty<SteamUGC.WorkshopItem>();
                }

                if (requiredTags != null)
                {
                    var tags = requiredTags;
                    matches = matches.Where(i => tags.All(t => i.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
                }

                var all = matches.ToList();
                var pageItems = all.Skip((page - 1) * PageSize).Take(PageSize)
                    .Select(i => new Item(i.Id) { title = i.Title, description = i.Description, tags = i.Tags, owner = i.Owner })
                    .ToArray();
                return Task.FromResult<ResultPage?>(new ResultPage { items = pageItems, totalCount = all.Count });
            }
        }
    }

    public partial struct Editor
    {
        private PublishedFileId? fileId;
        private bool creatingNew;
        private string title;
        private string description;
        private string metaData;
        private string contentFolder;
        private string previewFile;
        private List<string> tags;
        private bool? isPublic;
        private AppId? consumerAppId;

        public Editor(PublishedFileId fileId)
        {
            this = default;
            this.fileId = fileId;
        }

        public static Editor NewCommunityFile => new Editor { creatingNew = true };

        public Editor WithTitle(string t)
        {
            title = t;
            return this;
        }

        public Editor WithMetaData(string t)
        {
            metaData = t;
            return this;
        }

        public Editor WithContent(string folderName)
        {
            contentFolder = folderName;
            return this;
        }

        public Editor WithPreviewFile(string t)
        {
            previewFile = t;
            return this;
        }

        public Editor WithTag(string tag)
        {
            tags = new List<string>(tags ?? new List<string>()) { tag };
            return this;
        }

        public Editor WithPublicVisibility()
        {
            isPublic = true;
            return this;
        }

        public Editor ForAppId(AppId id)
        {
            consumerAppId = id;
            return this;
        }

        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null)
        {
            var editor = this;
            // Runs on the thread pool and never uploads: content is copied locally, and the
            // preview file is only checked for existence, not stored.
            return Task.Run(() => editor.Submit(progress));
        }

        private PublishResult Submit(IProgress<float> progress)
        {
            if (!SteamClient.IsValid)
            {
                return new PublishResult { Result = Result.Fail };
            }

            if (contentFolder != null && !System.IO.Directory.Exists(contentFolder))
            {
                throw new Exception($"UgcEditor - Content Folder doesn't exist ({contentFolder})");
            }

            if (previewFile != null && !File.Exists(previewFile))
            {
                throw new Exception($"UgcEditor - Preview File doesn't exist ({previewFile})");
            }

            progress?.Report(0f);
            SteamUGC.WorkshopItem item;
            lock (SteamUGC.Sync)
            {
                if (creatingNew)
                {
                    item = new SteamUGC.WorkshopItem { Id = SteamUGC.NewId(), Owner = SteamClient.SteamId.Value, ConsumerApp = consumerAppId?.Value ?? SteamClient.AppId.Value, Tags = new string[0] };
                    SteamUGC.Items[item.Id] = item;
                }
                else if (!fileId.HasValue || !SteamUGC.Items.TryGetValue(fileId.Value.Value, out item))
                {
                    return new PublishResult { Result = Result.FileNotFound, FileId = fileId ?? default };
                }
                else if (item.Owner != SteamClient.SteamId.Value)
                {
                    return new PublishResult { Result = Result.AccessDenied, FileId = item.Id };
                }

                item.Title = title ?? item.Title;
                item.Description = description ?? item.Description;
                item.MetaData = metaData ?? item.MetaData;
                item.Tags = tags?.ToArray() ?? item.Tags;
                item.Public = isPublic ?? item.Public;
                if (consumerAppId.HasValue)
                {
                    item.ConsumerApp = consumerAppId.Value.Value;
                }
            }

            if (contentFolder != null)
            {
                string target = SteamUGC.ContentDirectory(item.Id);
                if (System.IO.Directory.Exists(target))
                {
                    System.IO.Directory.Delete(target, true);
                }

                CopyDirectory(contentFolder, target);
            }

            progress?.Report(1f);
            return new PublishResult { Result = Result.OK, FileId = item.Id };
        }

        private static void CopyDirectory(string source, string target)
        {
            System.IO.Directory.CreateDirectory(target);
            foreach (string file in System.IO.Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }

            foreach (string directory in System.IO.Directory.GetDirectories(source))
            {
                CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }
    }
}
