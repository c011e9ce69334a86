/*
 * Keeps a list of the installed Steam Workshop items that the current user subscribes to for this
 * app, and answers directory and id lookups against it. The list is refetched on enable and on
 * every subscribe, install or unsubscribe event for this app id. Pages are requested one after
 * another on task continuations. The finished list is handed to Update through finishInMainThread,
 * so the list swap and the LevelListUpdated event happen on the main thread. fetchVersion lets a
 * newer fetch cut off an older page chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using UnityEngine;
using Path = System.IO.Path;

namespace Game.LevelStorage {
  public class SteamUGCStorageController : MonoBehaviour, ISteamUGCStorageController {
    public static ISteamUGCStorageController Instance;

    private const uint WorkshopAppId = Game.Steam.SteamController.MainAppId;

    /// <summary>
    /// Holds one pending action, set by a fetch continuation and run once by Update; a second
    /// assignment before Update runs replaces the first.
    /// </summary>
    private Action finishInMainThread;
    private int fetchVersion;

    /// <summary>
    /// The first instance survives scene loads; later duplicates are destroyed and return before
    /// subscribing, so the event handlers are added only once.
    /// </summary>
    private void Awake() {
      if (Instance == null) {
        // if not, set instance to this
        Instance = this;
        DontDestroyOnLoad(gameObject);
      } else if (Instance != this) {
        Destroy(gameObject);
        return;
      }

      SteamUGC.OnItemSubscribed += OnItemSubscribed;
      SteamUGC.OnItemInstalled += OnItemInstalled;
      SteamUGC.OnItemUnsubscribed += OnItemUnsubscribed;
    }
    
    private void OnEnable() {
      Fetch();
    }

    private void Update() {
      if (finishInMainThread == null) {
        return;
      }

      var finish = finishInMainThread;
      // The field is cleared before the call so the action does not run again next frame.
      finishInMainThread = null;
      finish();
    }

    private void OnItemSubscribed(AppId id, PublishedFileId fileId) {
      // Events for other app ids are ignored.
      if (id.Value != WorkshopAppId) {
        return;
      }

      Debug.Log($"Item subscribed {id}, {fileId}");
      Fetch();
    }

    private void OnItemInstalled(AppId id, PublishedFileId fileId) {
      if (id.Value != WorkshopAppId) {
        return;
      }

      Debug.Log($"Item installed {id}, {fileId}");
      Fetch();
    }

    private void OnItemUnsubscribed(AppId id, PublishedFileId fileId) {
      if (id.Value != WorkshopAppId) {
        return;
      }

      Debug.Log($"Item unsubscribed {id}, {fileId}");
      Fetch();
    }

    private void Fetch() {
      // Pages are gathered into a list of their own, which replaces the list on the main thread
      // once the last page arrives; until then callers see the previous list.
      FetchPage(1, new List<Item>(), ++fetchVersion);
    }

    /// <summary>
    /// Page numbering starts at 1. Installed entries of each non-empty page are appended and the
    /// next page is requested with the same list and version. A null result or an empty page
    /// publishes the list. For example, if pages 1 and 2 have entries and page 3 has none, three
    /// requests are made and the list is published after the third.
    /// </summary>
    private void FetchPage(int page, List<Item> items, int version) {
      var query = Query.Items;
      query = query.WhereUserSubscribed(SteamClient.SteamId);

      query.GetPageAsync(page)
        .ContinueWith(task => {
          // A paging chain that a later Fetch has replaced stops here.
          if (version != fetchVersion) {
            task.Result?.Dispose();
            return;
          }

          if (task.Result == null) {
            finishInMainThread = () => {
              workshopItems = items;
              Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelListUpdated);
            };
            return;
          }

          var result = task.Result.Value;

          if (result.ResultCount > 0) {
            // Only installed entries are kept, since the lookups below read each item's Directory.
            items.AddRange(result.Entries.Where(item => item.IsInstalled));
            FetchPage(page + 1, items, version);
          } else {
            finishInMainThread = () => {
              workshopItems = items;
              Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelListUpdated);
            };
          }

          result.Dispose();
        });
    }

    public string[] LevelDirPaths() {
      return workshopItems
        .Select(item => item.Directory)
        .ToArray();
    }

    /// <summary>
    /// Matches on the last path segment of each item's directory and returns null when none
    /// matches.
    /// </summary>
    public string LevelDirPath(string steamId) {
      return workshopItems
        .Select(item => item.Directory)
        .FirstOrDefault(str => Path.GetFileName(str) == steamId);
    }

    /// <summary>
    /// Looks items up by numeric published-file id; the default is returned when the id is not in
    /// the current list.
    /// </summary>
    public Item GetItemById(ulong steamId) {
      return workshopItems
        .FirstOrDefault(item => item.Id.Value == steamId);
    }

    public bool IsItemFetched(ulong steamId) {
      return workshopItems.Any(item => item.Id.Value == steamId);
    }

    /// <summary>
    /// Starts empty, so lookups made before the first fetch completes find nothing.
    /// </summary>
    private List<Item> workshopItems = new List<Item>();
  }
}
