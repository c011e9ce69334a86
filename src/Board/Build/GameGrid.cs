/*
 * Keeps the level as a jagged array of GridCells, with row 0 at the bottom, and turns player input
 * into edits of that grid and of the board objects built on it. LoadLevel and SavedGameGrid.Load
 * fill the grid, and ToCharMatrix writes it back as character rows. MyOnMouseOver and the click
 * handlers feed CellMouseEnter, CellMouseUpAsButton and CellMouseUpRightButton. These hand the
 * work to the IBuilder chosen by SetBuilder, or else run the TypeToBuild flows for tracks,
 * bulldozing, walls, platforms, autoblocks, freight platforms and coach yards. Multi-click actions
 * share currentlyBuiltTrack, bulldozeOrigin and the destinations set: a highlight pass fills the
 * set, and a later click acts only on a cell inside it. Costs and refunds go through
 * CurrencyWallet outside the editor, and their result is shown as scrolling text at the cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using Game.Building;
using Game.Building.Sensor;
using Game.Building.AutoBlock;
using Game.Building.Signal;
using Game.Building.Track;
using Game.Building.Tunnel;
using Game.Building.CoachYard;
using Game.Context;
using Game.Controller;
using Game.Hud.Detail;
using Game.Level;
using Game.Railroad;
using Game.Score;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Board.Build
{
/// <summary>
/// Controller that owns the grid cells of the current level and the build and bulldoze state
/// machine that works on them; other systems reach it through the dependency context (NewTrack
/// reads it as Ctx.Deps.GameGrid).
/// </summary>
public class GameGrid : AbstractController
{
    /// <summary>
    /// Older way of choosing the active tool; CellMouseEnter, the click handlers and the Can*
    /// checks still branch on it, and SetBuilder maps new-style builders back to one of these
    /// values; Nothing (0) means no tool is active.
    /// </summary>
    [Obsolete]
    public enum TypeToBuild
    {
        Nothing = 0,
        Track,
        Tunnel,
        ManualSemaphore,
        AutoSemaphore,
        ShuntingSemaphore,
        Bulldoze,
        Wall,
        RemoveWall,
        Platform,
        StationSign,
        AutoBlock,
        RoutingSensor,
        DepartureSensor,
        ArrivalSensor,
        TrackSpeedChange,
        FreightPlatform,
        CoachYard,
        Placeable,
    }

    /// <summary>
    /// Number of empty cells SavedGameGrid.Load creates before yielding a frame; 600 saved cells
    /// give four yields during allocation.
    /// </summary>
    private const int LoadingBatch = 150;
    /// <summary>
    /// Starting count of inner autoblock cells; the placed block spans size + 2 cells because a
    /// signal sits at each end, so 2 gives a 4-cell span, and DecreaseAutoBlockSize stops at 1.
    /// </summary>
    private const int DefaultAutoblockSize = 2;
    /// <summary>
    /// Starting platform length in cells, counting the two end signal cells; DecreasePlatformSize
    /// will not go below it.
    /// </summary>
    private const int DefaultPlatformSize = 6;

    [Header("Uncategorized")] public GridColors GridColors;

    public GameBoard GameBoard;

    public Wallet CurrencyWallet;

    public GameObject HighlightHolder;
    public BoxCollider2D GridCollider;

    public DetailPanel DetailPanel;

    public BoardTunnel TunnelForConnectorDisplay;

    [Header("Prefabs")] public BoardGridCell GridCellPrefab;
    public BoardTrack BoardTrackPrefab;
    public ScrollText ScrollTextPrefab;
    public CellCursor cellCursorPrefab;
    
    [Header("Camera")] public Camera MainCamera;
    public ICameraController CameraController;
    public BoardCamera BoardCamera;

    [Header("Background")] public Image GridBackgroundFull;
    public Image GridBackground;
    public SpriteRenderer Background;
    public SpriteRenderer BackgroundPattern;

    [Header("Building animations")] public ParticleSystem BuildParticlesMultiCell;

    [Header("Sounds")] public EventReference Build;
    public EventReference BuildComplete;
    public EventReference BulldozeComplete;
    public EventReference CannotBuild;
    
    /// <summary>
    /// Messages for refused actions, shown on the hover cursor or as a scrolling alert next to the
    /// cell.
    /// </summary>
    [Header("Localizations")] public CachedLocalizedString LsOccupiedOrAllocated;
    public CachedLocalizedString LsTooFarFromStation;
    public CachedLocalizedString LsBorderStation;
    public CachedLocalizedString LsUseSameTrackSpeed;
    public CachedLocalizedString LsNotBuiltFromInventory;
    public CachedLocalizedString LsInventoryMismatch;
    public CachedLocalizedString LsNoDestinations;
    public CachedLocalizedString LsImpossibleBuildOnPlatform;
    public CachedLocalizedString LsImpossibleBuildOnSink;
    public CachedLocalizedString LsNoMoney;
    public CachedLocalizedString LsNoItemInInventory;
    public CachedLocalizedString LsNotEmpty;
    public CachedLocalizedString LsCantBuildDuringStory;

    /// <summary>
    /// Reasons shown when a track speed change is refused; UpgradeConnectionSpeed maps each
    /// ConnectionUpgradability value onto one of them.
    /// </summary>
    public CachedLocalizedString LsTrackInactive;
    public CachedLocalizedString LsTrackMaxSpeedReached;
    public CachedLocalizedString LsTrackSpeedNotUnlocked;
    public CachedLocalizedString LsInsufficientFunds;
    public CachedLocalizedString LsRightClickToDowngrade;


    
    
    /// <summary>
    /// Optional external gate for every action; returning false blocks hover feedback and clicks
    /// for that tool and cell, null allows everything, and Clear resets it to null.
    /// </summary>
    public Func<TypeToBuild, GridCell, bool> BuildingConstraint;

    /// <summary>
    /// Cells currently highlighted as valid second-click targets of a track being drawn or a
    /// pending bulldoze; the clicks act only on members, and ClearDestinations restores their
    /// colour and empties the set.
    /// </summary>
    private readonly HashSet<GridCell> destinations = new HashSet<GridCell>();

    /// <summary>
    /// Indexed [row][column] with row 0 at the bottom, because LoadLevel reads the text rows in
    /// reverse order.
    /// </summary>
    private GridCell[][] cells;
    /// <summary>
    /// Track being drawn: set by StartTrack and cleared by FinishTrack; UpdateEndpoint reads it to
    /// connect the new track at its ends.
    /// </summary>
    private NewTrack currentlyBuiltTrack;
    /// <summary>
    /// First cell of a two-click bulldoze; non-null means the next click on a highlighted cell
    /// removes the track between the two.
    /// </summary>
    private GridCell bulldozeOrigin;
    /// <summary>
    /// Sentinel cell with Wall content, returned by GetGridCell for missing or out-of-range
    /// positions so callers get an obstacle instead of null.
    /// </summary>
    private GridCell voidCell;
    /// <summary>
    /// Cell under the pointer between CellMouseEnter and CellMouseExit; FixedUpdate re-evaluates it
    /// every tick.
    /// </summary>
    private GridCell currentCell;
    /// <summary>
    /// Main hover cursor, created on first use in UpdateCellCursor and then moved from cell to
    /// cell; extra preview cursors are separate objects.
    /// </summary>
    private CellCursor cellCursor;
    /// <summary>
    /// Speed index given to new tracks; a new track may start from or end on an existing track end
    /// only if that track has the same index.
    /// </summary>
    private int trackToBuildSpeedIndex;

    public TypeToBuild CurrentTypeToBuild;

    /// <summary>
    /// New-style builder; when it is set, hover and clicks go to it before any TypeToBuild branch
    /// is considered.
    /// </summary>
    public IBuilder CurrentBuilder;
    /// <summary>
    /// Item charged or refunded by the wallet for old-style builds such as track segments, freight
    /// platforms and coach yards.
    /// </summary>
    public IBuildingItem CurrentBuildingItem; // for wallet

    /// <summary>
    /// Station, platform number and sink flags set by BuildPlatform or BuildStationSign and read
    /// when the platform or sign is placed.
    /// </summary>
    private Station stationForBuild;
    private int platformNum;
    private bool eastPlatformSink;
    private bool westPlatformSink;

    /// <summary>
    /// Last cell that got an enter event, so MyOnMouseOver can send it an exit before entering the
    /// next one.
    /// </summary>
    private GridCell mouseOverCell;
    /// <summary>
    /// Set by Show and cleared by Hide; while false, every mouse entry point returns at once.
    /// </summary>
    private bool mouseActionsEnabled;
    /// <summary>
    /// Cached in Show from the game mode; in the editor no money or inventory is checked, charged
    /// or displayed.
    /// </summary>
    private bool inEditor;
    private int autoblockSize = DefaultAutoblockSize;
    private int platformSize = DefaultPlatformSize;

    /// <summary>
    /// Running dust tween; PlayBuildDustAnimation completes it before starting another, and
    /// OnDestroy kills it.
    /// </summary>
    private Sequence buildAnimationSequence;
    /// <summary>
    /// True when the pending bulldoze was started with the right button; a later right click then
    /// does not cancel it the way it cancels a left-started one.
    /// </summary>
    private bool bulldozeWithRight;

    /// <summary>
    /// World size of the clickable grid area, 96 units per cell plus one margin cell, with a floor
    /// of 100 cells per axis; set in AdjustSize.
    /// </summary>
    public Vector2 Size { get; private set; }
    public int AutoBlockSize => autoblockSize;

    /// <summary>
    /// Raycast mask limited to the Tracks and TunnelPortals layers, used while changing track speed
    /// so that clicks hit connections, not cells.
    /// </summary>
    private LayerMask changeSpeedLayerMask;
    public GridCell[][] Cells => cells;

    public List<Vector2> CurrentlyBuiltTrackBendPoints => currentlyBuiltTrack?.Bendpoints;

    /// <summary>
    /// Wires the camera controller, builds the void sentinel, requests the listed localized strings
    /// once with the results discarded, and applies the background colours.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        CameraController = Deps.CameraController;
        // The sentinel sits at (0, 0) but is never stored in cells, so an Equals check against it
        // cannot match a real cell.
        voidCell = new GridCell();
        voidCell.InitCell(0, 0, this);
        voidCell.Content = GridCell.ContentType.Wall;
        LsOccupiedOrAllocated.GetLocalizedString();
        LsTooFarFromStation.GetLocalizedString();
        LsUseSameTrackSpeed.GetLocalizedString();
        LsNoDestinations.GetLocalizedString();
        LsInventoryMismatch.GetLocalizedString();
        LsNoMoney.GetLocalizedString();
        LsNotEmpty.GetLocalizedString();
        LsTrackMaxSpeedReached.GetLocalizedString();
        LsTrackSpeedNotUnlocked.GetLocalizedString();
        LsInsufficientFunds.GetLocalizedString();
        LsRightClickToDowngrade.GetLocalizedString();
        UpdateBackground();
        changeSpeedLayerMask = LayerMask.GetMask("Tracks", "TunnelPortals");
    }

    /// <summary>
    /// Subscription is paired with OnDisable so a disabled grid does not react to settings changes.
    /// </summary>
    private void OnEnable()
    {
        Deps.EventManager.SettingsChanged += UpdateSettings;
    }

    private void OnDisable()
    {
        Deps.EventManager.SettingsChanged -= UpdateSettings;
    }

    private void OnDestroy()
    {
        buildAnimationSequence?.Kill();
    }
    
    /// <summary>
    /// The size keys only mean something for the autoblock and platform tools; in other modes the
    /// call does nothing.
    /// </summary>
    public void OnSizeDecrease()
    {
        if (CurrentTypeToBuild == TypeToBuild.AutoBlock)
        {
            DecreaseAutoBlockSize();
        }
        else if (CurrentTypeToBuild == TypeToBuild.Platform)
        {
            DecreasePlatformSize();
        }
    }

    public void OnSizeIncrease()
    {
        if (CurrentTypeToBuild == TypeToBuild.AutoBlock)
        {
            IncreaseAutoBlockSize();
        }
        else if (CurrentTypeToBuild == TypeToBuild.Platform)
        {
            IncreasePlatformSize();
        }
    }

    private void UpdateSettings()
    {
        UpdateBackground();
    }

    /// <summary>
    /// Coroutine that rebuilds the cell grid from the level's character rows, reusing existing
    /// GridCell objects when the shape is unchanged. A character index i and a grid column advance
    /// separately, because tunnel portal and signal glyphs follow the cell they belong to and take
    /// no column of their own.
    /// </summary>
    public IEnumerator LoadLevel(RailNetwork railNetwork)
    {
       var resolveObsoleteSemaphoreConnections = new HashSet<GridCell> ();

        var levelRows = railNetwork.Grid.Length;
        
        var maxColumns = railNetwork.Grid.Max(s => s.Length);
        // Width in text elements, so a combining mark counts together with its base character; a
        // row of three chars, one of them a combining accent, is two columns wide.
        var maxColumnsWithoutCombining = railNetwork.Grid.Max(t => StringInfo.ParseCombiningCharacters(new string(t)).Length);

        var reinitialize = false;
        // The existing arrays are reused only when the row count and the one common row length
        // both match; otherwise fresh rows are allocated and every cell is created anew.
        if (cells == null || cells.Length != levelRows || 
            cells.Select(r => r.Length).Distinct().Single() != maxColumnsWithoutCombining)
        {
            cells = new GridCell[levelRows][];
            reinitialize = true;
        }

        for (var row = 0; row < levelRows; row++)
        {
            // Yields a frame whenever the base controller's IsEnoughForFrame reports true,
            // spreading a large level over several frames.
            if (IsEnoughForFrame)
            {
                yield return null;
            }
            // Text rows run top-down while grid rows run bottom-up: with 10 rows, grid row 0 reads
            // text row 9.
            var array = railNetwork.Grid[levelRows - row - 1];
            if (reinitialize)
            {
                cells[row] = new GridCell[maxColumnsWithoutCombining];
            }
            var column = 0;
            GridCell cell = null;

            var i = 0;
            var hasTunnelPortalAtEastEdge = false;
            // The loop may run one step past the last column when a portal glyph follows the last
            // cell, so that glyph still gets attached to it.
            while (column < maxColumnsWithoutCombining || hasTunnelPortalAtEastEdge)
            {
                hasTunnelPortalAtEastEdge = false;
                // Past the end of a short row the current symbol becomes char 0 (an empty cell)
                // and the lookahead becomes a space, which is neither a portal nor a signal glyph.
                var currentSymbol = i >= array.Length ? (char) 0 : array[i];
                var nextSymbol = i + 1 >= array.Length ? ' ' : array[i + 1];
                i++;

                // Looks ahead at the last column so a portal glyph after it keeps the loop running
                // for one more pass.
                if (column == maxColumnsWithoutCombining - 1 && DecodeTunnelPortalGlyph(nextSymbol) != null)
                {
                    hasTunnelPortalAtEastEdge = true;
                }
                
                int? tunnelPortalId = DecodeTunnelPortalGlyph(currentSymbol);
                // A portal glyph marks the previous cell as a tunnel portal with the decoded id
                // and then skips column++, so the next character lands in the same column
                // sequence.
                if (tunnelPortalId != null)
                {
                    if (cell != null)
                    {
                        cell.Content = GridCell.ContentType.TunnelPortal;
                        cell.ContentId = tunnelPortalId;
                    }
                    continue;
                }
                
                
                // New cells are made when the array was reallocated or a slot is still empty;
                // otherwise the old GridCell is reused and overwritten below.
                if (reinitialize || cells[row][column] == null)
                {
                    cell = new GridCell();
                    cell.InitCell(column, row, this);
                    cells[row][column] = cell;
                }
                else
                {
                    cell = cells[row][column];
                }

                var content = DetermineContent(currentSymbol, nextSymbol);
                cell.Symbol = currentSymbol;
                // A known track glyph sets the track bits directly; platforms and autoblock cells
                // get a straight east-west pair because their letters carry no track shape.
                if (TrackDefinition.PossibleTracks.ContainsKey(currentSymbol))
                {
                    cell.Tracks = TrackDefinition.PossibleTracks[currentSymbol];
                }
                else if (content == GridCell.ContentType.Platform ||
                         content == GridCell.ContentType.AutoBlock ||
                         content == GridCell.ContentType.AutoBlockRoutingSensor ||
                         content == GridCell.ContentType.AutoBlockArrivalSensor ||
                         content == GridCell.ContentType.AutoBlockBothSensors)
                {
                    cell.Tracks = (byte) (TrackDefinition.DirectionMasks[GridDirection.E] |
                                          TrackDefinition.DirectionMasks[GridDirection.W]);
                }

                cell.Content = content;
                // A signal glyph after the cell's character overrides the content with the signal
                // type and is consumed through the extra i++, so it takes no column.
                if (IsSignalGlyph(nextSymbol))
                {
                    // it's a semaphore
                    if (cell == null)
                    {
                        continue;
                    }
                    cell.Content = TrackDefinition.SignalContentMap[nextSymbol];
                    i++;
                }
                // Semaphores are gathered for a pass after all rows exist, since their neighbours
                // may not be loaded yet.
                if (cell.IsSemaphore())
                {
                    resolveObsoleteSemaphoreConnections.Add(cell);
                }

                column++;
            }
        }
        // Adds the track stub from each semaphore toward an east or west neighbour whose track
        // points back at it, so signals in the matrix join the adjacent track.
        foreach (var item in resolveObsoleteSemaphoreConnections)
        {
            if (item.Move(GridDirection.E).HasTrack(GridDirection.W))
            {
                item.AddTrack(GridDirection.E);
            }
            if (item.Move(GridDirection.W).HasTrack(GridDirection.E))
            {
                item.AddTrack(GridDirection.W);
            }
        }
        // Sizes the collider and backgrounds from the real row count and the text-element width.
        AdjustSize(cells.Length, maxColumnsWithoutCombining);
    }

    private static bool IsSignalGlyph(char symbol) =>
        TrackDefinition.SignalContentMap.Keys.Contains(symbol);

    /// <summary>
    /// Portal glyphs lie in a contiguous char range, and the id is the offset from its start:
    /// EncodeFrom + 3 gives 3, and a char outside the range gives null.
    /// </summary>
    private static int? DecodeTunnelPortalGlyph(char symbol) =>
        symbol >= Tunnel.EncodeFrom && symbol <= Tunnel.EncodeTo ? symbol - Tunnel.EncodeFrom : (int?) null;

    /// <summary>
    /// Inverse of DecodeTunnelPortalGlyph, used by ToCharMatrix to write the portal suffix.
    /// </summary>
    private static char EncodeTunnelPortalGlyph(int contentId) => (char) (contentId + Tunnel.EncodeFrom);

    /// <summary>
    /// Serializes the grid back to character rows in the same layout LoadLevel reads: rows flipped
    /// back to top-down, one character per cell plus an optional suffix glyph, and rows padded to
    /// equal length.
    /// </summary>
    public char[][] ToCharMatrix()
    {
        var charList = new List<List<char>>();
        foreach (var gridCells in cells.Reverse())
        {
            var charRow = new List<char>();
            if (gridCells == null)
            {
                // A missing row is written as a single space and padded out with char 0 like the
                // other short rows.
                charRow.Add(' ');
                charList.Add(charRow);
                continue;
            }
            foreach (var gridCell in gridCells)
            {
                if (gridCell == null)
                {
                    charRow.Add(' ');
                    continue;
                }
                // Start from the content's own character, then let the checks below replace it.
                var symbol = TrackDefinition.ContentMapReversed.ContainsKey(gridCell.Content)
                    ? TrackDefinition.ContentMapReversed[gridCell.Content]
                    : ' ';
                // Cells whose meaning lies in their track shape (plain tracks, signals, portals,
                // freight platforms, coach yards, track accessories) write the track glyph; the
                // content is carried by the suffix added further down.
                if ((gridCell.Content == GridCell.ContentType.Null || gridCell.IsSemaphore() || gridCell.IsTunnelPortal() || gridCell.IsFreightPlatform() ||
                     gridCell.IsCoachYard() || gridCell.IsTrackAccessory()) && gridCell.HasTracks() &&
                    TrackDefinition.PossibleTracksReversed.ContainsKey(gridCell.Tracks))
                {
                    symbol = TrackDefinition.PossibleTracksReversed[gridCell.Tracks];
                }
                // Signs, walls, fake walls, platforms and autoblocks keep the exact char they were
                // loaded or built with, such as a station letter.
                if (gridCell.Symbol != 0 && 
                    (gridCell.Content == GridCell.ContentType.Sign || gridCell.Content == GridCell.ContentType.Wall ||
                     gridCell.Content == GridCell.ContentType.FakeWall || gridCell.Content == GridCell.ContentType.Platform ||
                     gridCell.Content == GridCell.ContentType.AutoBlock))
                {
                    symbol = gridCell.Symbol;
                }
                // A departure sensor is written as a platform character followed by the sensor
                // suffix from SignalMapReversed.
                if (gridCell.Content == GridCell.ContentType.DepartureSensor)
                {
                    symbol = TrackDefinition.ContentMapReversed[GridCell.ContentType.Platform];
                }
                charRow.Add(symbol);
                // Suffixes follow the cell's own character in the same order LoadLevel expects:
                // signal glyph, portal id glyph, or entry/accessory glyph.
                if (gridCell.IsSemaphore())
                {
                    charRow.Add(TrackDefinition.SignalMapReversed[gridCell.Content]);
                }
                if (gridCell.IsTunnelPortal())
                {
                    charRow.Add(EncodeTunnelPortalGlyph(gridCell.ContentId.Value));
                }
                if (gridCell.IsFreightPlatform() || gridCell.IsCoachYard() || gridCell.IsTrackAccessory() || gridCell.Content == GridCell.ContentType.DepartureSensor)
                {
                    charRow.Add(TrackDefinition.SignalMapReversed[gridCell.Content]);
                }
            }
            charList.Add(charRow);
        }
        // Shorter rows are padded with char 0, the default of the new char array; LoadLevel reads
        // char 0 as an empty cell.
        var maxCount = charList.Max(row => row.Count);

        var charMatrix = new char[charList.Count][];
        for (var i = 0; i < charList.Count; i++)
        {
            charMatrix[i] = new char[maxCount];
            Array.Copy(charList[i].ToArray(), charMatrix[i], charList[i].Count);
        }
        return charMatrix;
    }

    /// <summary>
    /// Bounds of the bounding box around the grid cells, for computing width/height of the portals.
    /// Measured in Level.matrix cells, origin is bottom-left. 
    /// </summary>
    public int[] NonEmptyArea
    {
        // Returns [minRow, maxCol, maxRow, minCol]; SearchConnector depends on this order. On a
        // fully empty grid minRow equals the row count and maxRow is -1, so every cell counts as
        // outside.
        get
        {
            bool Empty(GridCell[] array) => array == null || array.All(cell => cell.IsEmptySpace());
            // Counts how many leading rows, or columns after transposing, are entirely empty space
            // or missing.
            int CountLeadingEmpty(IEnumerable<GridCell[]> gridCells) => gridCells.TakeWhile(Empty).Count();

            var minRow = CountLeadingEmpty(cells);
            var maxRow = cells.Length - CountLeadingEmpty(cells.Reverse()) - 1;

            var transposed = Transposed();
            var minCol = CountLeadingEmpty(transposed);
            var maxCol = transposed.Length - CountLeadingEmpty(transposed.Reverse()) - 1;
            return new[] { minRow, maxCol, maxRow, minCol };
        }
    }

    /// <summary>
    /// Column-major copy sized by the longest row; slots past the end of a shorter row stay null.
    /// </summary>
    private GridCell[][] Transposed()
    {
        // Max() not memoized because of TunnelPortals assumptions,
        // so keeping it consistent
        int maxRowLength = cells.Max(row => row.Length);
        var transposed = new GridCell[maxRowLength][];
        for (var i = 0; i < maxRowLength; i++)
        {
            transposed[i] = new GridCell[cells.Length];
        }
        for (var i = 0; i < cells.Length; i++)
        {
            var element = cells[i];
            for (var j = 0; j < element.Length; j++)
            {
                transposed[j][i] = element[j];
            }
        }
        return transposed;
    }

    /// <summary>
    /// Maps one level character to a content type, using the next character to tell station-related
    /// uses of a letter apart.
    /// </summary>
    private static GridCell.ContentType DetermineContent(char c, char nextChar)
    {
        if (Ctx.Deps.GameBoard.IsPlatformNumberIndication(c))
        {
            return GridCell.ContentType.Platform;
        }
        // A station letter means a platform when a platform number follows, an autoblock when one
        // of the listed track glyphs follows, and a plain sign otherwise.
        if (Ctx.Deps.GameBoard.IsStationIndication(c))
        {
            if (Ctx.Deps.GameBoard.IsPlatformNumberIndication(nextChar))
            {
                return GridCell.ContentType.Platform;
            }
            switch (nextChar)
            {
                case '-':
                case '=':
                case '>':
                case ']':
                case ')':
                case 'Ϗ':
                case 'ϓ':
                    return GridCell.ContentType.AutoBlock;
                default:
                    return GridCell.ContentType.Sign;
            }
        }
        return TrackDefinition.ContentMap.ContainsKey(c) ? TrackDefinition.ContentMap[c] : GridCell.ContentType.Null;
    }

    /// <summary>
    /// Leaves build mode: restores every cell's colour, drops the active tool, stops mouse handling
    /// and swaps the full grid background for the plain one.
    /// </summary>
    public void Hide()
    {
        if (cells != null)
        {
            for (var i = 0; i < cells.Length; i++)
            {
                for (var j = 0; j < cells[i].Length; j++)
                {
                    cells[i][j]?.ResetColor();
                }
            }
        }
        SetTypeToBuild(TypeToBuild.Nothing);
        mouseActionsEnabled = false;
        GridBackgroundFull.gameObject.SetActive(false);
        GridBackground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns on mouse handling and the full grid background, and caches whether the editor is
    /// running for the wallet checks.
    /// </summary>
    public void Show()
    {
        mouseActionsEnabled = true;
        GridBackgroundFull.gameObject.SetActive(true);
        GridBackground.gameObject.SetActive(false);
        inEditor = Deps.CurrentMode == GameMode.Editor;
    }

    /// <summary>
    /// Tears down the level grid: destroys the cells, discards a half-drawn track, clears the
    /// builder and resets the size settings. FinishBulldoze runs before cells is dropped so the
    /// bulldoze origin can still reset its colour.
    /// </summary>
    public void Clear()
    {
        BuildingConstraint = null;
        if (cells == null)
        {
            return;
        }
        foreach (var gridCells in cells)
        {
            if (gridCells == null)
            {
                continue;
            }
            foreach (var gridCell in gridCells)
            {
                gridCell?.Destroy();
            }
        }
        if (currentlyBuiltTrack != null)
        {
            currentlyBuiltTrack.NewBoardTrack.Clear();
            currentlyBuiltTrack.Origin.ResetColor();
            currentlyBuiltTrack = null;
        }
        mouseOverCell = null;
        CurrentBuilder?.OnClear();
        CurrentBuilder = null;
        autoblockSize = DefaultAutoblockSize;
        platformSize = DefaultPlatformSize;
        FinishBulldoze();
        cells = null;
        nonEmptyAreaCache = null;
        buildAnimationSequence.Complete(true);
    }

    /// <summary>
    /// Re-checks the hovered cell every physics tick so the cursor follows changes such as funds or
    /// occupancy without the pointer moving.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (currentCell == null)
        {
            return;
        }
        if (RefreshBuildConstraint())
        {
            return;
        }
        if (CurrentBuilder == null)
        {
            return;
        }
        CurrentBuilder.OnFixedUpdate();
        RefreshUiByBuilder();
    }

    /// <summary>
    /// Computes hover feedback for a cell. The first matching branch wins: builder, then an active
    /// track or bulldoze (which only marks highlighted targets), then the tool-specific checks. The
    /// cursor is moved to the cell before any test, so even a blocked cell shows it.
    /// </summary>
    public void CellMouseEnter(GridCell gridCell)
    {
        var cellCursor = UpdateCellCursor(gridCell);
        currentCell = gridCell;
        if (RefreshBuildConstraint())
        {
            return;
        }
        if (CurrentBuilder != null)
        {
            CurrentBuilder.OnCellEnter(gridCell.GetPoint());
            RefreshUiByBuilder();
        }
        else if (currentlyBuiltTrack != null || bulldozeOrigin != null)
        {
            if (destinations.Contains(gridCell))
            {
                cellCursor.ShowPossible();
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.Track)
        {
            // Track hover starts from a clean highlight set, because the destinations previewed
            // below depend on the hovered cell.
            ClearDestinations();
            var possibleTrackDirections = gridCell.PossibleTrackDirections();
            // When the start is refused, the cursor shows the first reason that applies, in the
            // order written: occupied, no direction, inventory mismatch, speed mismatch.
            if (!CanBuildTrackFrom(gridCell))
            {
                if (!gridCell.IsFree())
                {
                    cellCursor.ShowImpossible(LsOccupiedOrAllocated.GetLocalizedString());
                }
                else if (possibleTrackDirections.Count == 0)
                {
                    if (gridCell.IsPlatform())
                    {
                        cellCursor.ShowImpossible(LsImpossibleBuildOnPlatform.GetLocalizedString());
                    }
                    else if (gridCell.IsSink())
                    {
                        cellCursor.ShowImpossible(LsImpossibleBuildOnSink.GetLocalizedString());
                    }
                    else
                    {
                        cellCursor.ShowImpossible(LsNoDestinations.GetLocalizedString());
                    }
                }
                else if (!CheckTrackFromInventoryEnd(gridCell))
                {
                    cellCursor.ShowImpossible(LsInventoryMismatch.GetLocalizedString());
                }
                else if (gridCell.IsTrackEnd() && gridCell.GetBoardTrack().Track.MaxSpeedIdx != trackToBuildSpeedIndex)
                {
                    cellCursor.ShowImpossible(LsUseSameTrackSpeed.GetLocalizedString());
                }
                else if (IsBuildingFromInventory() && gridCell.IsTrackEnd() &&
                         !gridCell.GetBoardTrack().Track.BuiltFromInventory)
                {
                    cellCursor.ShowImpossible(LsInventoryMismatch.GetLocalizedString());
                }
            }
            else
            {
                cellCursor.ShowPossible();
                // Previews the first cell in each allowed direction where a track started here
                // could reach, by highlighting it.
                foreach (var possibleTrackDirection in possibleTrackDirections)
                {
                    GridCell possibleBuildDestination = gridCell.Move(possibleTrackDirection);
                    if (CanBuildNewTrackTo(possibleBuildDestination, possibleTrackDirection.Opposite(), null,
                        gridCell.GetBoardTrack(), gridCell.IsTrackEnd()))
                    {
                        HighlightForBuild(possibleBuildDestination);
                    }
                }
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.Bulldoze)
        {
            // Bulldozer components on the cell get first say; the generic track checks run only
            // when none of them decided.
            if (HighlightForBulldozingWithBulldozers(gridCell, cellCursor))
            {
                return;
            }

            HighlightForBulldozingWithoutBulldozers(gridCell, cellCursor);
        }
        else if (CanBuildWallFrom(gridCell))
        {
            cellCursor.ShowPossible();
        }
        else if (CanRemoveWall(gridCell))
        {
            cellCursor.ShowPossible();
        }
        else if (CanBuildPlatform(gridCell, platformSize))
        {
            cellCursor.ShowPossible();
            var next = gridCell;
            for (var i = 0; i < platformSize - 1; i++)
            {
                next = next.Move(GridDirection.E);
                UpdateCellCursor(next, true).ShowPossible();
            }
        }
        else if (CanBuildStationSign(gridCell))
        {
            cellCursor.ShowPossible();
        }
        else if (CanBuildAutoBlock(gridCell, autoblockSize))
        {
            var next = gridCell;
            cellCursor.ShowPossible();
            for (var i = 0; i < autoblockSize + 1; i++)
            {
                next = next.Move(GridDirection.E);
                UpdateCellCursor(next, true).ShowPossible();
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.TrackSpeedChange)
        {
            if (!gridCell.IsFree())
            {
                cellCursor.ShowImpossible(LsOccupiedOrAllocated.GetLocalizedString());
            }
            else
            {
                cellCursor.Hide();
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.FreightPlatform)
        {
            var station = FindStationAround(gridCell);
            if (station != null && (CanBuildFreightPlatform(gridCell)))
            {
                cellCursor.ShowPossible(station.Name);
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.CoachYard)
        {
            var station = FindStationAround(gridCell);
            if (CanBuildCoachYard(gridCell, station))
            {
                cellCursor.ShowPossible(station.Name);
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.Nothing)
        {
            cellCursor.Hide();
        }

        // When the cursor reports it is not Instrumented after the branches above, it falls back
        // to an impossible state with no message.
        if (!cellCursor.Instrumented)
        {
            cellCursor.ShowImpossible(null);
        }
    }

    /// <summary>
    /// Returns true when BuildingConstraint rejects the current tool on the current cell, after
    /// showing the refusal on the cursor; callers then skip their usual hover logic. No tool or no
    /// constraint means no block.
    /// </summary>
    private bool RefreshBuildConstraint()
    {
        if (CurrentTypeToBuild == TypeToBuild.Nothing)
        {
            return false;
        }
        if (BuildingConstraint?.Invoke(CurrentTypeToBuild, currentCell) ?? true)
        {
            return false;
        }
        if (cellCursor == null)
        {
            return false;
        }
        // During an active story chapter the refusal explains that building is locked; otherwise
        // the cursor is shown blocked with no text.
        if (Deps.StoryController?.ActiveChapter != null)
        {
            cellCursor.ShowImpossible(LsCantBuildDuringStory);
        }
        else
        {
            cellCursor.ShowImpossible(null);
        }
        return true;
    }

    /// <summary>
    /// Shows whether the current builder can act, preferring the builder's own message, then the
    /// wallet price when economy is on, then a plain "possible" state.
    /// </summary>
    private void RefreshUiByBuilder()
    {
        if (cellCursor == null || cellCursor.gameObject == null)
        {
            return;
        }
        if (CurrentBuilder.CanBuild())
        {
            if (CurrentBuilder.BuildingMessage() != null)
            {
                cellCursor.ShowPossible(CurrentBuilder.BuildingMessage());
            }
            else if (IsBuildingFromWallet())
            {
                cellCursor.ShowPossible(CurrencyWallet.AmountToPay(CurrentBuilder));
            }
            else
            {
                cellCursor.ShowPossible();
            }
        }
        else
        {
            cellCursor.ShowImpossible(CurrentBuilder.BuildingMessage());
        }
    }

    /// <summary>
    /// Lets each bulldozer on the cell decide in turn: the first that can bulldoze shows "possible"
    /// with its refund, and one that cannot and does not descend ends the search with its message.
    /// Otherwise the first refusal message is shown. Returns true when the outcome is final.
    /// </summary>
    private bool HighlightForBulldozingWithBulldozers(GridCell gridCell, CellCursor cellCursor)
    {
        CachedLocalizedString lastCantBulldozeMessage = null;
        foreach (var b in FindBulldozers(gridCell))
        {
            b.OnCellEnter();
            if (b.CanBulldoze())
            {
                if (IsBuildingFromWallet())
                {
                    cellCursor.ShowPossible(CurrencyWallet.AmountToRefund(b));
                }
                else
                {
                    cellCursor.ShowPossible();
                }
                return true;
            }
            if (lastCantBulldozeMessage == null)
            {
                lastCantBulldozeMessage = b.CantBulldozeMessage();
            }
            if (!b.ShallDescend())
            {
                cellCursor.ShowImpossible(b.CantBulldozeMessage());
                return true;
            }
        }

        if (lastCantBulldozeMessage != null)
        {
            cellCursor.ShowImpossible(lastCantBulldozeMessage);
        }
        return false;
    }

    /// <summary>
    /// Fallback feedback when no bulldozer decided: possible, occupied, or track not built from
    /// inventory.
    /// </summary>
    private void HighlightForBulldozingWithoutBulldozers(GridCell gridCell, CellCursor cellCursor)
    {
        if (CanBulldozeFromWithoutBulldozers(gridCell))
        {
            cellCursor.ShowPossible();
        }
        else if (!gridCell.IsFree())
        {
            cellCursor.ShowImpossible(LsOccupiedOrAllocated);
        }
        else if (gridCell.PossibleBulldozeDirections().Count > 0 && !CheckNodesFromInventory(gridCell))
        {
            cellCursor.ShowImpossible(LsNotBuiltFromInventory);
        }
    }

    /// <summary>
    /// Same walk over bulldozers as the hover version, but it acts: charges or refunds outside the
    /// editor, bulldozes, refreshes hover and plays the sound. Returns false when no bulldozer
    /// acted, so the caller can try its own removals.
    /// </summary>
    private bool Bulldoze(GridCell gridCell)
    {
        CachedLocalizedString lastCantBulldozeMessage = null;
        foreach (var b in FindBulldozers(gridCell))
        {
            b.OnCellEnter();
            if (b.CanBulldoze())
            {
                if (!inEditor)
                {
                    var change = CurrencyWallet.Bulldoze(b);
                    ShowMoneyAndInventoryChange(gridCell, in change);
                }
                b.Bulldoze();
                RefreshMouseOver();
                PlayBulldozeCompleteSound();
                return true;
            }
            if (lastCantBulldozeMessage == null)
            {
                lastCantBulldozeMessage = b.CantBulldozeMessage();
            }
            if (!b.ShallDescend())
            {
                ShowBuildAlert(gridCell, lastCantBulldozeMessage);
                return true;
            }
        }

        // Autoblock cells get no alert here because the caller removes them through its own
        // branch.
        if (lastCantBulldozeMessage != null && !gridCell.IsPartOfAutoBlock())
        {
            ShowBuildAlert(gridCell, lastCantBulldozeMessage);
        }
        return false;
    }

    private static IEnumerable<IBulldozer> FindBulldozers(GridCell gridCell) =>
        GridCell.GetObjects<IBulldozer>(gridCell.GetPoint());

    /// <summary>
    /// Extra cursors are new instances under HighlightHolder and are removed by ClearHighlights;
    /// the main cursor is created once and then only moved.
    /// </summary>
    private CellCursor UpdateCellCursor(GridCell gridCell, bool showAsExtraCursor = false)
    {
        if (showAsExtraCursor)
        {
            var obj = Instantiate(cellCursorPrefab, HighlightHolder.transform);
            obj.transform.localPosition = gridCell.WorldPosition; 
            return obj;
        }

        if (cellCursor == null)
        {
            cellCursor = Instantiate(cellCursorPrefab, HighlightHolder.transform);
            cellCursor.transform.localPosition = gridCell.WorldPosition;
        }
        else
        {
            cellCursor.Move(gridCell.WorldPosition);
        }
        return cellCursor;
    }

    /// <summary>
    /// Removes preview cursors under HighlightHolder; the child matched against the main cursor is
    /// hidden instead of destroyed.
    /// </summary>
    private void ClearHighlights()
    {
        foreach (Transform child in HighlightHolder.transform)
        {
            if (child == cellCursor)
            {
                cellCursor.Hide();
            }
            else
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Ends hover on a cell. A highlighted destination keeps its colour, and so do the origin of
    /// the track or bulldoze in progress. For platform and autoblock previews the main cursor
    /// reference is dropped and the extras cleared, so the next enter creates a fresh cursor.
    /// </summary>
    public void CellMouseExit(GridCell gridCell)
    {
        if (CurrentBuilder != null)
        {
            CurrentBuilder.OnCellExit();
        }
        else if (!destinations.Contains(gridCell))
        {
            if (CurrentTypeToBuild == TypeToBuild.Track && (currentlyBuiltTrack == null || !Equals(currentlyBuiltTrack.Origin, gridCell)) ||
                CurrentTypeToBuild == TypeToBuild.Bulldoze && !Equals(gridCell, bulldozeOrigin))
            {
                gridCell.ResetColor();
            }
            else if (CurrentTypeToBuild == TypeToBuild.Platform || CurrentTypeToBuild == TypeToBuild.AutoBlock)
            {
                cellCursor = null;
                ClearHighlights();
            }
        }
        currentCell = null;
    }

    /// <summary>
    /// Handles a primary click. It is async so that platform and autoblock placement can await the
    /// signal builder, and MyOnMouseOver runs it as a coroutine. BuildingConstraint is checked
    /// first and can veto the whole click.
    /// </summary>
    public async Task CellMouseUpAsButton(GridCell gridCell)
    {
        Debug.LogFormat("GridMouse: {0} [{1}]", gridCell.GetPoint(), CurrentTypeToBuild);
        if (CurrentTypeToBuild != TypeToBuild.Nothing)
        {
            if (BuildingConstraint?.Invoke(CurrentTypeToBuild, gridCell) == false)
            {
                return;
            }
        }
        // A bulldoze left pending while another tool is active is cancelled by the click instead
        // of building.
        if (bulldozeOrigin != null && CurrentTypeToBuild != TypeToBuild.Bulldoze)
        {
            FinishBulldoze();
            CurrentBuilder?.HighlightPossible();
        }
        else if (CurrentBuilder != null)
        {
            if (!CurrentBuilder.CanBuild())
            {
                ShowBuildAlert(gridCell, CurrentBuilder.BuildingMessage());
                return;
            }
            // On failure BuildWith has already shown the reason, so only a success refreshes the
            // hover state.
            if (!BuildWith(CurrentBuilder, gridCell))
            {
                return;
            }
            RefreshMouseOver();
        }
        else if (CurrentTypeToBuild == TypeToBuild.Track)
        {
            // First click starts a track from a valid cell; later clicks build to a highlighted
            // destination, unless either end has since become occupied or allocated (switches are
            // exempt).
            if (currentlyBuiltTrack == null)
            {
                if (CanBuildTrackFrom(gridCell))
                {
                    StartTrack(gridCell);
                }
            }
            else
            {
                var origin = currentlyBuiltTrack.Origin;
                if (!gridCell.IsFree() && !gridCell.IsSwitch())
                {
                    ShowBuildAlert(gridCell, LsOccupiedOrAllocated);
                }
                else if (!origin.IsFree() && !origin.IsSwitch())
                {
                    ShowBuildAlert(origin, LsOccupiedOrAllocated);
                }
                else if (currentlyBuiltTrack != null && destinations.Contains(gridCell))
                {
                    BuildTrack(gridCell);
                }
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.Bulldoze)
        {
            // Second click of a two-click bulldoze removes the track to a highlighted cell;
            // otherwise bulldozers, entry buildings and autoblocks get a chance, and a plain track
            // cell starts a new two-click bulldoze.
            if (bulldozeOrigin != null && destinations.Contains(gridCell))
            {
                BulldozeTrackWithFreeStateCheck(gridCell);
            }
            else if (!Bulldoze(gridCell))
            {
                if (gridCell.CanBulldozeFreightPlatformEntry())
                {
                    if (!CheckPointFromInventory(gridCell))
                    {
                        ShowBuildAlert(gridCell, LsNotBuiltFromInventory);
                        return;
                    }
                    RemoveFreightPlatform(gridCell);
                }
                else if (gridCell.CanBulldozeCoachYardEntry())
                {
                    if (!CheckPointFromInventory(gridCell))
                    {
                        ShowBuildAlert(gridCell, LsNotBuiltFromInventory);
                        return;
                    }
                    RemoveCoachYard(gridCell);
                }
                else if (inEditor && gridCell.IsPartOfAutoBlock())
                {
                    RemoveAutoBlock(gridCell);
                }
                else if (bulldozeOrigin == null && CanBulldozeFromWithoutBulldozers(gridCell))
                {
                    StartBulldoze(gridCell);
                    bulldozeWithRight = false;
                }
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.Wall && CanBuildWallFrom(gridCell))
        {
            PlaceWall(gridCell);
        }
        else if (CurrentTypeToBuild == TypeToBuild.RemoveWall && CanRemoveWall(gridCell))
        {
            RemoveWall(gridCell);
        }
        else if (CurrentTypeToBuild == TypeToBuild.Platform && CanBuildPlatform(gridCell, platformSize))
        {
            // The click is awaited so its placement finishes before the coroutine wrapping this
            // method completes.
            await PlacePlatform(gridCell);
        }
        else if (CurrentTypeToBuild == TypeToBuild.StationSign && CanBuildStationSign(gridCell))
        {
            PlaceStationSign(gridCell);
        }
        else if (CurrentTypeToBuild == TypeToBuild.AutoBlock && CanBuildAutoBlock(gridCell, autoblockSize))
        {
            await PlaceAutoBlock(gridCell, autoblockSize);
        }
        else if (CurrentTypeToBuild == TypeToBuild.FreightPlatform)
        {
            // Freight platforms and coach yards need a station within reach; coach yards also
            // refuse border stations and stations that already have one.
            var station = FindStationAround(gridCell);
            if (station == null)
            {
                ShowBuildAlert(gridCell, LsTooFarFromStation);
            }
            else if (CanBuildFreightPlatform(gridCell))
            {
                PlaceFreightPlatform(gridCell, station);
            }
        }
        else if (CurrentTypeToBuild == TypeToBuild.CoachYard)
        {
            var station = FindStationAround(gridCell);
            if (station == null)
            {
                ShowBuildAlert(gridCell, LsTooFarFromStation);
            }
            else if (station.BorderStation)
            {
                ShowBuildAlert(gridCell, LsBorderStation);
            }
            else if (CanBuildCoachYard(gridCell, station))
            {
                PlaceCoachYard(gridCell, station);
            }
        }
    }

    /// <summary>
    /// Runs one builder action at a cell: positions the builder, then outside the editor checks and
    /// charges the wallet before building. Returns false, with a no-money alert, when the wallet
    /// refuses.
    /// </summary>
    public bool BuildWith(IBuilder builder, GridCell at)
    {
        builder.OnCellEnter(at.GetPoint());
        if (!inEditor)
        {
            if (!CurrencyWallet.CanBuild(builder))
            {
                ShowNoMoneyText(at);
                return false;
            }
            var change = CurrencyWallet.Build(builder);
            ShowMoneyAndInventoryChange(at, in change);
        }
        builder.Build();
        PlayBuildCompletedSound();
        return true;
    }

    /// <summary>
    /// Handles a secondary click: the builder's secondary action first, then ending a track or
    /// cancelling a left-started bulldoze, then the removal fallbacks shared with the primary
    /// click.
    /// </summary>
    public void CellMouseUpRightButton(GridCell gridCell)
    {
        Debug.LogFormat("GridMouseRight: {0} [{1}]", gridCell.GetPoint(), CurrentTypeToBuild);
        if (CurrentTypeToBuild != TypeToBuild.Nothing)
        {
            if (BuildingConstraint?.Invoke(CurrentTypeToBuild, gridCell) == false)
            {
                return;
            }
        }
        // A builder that handles the secondary action itself ends processing here.
        if (CurrentBuilder != null && CurrentBuilder.OnSecondaryAction())
        {
            return;
        }
        switch (CurrentTypeToBuild)
        {
            case TypeToBuild.Track when currentlyBuiltTrack != null:
                FinishTrack();
                break;
            case TypeToBuild.Bulldoze when bulldozeOrigin != null && !bulldozeWithRight:
                FinishBulldoze();
                break;
            case TypeToBuild.TrackSpeedChange:
                // was handled by OnSecondaryAction()
                break;
            default:
                if (bulldozeOrigin != null && destinations.Contains(gridCell))
                {
                    BulldozeTrackWithFreeStateCheck(gridCell);
                    CurrentBuilder?.HighlightPossible();
                }
                else
                {
                    // Right-clicking an allocated semaphore goes to the routing controller instead
                    // of bulldozing it.
                    if (gridCell.IsSemaphore())
                    {
                        var boardSemaphore = gridCell.GetBoardSemaphore();
                        if (boardSemaphore != null && boardSemaphore != null && boardSemaphore.Semaphore.AllocationState == Node.State.Allocated)
                        {
                            Deps.GameControllers.RoutingInputController.SemaphoreRightClicked(boardSemaphore);
                            break;
                        }
                    }
                    if (Bulldoze(gridCell))
                    {
                        CurrentBuilder?.HighlightPossible();
                    }
                    else if (gridCell.CanBulldozeFreightPlatformEntry())
                    {
                        if (!CheckPointFromInventory(gridCell))
                        {
                            ShowBuildAlert(gridCell, LsNotBuiltFromInventory);
                            return;
                        }
                        RemoveFreightPlatform(gridCell);
                    }            
                    else if (gridCell.CanBulldozeCoachYardEntry())
                    {
                        if (!CheckPointFromInventory(gridCell))
                        {
                            ShowBuildAlert(gridCell, LsNotBuiltFromInventory);
                            return;
                        }
                        RemoveCoachYard(gridCell);
                    }
                    else if (inEditor && gridCell.IsPartOfAutoBlock())
                    {
                        RemoveAutoBlock(gridCell);
                    }
                    else if (bulldozeOrigin == null && CanBulldozeFromWithoutBulldozers(gridCell))
                    {
                        // A right-started bulldoze sets bulldozeWithRight, so the next right click
                        // is not taken as a cancel.
                        ClearDestinations();
                        bulldozeWithRight = true;
                        StartBulldoze(gridCell);
                    }

                }
                break;
        }
        // Tells the builder about the cell again, since the actions above may have changed what it
        // can build there.
        CurrentBuilder?.OnCellEnter(gridCell.GetPoint());
    }

    /// <summary>
    /// Decides whether a bulldoze may start on a cell without bulldozer components. Checks run in
    /// order: free, built from inventory, entry buildings, any track to follow, semaphore, plain
    /// track with inventory nodes, removable switch, and editor autoblock.
    /// </summary>
    private bool CanBulldozeFromWithoutBulldozers(GridCell gridCell)
    {
        if (!gridCell.IsFree())
        {
            return false;
        }
        if (!CheckPointFromInventory(gridCell))
        {
            return false;
        }
        if (gridCell.CanBulldozeFreightPlatformEntry())
        {
            return true;
        }
        if (gridCell.CanBulldozeCoachYardEntry())
        {
            return true;
        }
        if (gridCell.PossibleBulldozeDirections().Count == 0)
        {
            return false;
        }
        if (gridCell.CanBulldozeFromSemaphore())
        {
            return true;
        }
        if (gridCell.IsPureTrack())
        {
            return CheckNodesFromInventory(gridCell);
        }
        if (gridCell.IsSwitch() && gridCell.CanBulldozeSwitch())
        {
            return true;
        }
        if (inEditor && gridCell.IsPartOfAutoBlock())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Under inventory rules, a point may be removed only when it was built from inventory; a
    /// switch qualifies when any of its connections was. Without inventory rules, or without a
    /// board point, the check passes.
    /// </summary>
    private bool CheckPointFromInventory(GridCell gridCell)
    {
        if (!IsBuildingFromInventory())
        {
            return true;
        }

        var boardPoint = GridCell.GetObject<BoardPoint>(gridCell.GetPoint());
        if (!ObjectUtils.NotNull(boardPoint))
        {
            return true;
        }

        var node = boardPoint.GetNodeForVisualState();
        if (node is Switch nodeSwitch)
            return nodeSwitch.Connections.Any(c => c.BuiltFromInventory);
            
        if (!node.BuiltFromInventory)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Under inventory rules, passes when any node at the cell that has a visual-state node was
    /// built from inventory.
    /// </summary>
    private bool CheckNodesFromInventory(GridCell gridCell)
    {
        if (!IsBuildingFromInventory())
        {
            return true;
        }

        return GridCell.GetObjects<BoardNode>(gridCell.GetPoint())
            .Select(boardNode => boardNode.GetNodeForVisualState())
            .Where(ObjectUtils.NotNull)
            .Any(node => node.BuiltFromInventory);
    }

    /// <summary>
    /// Passes unless inventory rules apply and the cell is a track end whose track was not built
    /// from inventory.
    /// </summary>
    private bool CheckTrackFromInventory(GridCell gridCell)
    {
        if (!IsBuildingFromInventory())
        {
            return true;
        }

        if (!gridCell.IsTrackEnd())
        {
            return true;
        }

        var boardTrack = gridCell.GetBoardTrack();
        if (!ObjectUtils.NotNull(boardTrack))
        {
            return true;
        }

        if (!boardTrack.GetNodeForVisualState().BuiltFromInventory)
        {
            return false;
        }

        return true;
    }      
    /// <summary>
    /// Lets a new track start from or end on a track end only under inventory rules if that
    /// existing track was itself built from inventory; other cells pass.
    /// </summary>
    private bool CheckTrackFromInventoryEnd(GridCell gridCell)
    {
        if (!IsBuildingFromInventory())
        {
            return true;
        }

        if (!gridCell.IsTrackEnd())
        {
            return true;
        }

        var boardTrack = gridCell.GetBoardTrack();
        if (!ObjectUtils.NotNull(boardTrack))
        {
            return true;
        }

        if (!boardTrack.GetNodeForVisualState().BuiltFromInventory)
        {
            return false;
        }

        return true;
    }      

    /// <summary>
    /// A track may start here only in Track mode, with a matching speed index when the cell is a
    /// track end, with a matching inventory origin, and when the cell reports it can start a track.
    /// </summary>
    public bool CanBuildTrackFrom(GridCell gridCell)
    {
        var boardTrack = gridCell.GetBoardTrack();
        if (boardTrack != null && gridCell.IsTrackEnd() && boardTrack.Track.MaxSpeedIdx != trackToBuildSpeedIndex)
        {
            return false;
        }
        if (!CheckTrackFromInventoryEnd(gridCell))
        {
            return false;
        }
        return CurrentTypeToBuild == TypeToBuild.Track && gridCell.CanBuildTrackFromThere();
    }

    /// <summary>
    /// Checks whether the track being drawn may reach a cell from a direction. It refuses the new
    /// track itself, re-entering the origin track from its own end, and ending on the origin
    /// track's end. It also refuses joining two track ends whose tracks already share a switch
    /// endpoint.
    /// </summary>
    private bool CanBuildNewTrackTo(GridCell gridCell, GridDirection direction, BoardTrack newBoardTrack,
        BoardTrack originBoardTrack, bool startedFromTrackEnd)
    {
        var boardTrack = gridCell.GetBoardTrack();
        if (boardTrack != null && boardTrack.Equals(newBoardTrack))
        {
            return false;
        }
        if (boardTrack != null && boardTrack.Equals(originBoardTrack) && startedFromTrackEnd)
        {
            return false;
        }
        if (boardTrack != null && boardTrack.Equals(originBoardTrack) && gridCell.IsTrackEnd())
        {
            return false;
        }
        if (gridCell.IsTrackEnd() & startedFromTrackEnd)
        {
            foreach (var endPoint in boardTrack.Track.EndPoints)
            {
                if (endPoint.GetType() == typeof(Switch) && originBoardTrack.Track.EndPoints.Contains(endPoint))
                {
                        return false;
                }
            }
        }
        if (!CheckTrackFromInventoryEnd(gridCell))
        {
            return false;
        }
        // Ending on an existing track end also requires the same speed index as the new track.
        return CurrentTypeToBuild == TypeToBuild.Track && gridCell.CanBuildNewTrackHere(direction) &&
               (!gridCell.IsTrackEnd() || boardTrack.Track.MaxSpeedIdx == trackToBuildSpeedIndex);
    }

    private bool CanBuildWallFrom(GridCell gridCell)
    {
        return CurrentTypeToBuild == TypeToBuild.Wall && gridCell.IsEmptySpace();
    }

    private bool CanBuildStationSign(GridCell gridCell)
    {
        return CurrentTypeToBuild == TypeToBuild.StationSign && (gridCell.IsEmptySpace() || gridCell.ActsAsWall());
    }
    
    /// <summary>
    /// The start cell must be empty or an east-extendable track end. Cells 1..size to the east must
    /// be empty, and cell size + 1 may instead be a track end that accepts track from the west (not
    /// a fake wall). With size 2, cells 1 and 2 must be empty and cell 3 is the far end.
    /// </summary>
    private bool CanBuildAutoBlock(GridCell gridCell, int size)
    {
        if (CurrentTypeToBuild != TypeToBuild.AutoBlock || 
            (!gridCell.IsEmptySpace() &&
             !(gridCell.IsTrackEnd() && gridCell.CanBuildTrackToEast())))
        {
            return false;
        }

        var cell = gridCell.Move(GridDirection.E);

        for (var i = 1; i < size + 2; i++)
        {
            if (cell == voidCell)
            {
                return false;
            }

            if (!cell.IsEmptySpace())
            {
                if (i == size + 1)
                {
                    if (!cell.IsTrackEnd() || cell.Content == GridCell.ContentType.FakeWall || !cell.CanBuildTrackToWest())
                    {
                        return false;
                    }
                } else
                {
                    return false;
                }
            }
            cell = cell.Move(GridDirection.E);
        }
        return true;
    }

    /// <summary>
    /// The start cell must accept track to the east, and each of the next size - 1 cells must
    /// accept track from the west; reaching the void sentinel fails.
    /// </summary>
    private bool CanBuildPlatform(GridCell gridCell, int size)
    {
        if (CurrentTypeToBuild != TypeToBuild.Platform || gridCell == voidCell || !gridCell.CanBuildTrackToEast())
        {
            return false;
        }

        var cell = gridCell.Move(GridDirection.E);
        for (var i = 1; i < size; i++)
        {
            if (gridCell.Content == GridCell.ContentType.FakeWall || !cell.CanBuildTrackToWest() || cell == voidCell)
            {
                return false;
            }
            cell = cell.Move(GridDirection.E);
        }
        return true;
    }

    /// <summary>
    /// Freight platforms and coach yards may sit on empty space or on a track end, which
    /// UpdateEndpoint then connects to the entry.
    /// </summary>
    private bool CanBuildFreightPlatform(GridCell gridCell)
    {
        return CurrentTypeToBuild == TypeToBuild.FreightPlatform && (gridCell.IsEmptySpace() || gridCell.IsTrackEnd());
    }

    private bool CanBuildCoachYard(GridCell gridCell, Station station)
    {
        return CurrentTypeToBuild == TypeToBuild.CoachYard && station != null && station.CoachYard == null && (gridCell.IsEmptySpace() || gridCell.IsTrackEnd());
    }

    private bool CanRemoveWall(GridCell gridCell)
    {
        return CurrentTypeToBuild == TypeToBuild.RemoveWall && gridCell.IsVisibleWall();
    }

    /// <summary>
    /// Removes the signal at a cell through its bulldozer, skipping its checks. A temporary signal
    /// (one created only to split a track) is removed silently and without a refund;
    /// suppressAnimation only silences the animation.
    /// </summary>
    private void RemoveSemaphore(GridCell gridCell, bool wasTemporary = false, bool suppressAnimation = false)
    {
        var boardSemaphore = gridCell.GetBoardSemaphore();
        var bulldozer = boardSemaphore.gameObject.GetComponent<SignalBulldozer>();
        if (wasTemporary | suppressAnimation)
        {
            boardSemaphore.SuppressAnimations = true;
        }
        bulldozer.BulldozeWithoutChecks();
        if (!wasTemporary && !inEditor)
        {
            var change = CurrencyWallet.Bulldoze(bulldozer);
            ShowMoneyAndInventoryChange(gridCell, in change);
        }
    }

    /// <summary>
    /// Maps a node to the wallet item used for refunds; tracks are matched by speed index. Node
    /// types not listed, and semaphore types other than manual and auto, throw.
    /// </summary>
    private IBuildingItem GetBuildingItem(Node node)
    {
        switch (node)
        {
            case Track track:
                return Deps.BuildingItemRepository.GetItems<TrackItem>().Single(trackItem => trackItem.TrackSpeedIdx == track.MaxSpeedIdx);
            case Tunnel _:
            case TunnelPortal _:
                return Deps.BuildingItemRepository.GetItem<TunnelItem>();
            case CoachYard _:
            case CoachYardEntry _:
                return Deps.BuildingItemRepository.GetItem<CoachYardItem>();
            case AutoBlock _:
		        return Deps.BuildingItemRepository.GetItem<AutoBlockItem>();
            case Semaphore semaphore:
                if (semaphore.Type == Semaphore.SemaphoreType.Manual)
                {
                    return Deps.BuildingItemRepository.GetItem<ManualSignalItem>();
                }
                if (semaphore.Type == Semaphore.SemaphoreType.Auto)
                {
                    return Deps.BuildingItemRepository.GetItem<AutoSignalItem>();
                }
                break;
            case Game.Railroad.Sensor.ArrivalSensor _:
                return Deps.BuildingItemRepository.GetItem<ArrivalSensorItem>();
            case Game.Railroad.Sensor.DepartureSensor _:
                return Deps.BuildingItemRepository.GetItem<DepartureSensorItem>();
            case Game.Railroad.Sensor.RoutingSensor _:
                return Deps.BuildingItemRepository.GetItem<RoutingSensorItem>();
        }
        throw new ArgumentException("unknown node type " + node);
    }
    /// <summary>
    /// Bulldozes each accessory on the cell and shows each refund 0.3 s after the previous one
    /// (0.3, 0.6, 0.9 s), so the texts do not overlap.
    /// </summary>
    private void RemoveTrackAccessories(GridCell gridCell)
    {
        var delay = 0f;
        foreach (var boardTrackAccessory in gridCell.GetBoardTrackAccessories())
        {
            delay += 0.3f;
            var bulldozer = boardTrackAccessory.gameObject.GetComponent<IBulldozer>();
            bulldozer.BulldozeWithoutChecks();
            if (inEditor)
            {
                continue;
            }
            var change = CurrencyWallet.Bulldoze(bulldozer);
            StartCoroutine(ShowMoneyAndInventoryChangeLater(gridCell, change, delay));
        }
    }

    /// <summary>
    /// Marks the cell as bulldoze origin and highlights how far track can be removed from it;
    /// pureTracksOnly false lets the walk pass locked track, as RemovePlatform needs.
    /// </summary>
    private void StartBulldoze(GridCell gridCell, bool pureTracksOnly = true)
    {
        Debug.LogFormat("Starting bulldoze: {0}", gridCell.GetPoint());
        PlayBuildSound();
        gridCell.Select();
        bulldozeOrigin = gridCell;
        UpdatePossibleBulldozeTrackDestination(gridCell, pureTracksOnly);
    }

    /// <summary>
    /// Begins drawing a track from a cell. It creates the NewTrack and highlights reachable
    /// targets, and gives up at once when none is affordable (-1) or none exists (0).
    /// </summary>
    private void StartTrack(GridCell gridCell)
    {
        if (gridCell.IsTrackEnd() && gridCell.GetBoardTrack().Track.MaxSpeedIdx != trackToBuildSpeedIndex)
        {
            ShowBuildAlert(gridCell, LsUseSameTrackSpeed);
            return;
        }
        ClearDestinations();
        Debug.LogFormat("Starting track: {0}", gridCell.GetPoint());
        gridCell.Select();
        currentlyBuiltTrack = new NewTrack(gridCell, BoardTrackPrefab, GameBoard.transform, trackToBuildSpeedIndex);
        var highlightCount = UpdatePossibleBuildDestination(gridCell);
        if (highlightCount <= 0) //problem
        {
            if (highlightCount == -1)
            {
                ShowNoMoneyText(gridCell);
            }
            else
            {
                ShowBuildAlert(gridCell, LsNoDestinations);
            }
            FinishTrack();
        }
        else
        {
            PlayBuildSound();
        }
    }

    /// <summary>
    /// Moves the drawing origin to the reached cell and highlights onward targets; the track is
    /// finished when none remain.
    /// </summary>
    private void ContinueTrack(GridCell gridCell, GridDirection direction)
    {
        PlayBuildSound();
        currentlyBuiltTrack.Origin.ResetColor();
        currentlyBuiltTrack.ContinueTrack(gridCell, direction);
        gridCell.Select();
        if (UpdatePossibleBuildDestination(gridCell) <= 0)
        {
            FinishTrack();
        }
    }
    
    /// <summary>
    /// Lays track bits from the current origin to the clicked cell, charges for the cells covered,
    /// then continues drawing or finishes.
    /// </summary>
    private void BuildTrack(GridCell gridCell)
    {
        Debug.LogFormat("Building track: {0}", gridCell.GetPoint());
        var direction = GetNewTrackToCellDirection(gridCell);
        // True when the target cell does not end the track, so drawing continues from it.
        var newTrackEnd = !gridCell.NewTrackEndsHere(direction);
        var row = currentlyBuiltTrack.Origin.Row;
        var column = currentlyBuiltTrack.Origin.Column;
        var missingTrackCount = 0;
        // Adds a forward link on each cell but the target and a backward link on each cell but the
        // origin, counting both. From (0,0) east to (0,3) that is 1 + 2 + 2 + 1 = 6 half-links,
        // halved to 3 cells charged.
        while (true)
        {
            var cell = cells[row][column];
            if (!cell.Equals(currentlyBuiltTrack.Origin))
            {
                missingTrackCount++;
                cell.AddTrack(direction.Opposite());
            }

            if (gridCell.Equals(cell))
            {
                break;
            }
            missingTrackCount++;
            cell.AddTrack(direction);
            column = column + direction.Column;
            row = row + direction.Row;
        }
        missingTrackCount /= 2;
        var change = CurrencyWallet.Build(CurrentBuildingItem, missingTrackCount);
        ShowMoneyAndInventoryChange(gridCell, in change);
        currentlyBuiltTrack.Direction = direction;
        PlayBuildDustAnimation(currentlyBuiltTrack.Origin.WorldPosition, gridCell.WorldPosition);
        if (newTrackEnd)
        {
            ClearDestinations();
            ContinueTrack(gridCell, direction);
        }
        else
        {
            currentlyBuiltTrack.ContinueTrack(gridCell, direction);
            FinishTrack();
            ClearDestinations();
            currentlyBuiltTrack = null;
        }
    }

    /// <summary>
    /// A track with only its starting bend point has no segment and is discarded. Otherwise the
    /// track is registered, connected at both ends through UpdateEndpoint, painted for its speed
    /// and announced.
    /// </summary>
    private void FinishTrack()
    {
        ClearDestinations();
        if (currentlyBuiltTrack.Bendpoints.Count == 1)
        {
            currentlyBuiltTrack.NewBoardTrack.Clear();
            currentlyBuiltTrack.Origin.ResetColor();
            currentlyBuiltTrack = null;
            return;
        }

        RuntimeManager.PlayOneShot(BuildComplete);

        currentlyBuiltTrack.Origin.ResetColor();
        currentlyBuiltTrack.FinishTrack();

        var originGridCell = currentlyBuiltTrack.Bendpoints.First();
        var endGridCell = currentlyBuiltTrack.Bendpoints.Last();
        // Both ends are connected before the speed is set and the event fires, so listeners see
        // the finished topology.
        UpdateEndpoint(GetGridCell(originGridCell));
        UpdateEndpoint(GetGridCell(endGridCell));

        currentlyBuiltTrack.NewBoardTrack.Track.MaxSpeedIdx = trackToBuildSpeedIndex;
        currentlyBuiltTrack.NewBoardTrack.PaintBySpeed();

        Deps.EventManager.TriggerEvent(Deps.EventManager.TrackBuilt, new object[]
        {
            currentlyBuiltTrack.NewBoardTrack.Track
        });
        currentlyBuiltTrack = null;
        Debug.LogFormat("Nodes count: {0}", Ctx.Deps.NodeRepository.GetNodes().Count);
    }

    /// <summary>
    /// Checks the wallet before changing the cell, then creates the entry, binds it to the station
    /// and connects any track end at the cell.
    /// </summary>
    private void PlaceFreightPlatform(GridCell gridCell, Station station)
    {
        Debug.LogFormat("Placing freight platform: {0}; station: {1}", gridCell.GetPoint(), station.Name);
        if (!CurrencyWallet.CanBuild(CurrentBuildingItem))
        {
            ShowNoMoneyText(gridCell);
            return;
        }

        gridCell.Content = GridCell.ContentType.FreightPlatform;
        GameBoard.CreateFreightPlatform(gridCell.GetPoint()).FreightPlatform.SetStation(station, 1);
        UpdateEndpoint(gridCell);
        var change = CurrencyWallet.Build(CurrentBuildingItem);
        ShowMoneyAndInventoryChange(gridCell, in change);
        RuntimeManager.PlayOneShot(BuildComplete);
    }

    /// <summary>
    /// Links station and coach yard both ways and records the inventory origin on both the entry
    /// and the yard before raising the built event.
    /// </summary>
    private void PlaceCoachYard(GridCell gridCell, Station station)
    {
        Debug.LogFormat("Placing coach yard: {0}; station: {1}", gridCell.GetPoint(), station.Name);
        if (!CurrencyWallet.CanBuild(CurrentBuildingItem))
        {
            ShowNoMoneyText(gridCell);
            return;
        }

        gridCell.Content = GridCell.ContentType.CoachYard;
        var coachYardEntry = GameBoard.CreateCoachYard(gridCell.GetPoint());
        coachYardEntry.CoachYard.Station = station;
        station.CoachYard = coachYardEntry.CoachYard;
        UpdateEndpoint(gridCell);
        var change = CurrencyWallet.Build(CurrentBuildingItem);
        ShowMoneyAndInventoryChange(gridCell, in change);
        SetBuiltFromInventory(coachYardEntry);
        SetBuiltFromInventory(coachYardEntry.CoachYard);
        RuntimeManager.PlayOneShot(BuildComplete);

        Deps.EventManager.TriggerCoachYardBuilt(coachYardEntry.CoachYard);
    }

    /// <summary>
    /// Removes the freight platform connection and its entries through the shared routine,
    /// refunding the platform item.
    /// </summary>
    private void RemoveFreightPlatform(GridCell gridCell)
    {
        RemoveConnectionWithEntryPoints<FreightPlatform, FreightPlatformEntry>(
            gridCell,
            cell => cell.GetBoardFreightPlatformEntry().FreightPlatformEntry,
            freightPlatform => { GameBoard.RemoveFreightPlatform(freightPlatform); },
            freightPlatformEntry => { GameBoard.RemoveFreightPlatformEntry(freightPlatformEntry); },
            freightPlatform => CurrencyWallet.Bulldoze(GetBuildingItem(freightPlatform))
        );
    }

    /// <summary>
    /// A coach yard with coaches in it cannot be removed; after removal the station's link to it is
    /// cleared.
    /// </summary>
    private void RemoveCoachYard(GridCell gridCell)
    {
        var boardCoachYardEntry = gridCell.GetBoardCoachYardEntry();
        if (boardCoachYardEntry == null)
        {
            return;
        }
        if (!boardCoachYardEntry.CoachYardEntry.CoachYard.Empty)
        {
            ShowBuildAlert(gridCell, LsNotEmpty);
            return;
        }
        var coachYard = RemoveConnectionWithEntryPoints<CoachYard, CoachYardEntry>(
            gridCell,
            cell => cell.GetBoardCoachYardEntry().CoachYardEntry,
            coachYard1 => { GameBoard.RemoveCoachYard(coachYard1); },
            coachYardEntry => { GameBoard.RemoveCoachYardEntry(coachYardEntry); },
            coachYard1 => CurrencyWallet.Bulldoze(GetBuildingItem(coachYard1))
        );
        if (coachYard != null)
        {
            coachYard.Station.CoachYard = null;
        }
    }

    /// <summary>
    /// Removes a connection reached through an entry point at the cell, together with its entries,
    /// a trailing track end and short track stubs hanging off tunnel portals. Returns the removed
    /// connection, or null when the entry has none. The C and P constraints are listed beside the
    /// type parameters.
    /// </summary>
    public C RemoveConnectionWithEntryPoints<C, P>(
        GridCell gridCell,
        Func<GridCell, P> entryAccessor,
        Action<C> connectionRemover,
        Action<P> entryRemover,
        Func<C, Wallet.BalanceChange> walletUpdater = null)
        where C : Connection // Track or CoachYard
        where P : Point // TunnelPortal or FreightPlatformEntry
    {
        Debug.LogFormat("Removing tunnel: {0}", gridCell.GetPoint());
        P entry1 = entryAccessor(gridCell);
        // SingleOrDefault expects at most one connection of type C on the entry.
        C connection = entry1.Connections.OfType<C>().SingleOrDefault();
        P entry2 = connection?.EndPoints.OfType<P>().SingleOrDefault(tunnelPortal => tunnelPortal != entry1);
        // The remaining track end of the connection, excluding both entries, is removed with it.
        TrackEnd secondTrackEnd = connection?.EndPoints.OfType<TrackEnd>().SingleOrDefault(t => t != entry1 && t != entry2);
        // Gathered before removal: tracks on the connection's tunnel portals shorter than 2 grid
        // units whose ends are only track ends or this connection's endpoints; they are bulldozed
        // afterwards.
        List<Track> toBeRemovedConnections = connection
            ?.EndPoints.OfType<TunnelPortal>().Select(tunnelPortal =>
                tunnelPortal.Connections.SingleOrDefault(c => connection != c))
            .OfType<Track>().Where(track =>
                track.GridDirectLength < 2f && track.EndPoints.All(point =>
                    point is TrackEnd || connection.EndPoints.Contains(point))).ToList();
        if (connection != null)
        {
            connectionRemover(connection);
        }
        if (entry1 != null)
        {
            entryRemover(entry1);
        }
        if (entry2 != null)
        {
            entryRemover(entry2);
        }
        if (secondTrackEnd != null)
        {
            GameBoard.RemoveTrackEnd(secondTrackEnd);
        }
        // Both entry cells become empty and are reconnected, so any track that ran into them gets
        // a plain end again.
        gridCell.Content = GridCell.ContentType.Null;
        if (entry2 != null)
        {
            var gridCell2 = GetGridCell((Vector2)entry2.GridPoint);
            gridCell2.Content = GridCell.ContentType.Null;
            UpdateEndpoint(gridCell2);
        }
        if (connection != null && walletUpdater != null)
        {
            var change = walletUpdater(connection);
            ShowMoneyAndInventoryChange(gridCell, in change);
        }
        UpdateEndpoint(gridCell);
        toBeRemovedConnections?.ForEach(track =>
        {
            var endPoints = track.EndPointGridPoints;
            BulldozeTrack(endPoints[0], endPoints[1], true, true);
        });
        RuntimeManager.PlayOneShot(BulldozeComplete);
        return connection;
    }

    /// <summary>
    /// Connects the end of a new or changed track at a cell to whatever the cell holds: signal,
    /// tunnel portal, entry building, a second track (joined into one) or a plain end. A track
    /// crossing the cell is split with a switch.
    /// </summary>
    public void UpdateEndpoint(GridCell gridCell)
    {
        if (gridCell.IsSemaphore())
        {
            // unify connecting semaphore to track. Destination of build track
            Node.Connect(gridCell.GetBoardSemaphore().Semaphore, currentlyBuiltTrack.NewBoardTrack.Track);
        }
        else if (gridCell.IsTunnelPortal())
        {
            // Tunnel entry - all other cases are contained in the next if clause.
            var tunnelPortal = gridCell.GetBoardTunnelPortal().TunnelPortal;
            // A portal cell with no track bits has nothing to connect yet.
            if (gridCell.Tracks == 0)
            {
                return;
            }
            var boardTrack = RemoveTrackEnd(gridCell);
            Node.Connect(tunnelPortal, boardTrack.Track);
        }
        else if (gridCell.IsFreightPlatform())
        {
            var entry = gridCell.GetBoardFreightPlatformEntry();
            var boardTrack = RemoveTrackEnd(gridCell);
            if (boardTrack != null)
            {
                Node.Connect(entry.FreightPlatformEntry, boardTrack.Track);
            }
        }
        else if (gridCell.IsCoachYard())
        {
            var entry = gridCell.GetBoardCoachYardEntry();
            var boardTrack = RemoveTrackEnd(gridCell);
            if (boardTrack != null)
            {
                Node.Connect(entry.CoachYardEntry, boardTrack.Track);
            }
        }
        else if (gridCell.TracksCount() == 2)
        {
            // Remove endpoint of first track, just use the new one.
            var boardTrack = gridCell.GetBoardTrack(currentlyBuiltTrack.NewBoardTrack);
            var result = GameBoard.JoinTracks(currentlyBuiltTrack.NewBoardTrack, boardTrack, gridCell.GetPoint());
            // Joining tracks might change the original.
            var result1 = result.BoardTrack;
            currentlyBuiltTrack.NewBoardTrack = result1;
        }
        else
        {
            // Outside track drawing there is no new track to attach in this branch.
            if (currentlyBuiltTrack == null)
            {
                return;
            }
            var createdTrack = gridCell.GetBoardTrack(currentlyBuiltTrack.NewBoardTrack);
            if (createdTrack == null)
            {
                GameBoard.CreateTrackEnd(gridCell.GetPoint(), currentlyBuiltTrack.NewBoardTrack.Track);
                return;
            }
            var boardSwitch = gridCell.GetBoardSwitch();
            if (boardSwitch == null)
            {
                // The new track reaches the middle of an existing track, which is split with a
                // hidden switch with small colliders at this cell.
                var split = GameBoard.SplitTrackWithSwitch(gridCell.GetPoint(), createdTrack);
                boardSwitch = split.BoardSwitch;
                boardSwitch.SmallSizeColliders();
                boardSwitch.Hide();
            }
            Node.Connect(boardSwitch.Switch, currentlyBuiltTrack.NewBoardTrack.Track);
        }
    }

    /// <summary>
    /// Removes the end marker of the track at a cell and returns that track for reconnecting; null
    /// when the cell has no track.
    /// </summary>
    private BoardTrack RemoveTrackEnd(GridCell gridCell)
    {
        var boardTrack = gridCell.GetBoardTrack();
        if (boardTrack != null)
        {
            var trackEnd = Node.RemoveTrackEnd(boardTrack.Track, gridCell.GetPoint());
            if (trackEnd != null)
            {
                GameBoard.RemoveTrackEnd(trackEnd);
            }
        }
        return boardTrack;
    }
    
    /// <summary>
    /// Clears highlights every time, but plays the sound and resets the origin only when a bulldoze
    /// was pending.
    /// </summary>
    private void FinishBulldoze()
    {
        ClearDestinations();
        if (bulldozeOrigin == null)
        {
            return;
        }
        RuntimeManager.PlayOneShot(BulldozeComplete);
        bulldozeOrigin.ResetColor();
        bulldozeOrigin = null;
    }

    /// <summary>
    /// A station has one sign: an existing sign is removed first. The new sign is enabled only when
    /// the station has tracks. The cell keeps the station letter so ToCharMatrix writes it, and the
    /// tool is reset.
    /// </summary>
    private void PlaceStationSign(GridCell gridCell)
    {
        Debug.LogFormat("Placing station sign: {0} - {1}", gridCell.GetPoint(), stationForBuild.Name);
        if (stationForBuild.StationSign != null)
        {
            Debug.LogFormat("Removing previous station sign: " + stationForBuild.Name);
            RemoveStationSign(stationForBuild.StationSign);
        }
        var stationSignObject = GameBoard.CreateStationSign(gridCell, stationForBuild.Name);
        stationSignObject.InitStationSign(stationForBuild);
        stationSignObject.SignEnabled = stationForBuild.Tracks.Count > 0;
        gridCell.Symbol = stationForBuild.LevelChar;
        SetTypeToBuild(TypeToBuild.Nothing);
    }

    /// <summary>
    /// Frees the sign's cell; a wall cell stays a wall and gets '#' back.
    /// </summary>
    public void RemoveStationSign(StationSign stationSign)
    {
        if (stationSign == null)
        {
            return;
        }

        var cell = GetGridCellFromWorldPoint(stationSign.transform.position);
        // A wall cell keeps its content and gets '#' back instead of being emptied.
        if (cell.Content != GridCell.ContentType.Wall)
        {
            cell.Content = GridCell.ContentType.Null;
            cell.Symbol = default;
        }
        else
        {
            cell.Symbol = '#';
        }
        GameBoard.RemoveStationSign(stationSign, cell);
    }

    /// <summary>
    /// Places a platform: locked signals at both ends, a track between them bound to the station,
    /// platform symbols on the inner cells, and optional sink ends.
    /// </summary>
    private async Task PlacePlatform(GridCell gridCell)
    {
        var platformCells = new List<GridCell>();
        var current = gridCell;
        for (var i = 0; i < platformSize; i++)
        {
            platformCells.Add(current);
            current = current.Move(GridDirection.E);
        }

        var westSide = platformCells.First();
        var eastSide = platformCells.Last();

        // The builder lookup is awaited, and CanBuildPlatform is checked again after it because
        // the grid may have changed meanwhile.
        var manualSignalBuilder = (ManualSignalBuilder) await Deps.BuildingItemRepository.GetBuilder<ManualSignalItem>();
        if (!CanBuildPlatform(gridCell, platformSize)) // can build, order may have changed 
        {
            return;
        }

        manualSignalBuilder.BuildLockedSignal(westSide.GetPoint(), GridDirection.W);
        manualSignalBuilder.BuildLockedSignal(eastSide.GetPoint(), GridDirection.E);
        manualSignalBuilder.OnBuildingFinish();

        // Reuses the track drawing flow by switching to Track mode for one StartTrack/BuildTrack
        // pair, then switching back.
        SetTypeToBuild(TypeToBuild.Track);
        StartTrack(westSide);
        BuildTrack(eastSide);
        SetTypeToBuild(TypeToBuild.Nothing);
        // The cell east of the start lies on the new track, so its board track is the platform
        // track.
        var track = gridCell.Move(GridDirection.E).GetBoardTrack();
        track.Track.SetStation(stationForBuild, platformNum);
        track.Track.Active = true;

        if (stationForBuild.StationSign != null)
        {
            stationForBuild.StationSign.SignEnabled = true;
        }
        foreach (var node in track.Track.GetNeighbours())
        {
            // needed after level load
            node.Active = true;
        }

        // The inner cells, without the two signal cells, get the text pattern '_', station letter,
        // '^', then '_' for the rest; size 6 gives "_X^_".
        platformCells.RemoveAt(0);
        platformCells.RemoveAt(platformCells.Count - 1);
        var first = false;
        var second = false;
        var underscore = false;
        foreach (var platformCell in platformCells)
        {
            if (!underscore)
            {
                platformCell.Symbol = '_';
                underscore = true;
            }
            else if (!first)
            {
                platformCell.Symbol = stationForBuild.LevelChar;
                first = true;
            }
            else if (!second)
            {
                platformCell.Symbol = '^';
                second = true;
            }
            else
            {
                platformCell.Symbol = '_';
            }
            platformCell.Content = GridCell.ContentType.Platform;
        }
        // Replaces any previous track registered under this platform number.
        stationForBuild.Tracks.Remove(platformNum);
        stationForBuild.Tracks.Add(platformNum, track.Track);
        // An east sink takes precedence; the signal on that end becomes a sink when it has exactly
        // one connection.
        if (eastPlatformSink)
        {
            if (track.Track.EndPoints[1] is Semaphore semaphore)
            {
                ReplaceSemaphoreWithSink(semaphore.BoardSemaphore);
            }
        }
        else if (westPlatformSink)
        {
            if (track.Track.EndPoints[0] is Semaphore semaphore)
            {
                ReplaceSemaphoreWithSink(semaphore.BoardSemaphore);
            }
        }
        SetTypeToBuild(TypeToBuild.Nothing);
    }

    /// <summary>
    /// Builds an autoblock to the east: size inner cells marked AutoBlock, end stubs, a locked
    /// signal at each end and the autoblock connection between them. With size 2 at column 5,
    /// signals go at 5 and 8 and cells 6 and 7 are block cells.
    /// </summary>
    private async Task PlaceAutoBlock(GridCell gridCell, int size = DefaultAutoblockSize)
    {
        Debug.LogFormat("Placing autoblock: {0}", gridCell.GetPoint());
        gridCell.AddTrack(GridDirection.E);
        var current = gridCell.Move(GridDirection.E);
        for (var i = 0; i < size; i++)
        {
            current.Content = GridCell.ContentType.AutoBlock;
            current = current.Move(GridDirection.E);
        }
        current.AddTrack(GridDirection.W);
        var manualSignalBuilder = (ManualSignalBuilder) await Deps.BuildingItemRepository.GetBuilder<ManualSignalItem>();
        manualSignalBuilder.BuildLockedSignal(gridCell.GetPoint(), GridDirection.W);
        var startSemaphore = gridCell.GetBoardSemaphore();
        manualSignalBuilder.BuildLockedSignal(current.GetPoint(), GridDirection.E);
        var endSemaphore = current.GetBoardSemaphore();
        manualSignalBuilder.OnBuildingFinish();
        var blockTrack = GameBoard.CreateAutoBlock('\0', new List<Vector2> { gridCell.GetPoint(), current.GetPoint() }, size);
        blockTrack.Active = true; // connections removed by "buildings" will have to be set after the visualstates were set
        Node.Connect(startSemaphore.Semaphore, blockTrack);
        Node.Connect(endSemaphore.Semaphore, blockTrack);
        PlayBuildDustAnimation(gridCell.WorldPosition, current.WorldPosition);
    }

    /// <summary>
    /// Removes a whole autoblock from any cell of it. Starting from an end cell, it first steps to
    /// a neighbouring block cell. It then clears accessories, walks west and east clearing block
    /// cells, removes both end signals and their inner stubs, and deletes the block.
    /// </summary>
    private void RemoveAutoBlock(GridCell gridCell)
    {
        while (true)
        {
            if (gridCell.IsAutoBlock())
            {
                var autoBlock = gridCell.GetBoardAutoBlock();
                var container = autoBlock.AutoBlock.TrackAccessoryContainer;
                if (container != null)
                {
                    foreach (var trackAccessory in container.TrackAccessories)
                    {
                        GameBoard.RemoveTrackAccessory(trackAccessory);
                    }
                    GameBoard.RemoveTrackAccessoryContainer(container);
                }
                var current = gridCell;
                while (current.IsAutoBlock())
                {
                    current.Content = GridCell.ContentType.Null;
                    current.RemoveTracks();
                    current = current.Move(GridDirection.W);
                }
                RemoveSemaphore(current);
                current.RemoveTrack(GridDirection.E);
                current = gridCell.Move(GridDirection.E);
                while (current.IsAutoBlock())
                {
                    current.Content = GridCell.ContentType.Null;
                    current.RemoveTracks();
                    current = current.Move(GridDirection.E);
                }
                RemoveSemaphore(current);
                current.RemoveTrack(GridDirection.W);
                GameBoard.RemoveAutoBlock(autoBlock.AutoBlock);
                break;
            }

            if (!gridCell.IsPartOfAutoBlock())
            {
                break;
            }
            if (gridCell.Move(GridDirection.E).IsAutoBlock())
            {
                gridCell = gridCell.Move(GridDirection.E);
            }
            else if (gridCell.Move(GridDirection.W).IsAutoBlock())
            {
                gridCell = gridCell.Move(GridDirection.W);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Merges with adjacent walls: no neighbour creates a new wall, one neighbour extends it, and
    /// two neighbours extend the first and join it with the second.
    /// </summary>
    private void PlaceWall(GridCell gridCell)
    {
        Debug.LogFormat("Placing wall: {0}", gridCell.GetPoint());
        gridCell.Content = GridCell.ContentType.Wall;
        gridCell.Symbol = '#';
        var boardWalls = gridCell.GetNeighbourWalls();
        if (boardWalls.Count > 0)
        {
            GameBoard.AddPointToWall(boardWalls.First(), gridCell.GetPoint());
            if (boardWalls.Count == 2)
            {
                GameBoard.JoinWalls(boardWalls.First(), boardWalls.Last());
            }
        }
        else
        {
            GameBoard.CreateWall(gridCell.GetPoint());
        }
    }

    /// <summary>
    /// Clears the cell before cutting its point out of the wall object.
    /// </summary>
    private void RemoveWall(GridCell gridCell)
    {
        Debug.LogFormat("Removing wall: {0}", gridCell.GetPoint());
        gridCell.Content = GridCell.ContentType.Null;
        var boardWall = gridCell.GetBoardWall();
        GameBoard.RemovePointFromWall(boardWall, gridCell.GetPoint());
    }

    /// <summary>
    /// Marks the cell as a sink and returns the new sink entry for connecting.
    /// </summary>
    private SinkEntry PlaceSink(GridCell gridCell)
    {
        Debug.LogFormat("Placing sink: {0}", gridCell.GetPoint());
        gridCell.Content = GridCell.ContentType.Sink;
        return GameBoard.CreateSink(gridCell.GetPoint());
    }

    private void RemoveSink(GridCell gridCell)
    {
        Debug.LogFormat("Removing sink: {0}", gridCell.GetPoint());
        GameBoard.RemoveSink(gridCell.GetBoardSink());
        gridCell.Content = GridCell.ContentType.Null;
    }

    /// <summary>
    /// Highlights reachable targets from a cell for the track being drawn and returns how many
    /// there are, 0 without a track, or -1 when some direction cannot afford even its first target.
    /// </summary>
    private int UpdatePossibleBuildDestination(GridCell gridCell)
    {
        if (currentlyBuiltTrack == null)
        {
            return 0;
        }
        var possibleDestinations = new List<GridCell>();
        foreach (var direction in gridCell.PossibleTrackDirections())
        {
            // After the first segment only directions allowed as continuations of the current
            // direction are considered.
            if (!currentlyBuiltTrack.Direction.Equals(GridDirection.Zero) &&
                !currentlyBuiltTrack.Direction.PossibleBuildDirections().Contains(direction))
            {
                continue;
            }
            var tmp = HighlightBuildDestinations(currentlyBuiltTrack.Origin, direction);
            if (tmp == null)
            {
                return -1;
            }
            possibleDestinations.AddRange(tmp);
        }
        return possibleDestinations.Count;
    }

    /// <summary>
    /// For each direction the cell can be bulldozed in, follows the single track path through free
    /// plain cells (or locked cells when pureTracksOnly is false), highlighting each. The first
    /// cell that stops the walk is highlighted too, unless it is a tunnel portal or a switch that
    /// cannot lose this branch.
    /// </summary>
    private void UpdatePossibleBulldozeTrackDestination(GridCell gridCell, bool pureTracksOnly = true)
    {
        gridCell.PossibleBulldozeDirections(pureTracksOnly).ForEach(direction =>
        {
            var destination = gridCell.Move(direction);
            var remainingDirection = direction.Opposite();
            // Under inventory rules, a direction counts only when the shared track was built from
            // inventory.
            if (IsBuildingFromInventory())
            {
                var fromBoardTracks = destination.GetBoardTracks();
                var toBoardTracks = gridCell.GetBoardTracks();
                var intersect = fromBoardTracks.Intersect(toBoardTracks);
                if (!intersect.Any(t => t.Track.BuiltFromInventory))
                {
                    return;
                }
            }
            if (gridCell.IsSwitch() && !gridCell.CanBulldozeSwitchAfterDeletingFrom(destination))
            {
                return;
            }
            while (destination.IsFree() && (pureTracksOnly && destination.IsPureTrack() ||
                                             !pureTracksOnly && destination.IsTrackLocked()))
            {
                HighlightForBuild(destination);
                // Next step is the first linked direction other than the one just came from, tried
                // in the order E, NE, SE, NW, W, SW, S, N.
                if (!remainingDirection.IsEast && destination.HasTrack(GridDirection.E))
                {
                    destination = destination.Move(GridDirection.E);
                    remainingDirection = GridDirection.W;
                }

                else if (!remainingDirection.IsNorthEast && destination.HasTrack(GridDirection.Ne))
                {
                    destination = destination.Move(GridDirection.Ne);
                    remainingDirection = GridDirection.Sw;
                }

                else if (!remainingDirection.IsSouthEast && destination.HasTrack(GridDirection.Se))
                {
                    destination = destination.Move(GridDirection.Se);
                    remainingDirection = GridDirection.Nw;
                }

                else if (!remainingDirection.IsNorthWest && destination.HasTrack(GridDirection.Nw))
                {
                    destination = destination.Move(GridDirection.Nw);
                    remainingDirection = GridDirection.Se;
                }

                else if (!remainingDirection.IsWest && destination.HasTrack(GridDirection.W))
                {
                    destination = destination.Move(GridDirection.W);
                    remainingDirection = GridDirection.E;
                }

                else if (!remainingDirection.IsSouthWest && destination.HasTrack(GridDirection.Sw))
                {
                    destination = destination.Move(GridDirection.Sw);
                    remainingDirection = GridDirection.Ne;
                }
                else if (!remainingDirection.IsSouth && destination.HasTrack(GridDirection.S))
                {
                    destination = destination.Move(GridDirection.S);
                    remainingDirection = GridDirection.N;
                }
                else if (!remainingDirection.IsNorth && destination.HasTrack(GridDirection.N))
                {
                    destination = destination.Move(GridDirection.N);
                    remainingDirection = GridDirection.S;
                }
                else
                {
                    break;
                }
            }
            if (destination.IsSwitch() && !destination.CanBulldozeSwitchAfterDeletingFrom(gridCell))
            {
                return;
            }
            if (destination.IsTunnelPortal())
            {
                return;
            }
            HighlightForBuild(destination);
        });
    }

    /// <summary>
    /// Recursively removes track bits from currentCell toward destination, only through highlighted
    /// cells, and returns the number of half-links removed. For origin A, B, target C going east: C
    /// removes W (1), B removes W and E (3), A removes E (4), which the caller halves to 2 cells.
    /// </summary>
    private int BulldozeTrackCells(GridCell bulldozeOrigin, GridCell currentCell, GridCell destination, GridDirection next,
        GridDirection previous)
    {
        if (currentCell == destination)
        {
            currentCell.RemoveTrack(previous.Opposite());
            if (currentCell.IsPlatform())
            {
                currentCell.Content = GridCell.ContentType.Null;
            }
            return 1;
        }
        if (next == null)
        {
            return 0;
        }

        var processed = 0;
        var newCurrentCell = currentCell.Move(next);

        // The walk stays on highlighted cells and its two ends, so a branch leading elsewhere
        // yields 0 and removes nothing.
        if (!destinations.Contains(newCurrentCell) && newCurrentCell != bulldozeOrigin && newCurrentCell != destination)
        {
            return 0;
        }

        // A board point between the ends stops the walk; those points are handled by
        // BulldozeTrack.
        if (currentCell != bulldozeOrigin && GridCell.GetObject<BoardPoint>(currentCell.GetPoint()) != null)
        {
            return 0;
        }

        var remainingDirection = next;
        if (!remainingDirection.Opposite().IsEast && newCurrentCell.HasTrack(GridDirection.E))
        {
            next = GridDirection.E;
        }
        else if (!remainingDirection.Opposite().IsNorthEast && newCurrentCell.HasTrack(GridDirection.Ne))
        {
            next = GridDirection.Ne;
        }
        else if (!remainingDirection.Opposite().IsSouthEast && newCurrentCell.HasTrack(GridDirection.Se))
        {
            next = GridDirection.Se;
        }
        else if (!remainingDirection.Opposite().IsNorthWest && newCurrentCell.HasTrack(GridDirection.Nw))
        {
            next = GridDirection.Nw;
        }
        else if (!remainingDirection.Opposite().IsWest && newCurrentCell.HasTrack(GridDirection.W))
        {
            next = GridDirection.W;
        }
        else if (!remainingDirection.Opposite().IsSouthWest && newCurrentCell.HasTrack(GridDirection.Sw))
        {
            next = GridDirection.Sw;
        }
        else if (!remainingDirection.Opposite().IsSouth && newCurrentCell.HasTrack(GridDirection.S))
        {
            next = GridDirection.S;
        }
        else if (!remainingDirection.Opposite().IsNorth && newCurrentCell.HasTrack(GridDirection.N))
        {
            next = GridDirection.N;
        }
        else
        {
            next = null;
        }
        processed += BulldozeTrackCells(bulldozeOrigin, newCurrentCell, destination, next,
            remainingDirection);

        // Bits are removed on the way back out only when the destination was reached; a cell
        // emptied of platform track stops being a platform.
        if (processed > 0)
        {
            if (!previous.IsZero)
            {
                currentCell.RemoveTrack(previous.Opposite());
                if (currentCell.IsPlatform())
                {
                    currentCell.Content = GridCell.ContentType.Null;
                }
                processed++;
            }
            currentCell.RemoveTrack(remainingDirection);
            if (currentCell.IsPlatform())
            {
                currentCell.Content = GridCell.ContentType.Null;
            }
            processed++;
        }

        return processed;
    }

    /// <summary>
    /// Both ends must be free, or a switch with four connections, before the track between them is
    /// removed.
    /// </summary>
    private void BulldozeTrackWithFreeStateCheck(GridCell bulldozeEnd)
    {
        if (!bulldozeEnd.IsFree() && !bulldozeEnd.IsSwitchWith4Connections())
        {
            ShowBuildAlert(bulldozeEnd, LsOccupiedOrAllocated);
            return;
        }

        if (!bulldozeOrigin.IsFree() && !bulldozeOrigin.IsSwitchWith4Connections())
        {
            ShowBuildAlert(bulldozeOrigin, LsOccupiedOrAllocated);
            return;
        }

        BulldozeTrack(bulldozeEnd);
    }

    /// <summary>
    /// Removes accessories on the target cell first, then the track from bulldozeOrigin to it.
    /// </summary>
    private void BulldozeTrack(GridCell gridCell, bool propagatedBulldoze = false, bool pureTracksOnly = true)
    {
        if (gridCell.IsTrackAccessory())
        {
            RemoveTrackAccessories(gridCell);
        }
        BulldozeTrack(bulldozeOrigin, gridCell, propagatedBulldoze, pureTracksOnly);
    }

    private void BulldozeTrack(Vector2 bulldozeFrom, Vector2 bulldozeTo, bool propagatedBulldoze, bool pureTracksOnly)
    {
        var fromCell = GetGridCell(bulldozeFrom);
        var toCell = GetGridCell(bulldozeTo);
        BulldozeTrack(fromCell, toCell, propagatedBulldoze, pureTracksOnly);
    }

    /// <summary>
    /// Removes the track between two cells. Plain track cells at either end are first split with
    /// temporary manual signals so the removed piece has defined endpoints. The tracks shared by
    /// both endpoints are removed and refunded per cell, then the temporary signals and affected
    /// switches are removed.
    /// </summary>
    private void BulldozeTrack(GridCell bulldozeFrom, GridCell bulldozeTo, bool propagatedBulldoze, bool pureTracksOnly)
    {
        bool bulldozeFromIsTrackContainer, bulldozeToIsTrackContainer;
        if (pureTracksOnly)
        {
            bulldozeFromIsTrackContainer = bulldozeFrom.IsPureTrack();
            bulldozeToIsTrackContainer = bulldozeTo.IsPureTrack();
        }
        else
        {
            bulldozeFromIsTrackContainer = bulldozeFrom.IsSinkTrack();
            bulldozeToIsTrackContainer = bulldozeTo.IsSinkTrack();
        }
        Point bulldozeFromPosition = null;
        Semaphore bulldozeFromSemaphore = null;
        Switch bulldozeFromSwitch = null;
        Point bulldozeToPosition = null;
        Semaphore bulldozeToSemaphore = null;
        Switch bulldozeToSwitch = null;
        var possibleDirections = new List<GridDirection>();
        // A sink cell counts as linked east and west even without track bits.
        if (bulldozeFrom.HasTrack(GridDirection.E) || bulldozeFrom.IsSink())
        {
            possibleDirections.Add(GridDirection.E);
        }
        if (bulldozeFrom.HasTrack(GridDirection.Ne))
        {
            possibleDirections.Add(GridDirection.Ne);
        }
        if (bulldozeFrom.HasTrack(GridDirection.Se))
        {
            possibleDirections.Add(GridDirection.Se);
        }
        if (bulldozeFrom.HasTrack(GridDirection.Nw))
        {
            possibleDirections.Add(GridDirection.Nw);
        }
        if (bulldozeFrom.HasTrack(GridDirection.W) || bulldozeFrom.IsSink())
        {
            possibleDirections.Add(GridDirection.W);
        }
        if (bulldozeFrom.HasTrack(GridDirection.Sw))
        {
            possibleDirections.Add(GridDirection.Sw);
        }
        if (bulldozeFrom.HasTrack(GridDirection.N))
        {
            possibleDirections.Add(GridDirection.N);
        }
        if (bulldozeFrom.HasTrack(GridDirection.S))
        {
            possibleDirections.Add(GridDirection.S);
        }
        var count = 0;
        foreach (var direction in possibleDirections)
        {
            count += BulldozeTrackCells(bulldozeOrigin, bulldozeFrom, bulldozeTo, direction,
                GridDirection.Zero);
        }
        // Half-links are halved to give the number of cells refunded.
        count /= 2;
        if (bulldozeFromIsTrackContainer)
        {
            var boardTrack = bulldozeFrom.GetBoardTrack();
            bulldozeFromSemaphore = GameBoard.SplitTrackWithSemaphore(bulldozeFrom.GetPoint(), boardTrack, Semaphore.SemaphoreType.Manual);
            bulldozeFromPosition = bulldozeFromSemaphore;
        }
        else if (bulldozeFrom.IsSemaphore())
        {
            bulldozeFromPosition = bulldozeFrom.GetBoardSemaphore().Semaphore;
        }
        else if (bulldozeFrom.IsTunnelPortal())
        {
            bulldozeFromPosition = bulldozeFrom.GetBoardTunnelPortal().TunnelPortal;
        }
        else if (bulldozeFrom.IsFreightPlatform())
        {
            bulldozeFromPosition = bulldozeFrom.GetBoardFreightPlatformEntry().FreightPlatformEntry;
        }
        else if (bulldozeFrom.IsCoachYard())
        {
            bulldozeFromPosition = bulldozeFrom.GetBoardCoachYardEntry().CoachYardEntry;
        }
        else if (bulldozeFrom.IsTrackAccessory())
        {
            bulldozeFromPosition = bulldozeFrom.GetBoardTrackAccessories().FirstOrDefault()?.TrackAccessory.BelongsTo as TrackAccessoryContainer;
        }
        else
        {
            bulldozeFromSwitch = bulldozeFrom.GetBoardSwitch().Switch;
        }
        if (bulldozeToIsTrackContainer)
        {
            BoardTrack boardTrack;
            // After the origin cell was split, the target lies on one of the two halves; the half
            // containing the target point is used, otherwise the other.
            if (bulldozeFromIsTrackContainer && bulldozeFromPosition != null)
            {
                if (bulldozeFromPosition.Connections.First() == null || GameBoard.GetTrackPointIndex(
                    ((Track) bulldozeFromPosition.Connections.First()).BoardTrack, bulldozeTo.GetPoint()) == -1)
                {
                    boardTrack = ((Track) bulldozeFromPosition.Connections.Last()).BoardTrack;
                }
                else
                {
                    boardTrack = ((Track) bulldozeFromPosition.Connections.First()).BoardTrack;
                }
            }
            else
            {
                boardTrack = bulldozeTo.GetBoardTrack();
            }
            bulldozeToSemaphore = GameBoard.SplitTrackWithSemaphore(bulldozeTo.GetPoint(), boardTrack, Semaphore.SemaphoreType.Manual);
            bulldozeToPosition = bulldozeToSemaphore;
        }
        else if (bulldozeTo.IsSemaphore())
        {
            bulldozeToPosition = bulldozeTo.GetBoardSemaphore().Semaphore;
        }
        else if (bulldozeTo.IsTunnelPortal())
        {
            bulldozeToPosition = bulldozeTo.GetBoardTunnelPortal().TunnelPortal;
        }
        else if (bulldozeTo.IsFreightPlatform())
        {
            bulldozeToPosition = bulldozeTo.GetBoardFreightPlatformEntry().FreightPlatformEntry;
        }
        else if (bulldozeTo.IsCoachYard())
        {
            bulldozeToPosition = bulldozeTo.GetBoardCoachYardEntry().CoachYardEntry;
        }
        else if (bulldozeTo.IsTrackAccessory())
        {
            bulldozeToPosition = bulldozeTo.GetBoardTrackAccessories().FirstOrDefault()?.TrackAccessory.BelongsTo as TrackAccessoryContainer;
        }
        else
        {
            bulldozeToSwitch = bulldozeTo.GetBoardSwitch().Switch;
        }
        Track[] removedTrack;
        if (bulldozeFromPosition != null && bulldozeToPosition != null)
        {
            removedTrack = GetCommonTrack(bulldozeFromPosition, bulldozeToPosition);
        }
        else if (bulldozeFromPosition != null && bulldozeToSwitch != null)
        {
            removedTrack = GetCommonTrack(bulldozeFromPosition, bulldozeToSwitch);
        }
        else if (bulldozeToPosition != null && bulldozeFromSwitch != null)
        {
            removedTrack = GetCommonTrack(bulldozeToPosition, bulldozeFromSwitch);
        }
        else if (bulldozeFromSwitch != null && bulldozeToSwitch != null)
        {
            removedTrack = GetCommonTrack(bulldozeFromSwitch, bulldozeToSwitch);
        }
        else
        {
            throw new InvalidOperationException("This code should not happen.");
        }

        var change = new Wallet.BalanceChange(0);
        for (var j = 0; j < removedTrack.Length; j++)
        {
            GameBoard.RemoveTrack(removedTrack[j].BoardTrack);
        }

        // The refund uses the item of the last removed track's connection for all removed cells.
        change += CurrencyWallet.Bulldoze(GetBuildingItem(removedTrack.Last().Connection), count);

        if (bulldozeFromIsTrackContainer)
        {
            RemoveSemaphore(bulldozeFrom, bulldozeFromSemaphore != null);
            RemoveTrackAccessories(bulldozeFrom);
        }

        if (bulldozeToIsTrackContainer)
        {
            RemoveSemaphore(bulldozeTo, bulldozeToSemaphore != null);
            RemoveTrackAccessories(bulldozeTo);
        }

        if (bulldozeFromSwitch != null)
        {
            change += RemoveSwitch(bulldozeFrom, bulldozeFromSwitch.BoardSwitch);
        }

        if (bulldozeToSwitch != null)
        {
            change += RemoveSwitch(bulldozeTo, bulldozeToSwitch.BoardSwitch);
        }

        // Propagated removals, such as tunnel stubs, leave the pending bulldoze state alone.
        if (!propagatedBulldoze)
        {
            FinishBulldoze();
        }

        var removedAccessory = false;
        // A signal or accessory left with no track at the target is removed too; its refund text
        // is then delayed so the sound can play.
        if (!bulldozeTo.HasTracks() && bulldozeTo.Content != GridCell.ContentType.Null)
        {
            if (bulldozeTo.IsSemaphore())
            {
                RemoveSemaphore(bulldozeTo);
                removedAccessory = true;
            }
            else if (bulldozeTo.IsTrackAccessory())
            {
                RemoveTrackAccessories(bulldozeTo);
                removedAccessory = true;
            }
        }
        if (removedAccessory) // delay to allow sound effect
        {
            StartCoroutine(ShowMoneyAndInventoryChangeLater(bulldozeTo, change, 0.3f));
        }
        else
        {
            ShowMoneyAndInventoryChange(bulldozeTo, in change);
        }
    }

    /// <summary>
    /// Removes a switch after its tracks were bulldozed and returns the refund. A Trivial switch
    /// has its first and last connections joined again. An Incomplete one is dismantled: each
    /// branch loses its first cell, the branch tracks are removed and refunded one cell each, and
    /// leftover switches, track ends and dead-end signals are cleaned up.
    /// </summary>
    private Wallet.BalanceChange RemoveSwitch(GridCell gridCell, BoardSwitch boardSwitch)
    {
        var change = new Wallet.BalanceChange(0);
        if (boardSwitch.Switch.Trivial)
        {
            // should not happen, but just in a case...
            var track1 = boardSwitch.Switch.Connections.First() as Track;
            var track2 = boardSwitch.Switch.Connections.Last() as Track;
            GameBoard.RemoveSwitch(boardSwitch);
            GameBoard.JoinTracks(track1.BoardTrack, track2.BoardTrack, boardSwitch.Point);
        }
        else if (boardSwitch.Switch.Incomplete)
        {
            var newSemaphores = new List<Semaphore>();
            var toDeleteDeadEndSemaphores = new List<Semaphore>();
            var toDeleteSwitches = new List<Switch>();
            var toDeleteTrackEnds = new List<TrackEnd>();
            foreach (var trackInSwitch in boardSwitch.Switch.Connections.ToList())
            {
                    var track = trackInSwitch as Track;
                    // The cell next to the switch is the second track point when the track starts
                    // at the switch, otherwise the second-to-last.
                    var adjacentSwitchPoint = track.GridTrackPoints.First() == boardSwitch.Point
                        ? track.GridTrackPoints[1]
                        : track.GridTrackPoints[track.BoardTrack.Track.GridTrackPoints.Count - 2];
                    var directionToSwitch = GetDirectionFromPoints(boardSwitch.Point, adjacentSwitchPoint);
                    var gridCellNextToSwitch = gridCell.Move(directionToSwitch);
                    // A plain non-end neighbour is split with a temporary signal so the rest of
                    // that branch keeps a proper endpoint; these signals are removed at the end.
                    var shouldAdd = gridCellNextToSwitch.IsPureTrack() && !gridCellNextToSwitch.IsTrackEnd();
                    BulldozeTrackCells(gridCell, gridCell, gridCellNextToSwitch, directionToSwitch,
                        GridDirection.Zero);
                    if (shouldAdd)
                    {
                        var semaphore = GameBoard.SplitTrackWithSemaphore(gridCellNextToSwitch.GetPoint(),
                            track.BoardTrack, Semaphore.SemaphoreType.Manual);
                        newSemaphores.Add(semaphore);
                    }
            }
            foreach (var t in boardSwitch.Switch.Connections.ToList())
            {
                var track = t as Track;
                var boardTrack = track.BoardTrack;
                var endPoints = new Point[track.EndPoints.Length];
                track.EndPoints.CopyTo(endPoints, 0);
                GameBoard.RemoveTrack(boardTrack);
                foreach (var point in endPoints)
                {
                    // Other switches left Incomplete or Trivial are removed in a recursive pass
                    // once this switch is gone.
                    if (point is Switch sw && sw.BoardSwitch != boardSwitch)
                    {
                        if (sw.Incomplete || sw.Trivial)
                        {
                            toDeleteSwitches.Add(sw);
                        }
                    }
                    if (point is TrackEnd end)
                    {
                        toDeleteTrackEnds.Add(end);
                    }
                    if (point is Semaphore semaphore1 && semaphore1.Connections.Count == 0)
                    {
                        toDeleteDeadEndSemaphores.Add(semaphore1);
                    }
                }
                change += CurrencyWallet.Bulldoze(GetBuildingItem(boardTrack.Track), 1);
            }
            GameBoard.RemoveSwitch(boardSwitch);
            gridCell.RemoveTracks();
            toDeleteSwitches.ForEach(sw =>
            {
                if (sw.BoardSwitch != boardSwitch)
                {
                    RemoveSwitch(GetGridCell(sw.GridPoint), sw.BoardSwitch);
                }
            });
            newSemaphores.ForEach(semaphore => { GameBoard.RemoveSemaphore(semaphore.BoardSemaphore); });
            toDeleteTrackEnds.ForEach(end => { GameBoard.RemoveTrackEnd(end); });
            toDeleteDeadEndSemaphores.ForEach(deadEndSemaphore =>
            {
                RemoveSemaphore(GetGridCell(deadEndSemaphore.GridPoint));
            });
        }
        return change;
    }

    /// <summary>
    /// Tracks connected to both points, that is, the track between them.
    /// </summary>
    private static Track[] GetCommonTrack(Point point1, Point point2) =>
        point1.Connections.Intersect(point2.Connections).OfType<Track>().ToArray();

    /// <summary>
    /// Walks from a cell in one direction, highlighting each cell the new track may reach and can
    /// afford, where distance counts cells from the start. It stops at the first cell where the
    /// track would end. Returns null when funds run out before any target was highlighted; with
    /// funds for 2 cells, distances 1 and 2 are highlighted and 3 is not.
    /// </summary>
    private IEnumerable<GridCell> HighlightBuildDestinations(GridCell from, GridDirection dir)
    {
        var row = from.Row + dir.Row;
        var column = from.Column + dir.Column;

        var toHighlight = new List<GridCell>();

        var distance = 0;
        while (true)
        {
            if (row < 0 || column < 0 || row >= cells.Length || column >= cells[row].Length)
                break;
            var destination = cells[row][column];

            distance++;
            if (destination != null)
            {
                if (CanBuildNewTrackTo(destination, dir.Opposite(), currentlyBuiltTrack.NewBoardTrack,
                    currentlyBuiltTrack.OriginBoardTrack, currentlyBuiltTrack.StartedFromTrackEnd))
                {
                    if (!CurrencyWallet.CanBuild(CurrentBuildingItem, distance))
                    {
                        if (toHighlight.Count == 0)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        toHighlight.Add(destination);
                        HighlightForBuild(destination);
                    }
                }
                if (destination.NewTrackEndsHere(dir.Opposite()))
                {
                    if (CurrencyWallet.CanBuild(CurrentBuildingItem, distance) || toHighlight.Count != 0)
                    {
                        break;
                    }
                    return null;
                }
            }
            column = column + dir.Column;
            row = row + dir.Row;
        }
        return toHighlight;
    }

    /// <summary>
    /// Bounds-checked lookup that returns the void sentinel for a missing grid, row or cell instead
    /// of throwing or returning null.
    /// </summary>
    public GridCell GetGridCell(int column, int row)
    {
        if (cells == null)
        {
            return voidCell;
        }
        if (row < 0 || row >= cells.Length)
        {
            return voidCell;
        }
        if (column < 0 || cells[row] == null || column >= cells[row].Length)
        {
            return voidCell;
        }
        return cells[row][column] ?? voidCell;
    }
    
    public int RowsCount()
    {
        return cells.Length;
    }

    /// <summary>
    /// Column count is read from row 0.
    /// </summary>
    public int ColumnsCount()
    {
        if (cells.Length != 0)
        {
            return cells[0].Length;
        }
        return 0;
    }
    
    /// <summary>
    /// Coordinates are truncated: (2.7, 3.9) gives column 2, row 3.
    /// </summary>
    public GridCell GetGridCell(Vector2 point)
    {
        return GetGridCell((int)point.x, (int)point.y);
    }

    /// <summary>
    /// The sensor cell is one east of the autoblock's western end.
    /// </summary>
    public GridCell GetGridCellForAutoBlockSensor(AutoBlock autoBlock)
    {
        var autoBlockEnds = autoBlock.EndPointGridPoints;
        var autoBlockStart = (autoBlockEnds[0].x < autoBlockEnds[1].x ? autoBlockEnds[0] : autoBlockEnds[1]);
        return GetGridCell(autoBlockStart).Move(GridDirection.E);
    }

    /// <summary>
    /// Switches to an old-style tool after finishing or cancelling any track or bulldoze in
    /// progress. Tunnels and signals throw because they must come through SetBuilder. It clears
    /// CurrentBuilder and CurrentBuildingItem, sets raycasting for the mode and raises the
    /// selection event.
    /// </summary>
    [Obsolete]
    public void SetTypeToBuild(TypeToBuild type, int trackSpeedIndex = 0)
    {
        switch (type)
        {
            case TypeToBuild.Tunnel:
                throw new ArgumentException("Use SetBuilder for tunnels");
            case TypeToBuild.ManualSemaphore:
                throw new ArgumentException("Use SetBuilder for signals");
            case TypeToBuild.AutoSemaphore:
                throw new ArgumentException("Use SetBuilder for signals");
            case TypeToBuild.ShuntingSemaphore:
                throw new ArgumentException("Use SetBuilder for signals");
        }
        
        FinishBuild();
        FinishBulldoze();
        ClearHighlights();
        ClearDestinations();
        trackToBuildSpeedIndex = trackSpeedIndex;
        CurrentBuilder = null;
        CurrentTypeToBuild = type;
        if (type == TypeToBuild.TrackSpeedChange)
        {
            CameraController.SetRaycast(changeSpeedLayerMask);
        }
        else
        {
            CameraController.SetRaycastForGrid();
        }
        // Wall tools turn off panning so that holding the primary action while moving paints or
        // removes walls (see MyOnMouseOver) instead of moving the camera.
        BoardCamera.PannedDisabled = type == TypeToBuild.Wall || type == TypeToBuild.RemoveWall;
        CurrentBuildingItem = null;
        Deps.EventManager.TriggerEvent(Deps.EventManager.BuildPlaceableItemSelected, CurrentTypeToBuild);
    }

    /// <summary>
    /// Activates a builder. Old-style builders are routed to SetTypeToBuild with their speed;
    /// others get the same cleanup and their start hook. The building item is set afterwards
    /// because SetTypeToBuild clears it.
    /// </summary>
    public void SetBuilder(IBuilder builder, IBuildingItem buildingItem)
    {
        if (builder is OldStyleBuilder oldStyleBuilder)
        {
            SetTypeToBuild(oldStyleBuilder.TypeToBuild, oldStyleBuilder.TrackSpeedIdx);
        }
        else
        {
            FinishBuild();
            FinishBulldoze();
            ClearHighlights();
            ClearDestinations();
            CurrentTypeToBuild = builder.TypeToBuild;
            CurrentBuilder = builder;
            builder.OnBuildingStart();
            if (builder.TypeToBuild == TypeToBuild.TrackSpeedChange)
            {
                CameraController.SetRaycast(changeSpeedLayerMask);
            }
            else
            {
                CameraController.SetRaycastForGrid();
            }
        }

        CurrentBuildingItem = buildingItem;
        BoardCamera.PannedDisabled = builder.PanningDisabled;
        Deps.EventManager.TriggerEvent(Deps.EventManager.BuildPlaceableItemSelected, CurrentTypeToBuild);
    }

    /// <summary>
    /// Breadth-first search from a cell for the nearest platform cell within maxDepth steps, not
    /// passing walls, wall-like cells or autoblock cells; returns that platform's station or null.
    /// </summary>
    public Station FindStationAroundOld(GridCell gridCell)
    {
        var boundStation = GridCell.GetObject<IBoardConnectionBoundToStation>(gridCell.GetPoint());
        var maxDepth = boundStation?.ConnectionBoundToStation.MaxDistanceFromStation ?? (CurrentTypeToBuild == TypeToBuild.CoachYard ? 6 : 6);

        // The search depth comes from a station-bound connection at the cell when there is one.
        var toDo = new Queue<GridSearch>();
        var visited = new HashSet<GridCell>();
        toDo.Enqueue(new GridSearch(gridCell, 0));
        while (toDo.Count > 0)
        {
            var visitItem = toDo.Dequeue();
            if (visited.Contains(visitItem.GridCell))
            {
                continue;
            }

            visited.Add(visitItem.GridCell);
            if (visitItem.Distance > maxDepth)
            {
                continue;
            }

            if (visitItem.GridCell.IsPlatform())
            {
                return visitItem.GridCell.GetBoardTrack().Track.Station;
            }

            foreach (var direction in GridDirection.AllDirections)
            {
                var cell = visitItem.GridCell.Move(direction);
                if (visited.Contains(cell) || visitItem.GridCell.IsThroughWall(direction) || cell.ActsAsWall() || cell.IsPartOfAutoBlock())
                {
                    continue;
                }

                toDo.Enqueue(new GridSearch(cell, visitItem.Distance + 1));
            }
        }
        return null;
    }

    /// <summary>
    /// Breadth-first search in all eight directions for a cell holding a signal connected to a
    /// station track, up to maxDepth steps; returns that station or null.
    /// </summary>
    public Station FindStationAround(GridCell gridCell)
    {
        var boundStation = GridCell.GetObject<IBoardConnectionBoundToStation>(gridCell.GetPoint());
        var maxDepth = boundStation?.ConnectionBoundToStation.MaxDistanceFromStation ?? (CurrentTypeToBuild == TypeToBuild.CoachYard ? 6 : 6);

        var allowedDirections = new List<GridDirection>
        {
            GridDirection.N, GridDirection.E, GridDirection.S, GridDirection.W, GridDirection.Sw, GridDirection.Se, GridDirection.Ne, GridDirection.Nw
        };

        var toDo = new Queue<GridSearch>();
        var visited = new HashSet<GridCell>();
        toDo.Enqueue(new GridSearch(gridCell, 0));
        while (toDo.Count > 0)
        {
            var visitItem = toDo.Dequeue();
            if (visited.Contains(visitItem.GridCell))
            {
                continue;
            }

            visited.Add(visitItem.GridCell);
            // Cells past the limit are still dequeued but neither checked nor expanded: with
            // maxDepth 6, a cell at distance 7 is dropped.
            if (visitItem.Distance > maxDepth)
            {
                continue;
            }

            var station = visitItem.GridCell.GetBoardSemaphore()?.Semaphore.Connections.OfType<Track>()
                .FirstOrDefault(track => track.Station != null)?.Station;
            if (station != null)
            {
                return station;
            }

            foreach (var direction in allowedDirections)
            {
                var cell = visitItem.GridCell.Move(direction);
                if (visited.Contains(cell) || visitItem.GridCell.IsThroughWall(direction) || cell.ActsAsWall() || cell.IsPartOfAutoBlock())
                {
                    continue;
                }
                toDo.Enqueue(new GridSearch(cell, visitItem.Distance + 1));
            }
        }
        return null;
    }

    /// <summary>
    /// Closes the builder and ends a track or bulldoze in progress, finishing a drawn track as
    /// built.
    /// </summary>
    public void FinishBuild()
    {
        CurrentBuilder?.OnBuildingFinish();
        switch (CurrentTypeToBuild)
        {
            case TypeToBuild.Track when currentlyBuiltTrack != null:
                FinishTrack();
                break;
            case TypeToBuild.Bulldoze when bulldozeOrigin != null:
                FinishBulldoze();
                break;
        }
    }
    
    /// <summary>
    /// Returns a copy so callers cannot change the highlight set.
    /// </summary>
    public List<GridCell> GetBuildDestinations()
    {
        return new List<GridCell>(destinations);
    }
    
    /// <summary>
    /// The message depends on whether the economy uses money or an item inventory.
    /// </summary>
    private void ShowNoMoneyText(GridCell gridCell)
    {
        ShowBuildAlert(gridCell, IsBuildingFromWallet() ? LsNoMoney : LsNoItemInInventory);
    }
    
    private void ShowBuildAlert(GridCell gridCell, CachedLocalizedString text)
    {
        RuntimeManager.PlayOneShot(CannotBuild);
        ScrollText.ShowText(ScrollTextPrefab, text, gridCell.GetPoint(), ScrollText.Type.Default);
    }

    /// <summary>
    /// Shows a wallet change as scrolling text: nothing in the editor or for an empty change, and
    /// mixed money and inventory changes are logged as errors. Inventory changes become one line
    /// per item ("&lt;change&gt; × &lt;name&gt;", with km/h added for track items) and the last
    /// newline is dropped.
    /// </summary>
    private void ShowMoneyAndInventoryChange(GridCell gridCell, in Wallet.BalanceChange change)
    {
        if (inEditor || change.IsEmpty)
        {
            return;
        }
        if (change.IsMixingMoneyWithInventory)
        {
            Debug.LogError("Mixed money and inventory change not supported");
            return;
        }
        // Purely negative changes use the default style; anything with a gain uses the positive
        // style.
        ScrollText.Type type = change.IsPurelyNegative ? ScrollText.Type.Default : ScrollText.Type.Positive;
        string text;
        if (change.IsInventoryChange)
        {
            var sb = new StringBuilder();
            foreach (var pair in change.InventoryChanges)
            {
                var item = pair.Key;
                var num = pair.Value;
                sb.Append(num.FormatBalanceChange());
                sb.Append(" × ");
                var label = item.Name.GetLocalizedString();
                if (item is TrackItem track)
                {
                    label = $"{label} {track.ResearchValue} km/h";
                }
                sb.Append(label.Replace("\n", " "));
                sb.Append('\n');
            }

            sb.Remove(sb.Length - 1, 1);
            text = sb.ToString().ReplaceHighlight();

        }
        else
        {
            text = change.MoneyChange.FormatBalanceChange();
        }
        ScrollText.ShowText(ScrollTextPrefab, text, gridCell.GetPoint(), type);
    }

    /// <summary>
    /// Delays the text by real time, so a paused or scaled game clock does not stretch it.
    /// </summary>
    private IEnumerator ShowMoneyAndInventoryChangeLater(GridCell gridCell, Wallet.BalanceChange change, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        ShowMoneyAndInventoryChange(gridCell, in change);
    }

    public void IncreaseAutoBlockSize()
    {
        autoblockSize += 1;
        RefreshMouseOver();
    }

    public void DecreaseAutoBlockSize()
    {
        // The autoblock can shrink to one inner cell, one below the default.
        if (autoblockSize <= DefaultAutoblockSize - 1)
        {
            return;
        }
        autoblockSize -= 1;
        RefreshMouseOver();
    }

    public void IncreasePlatformSize()
    {
        platformSize += 1;
        RefreshMouseOver();
    }

    public void DecreasePlatformSize()
    {
        // Platforms never go below the default length; the value is clamped back to it.
        if (platformSize <= DefaultPlatformSize)
        {
            platformSize = DefaultPlatformSize;
            return;
        }
        platformSize -= 1;
        RefreshMouseOver();
    }

    /// <summary>
    /// Adding to destinations is what allows a later click on the cell; PossibleBuild only colours
    /// it.
    /// </summary>
    public void HighlightForBuild(GridCell gridCell)
    {
        destinations.Add(gridCell);
        gridCell.PossibleBuild();
    }

    private void ClearDestinations()
    {
        destinations.ForEach(cell => { cell.ResetColor(); });
        destinations.Clear();
    }

    private GridDirection GetNewTrackToCellDirection(GridCell gridCell)
    {
        return GetDirectionFromPoints(
            new Vector2(currentlyBuiltTrack.Origin.Column, currentlyBuiltTrack.Origin.Row),
            new Vector2(gridCell.Column, gridCell.Row));
    }
    
    /// <summary>
    /// Reduces the offset between two points to a unit step by dividing by |x|, or by |y| when x is
    /// 0. From (0,0) to (3,3) gives row 1, column 1; a zero offset logs a warning and returns Zero.
    /// </summary>
    private static GridDirection GetDirectionFromPoints(Vector2 start, Vector2 end)
    {
        var dir = end - start;

        if (dir.x > 0 || dir.x < 0)
        {
            dir /= Math.Abs(dir.x);
        }
        else if (dir.y > 0 || dir.y < 0)
        {
            dir /= Math.Abs(dir.y);
        }
        else
        {
            Debug.LogWarning("Zero direction");
            return GridDirection.Zero;
        }
        return new GridDirection((int)dir.y, (int)dir.x);
    }

    /// <summary>
    /// Sizes the collider and backgrounds at 96 units per cell. The collider covers at least 100 ×
    /// 100 cells plus one margin, so a 40 × 60 grid gets 101 × 101 cells (9696 units). The full
    /// background follows the real size, and the outer one adds 600 and 400 cells, centred by its
    /// offset of 300 and 200 cells.
    /// </summary>
    private void AdjustSize(int origRows, int origColumns)
    {
        var rows = origRows;
        var columns = origColumns;
        // the old grid is not moved when new rows / columns are added
        if (rows < 100)
        {
            rows = 100;
        }
        if (columns < 100)
        {
            columns = 100;
        }
        Size = new Vector2((columns + 1) * 96, (rows + 1) * 96);
        GridCollider.size = Size;
        GridCollider.offset = new Vector2(columns * 96 / 2, rows * 96 / 2);
        GridBackgroundFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (origColumns + 1) * 96);
        GridBackgroundFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (origRows + 1) * 96);
        GridBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (columns + 600) * 96);
        GridBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (rows + 400) * 96);
        GridBackground.transform.position = new Vector3(-28800, -19200, 0);
        // The plain sprites are three times the grid area and shifted by one grid size down-left,
        // so the grid sits in their middle.
        var backgroundSize = Size * 3;
        Background.size = backgroundSize;
        var newBackgroundSize = -(backgroundSize - Size) / 2;
        Background.transform.position = newBackgroundSize;
        BackgroundPattern.size = backgroundSize;
    }

    private GridCell GetGridCellFromMousePosition()
    {
        var point = Ctx.Deps.InputController.GetInteractionPositionInWorldPoint();
        return GetGridCellFromWorldPoint(point);
    }

    /// <summary>
    /// Cell k covers world coordinates above 96k - 48 up to 96k + 48: y = 100 gives ceil(0.54) =
    /// row 1, and y = 48 gives row 0.
    /// </summary>
    public GridCell GetGridCellFromWorldPoint(Vector3 point)
    {
        var relativeRow = (int)Math.Ceiling((point.y - 48) / 96);
        var relativeColumn = (int)Math.Ceiling((point.x - 48) / 96);
        return GetGridCell(relativeColumn, relativeRow);
    }

    /// <summary>
    /// Sends an exit to the hovered cell and sets the sentinel as mouseOverCell, so MyOnMouseOver
    /// does not skip the same cell and re-runs its enter logic.
    /// </summary>
    public void RefreshMouseOver()
    {
        if (!mouseActionsEnabled)
        {
            return;
        }
        if (mouseOverCell != null)
        {
            CellMouseExit(mouseOverCell);
            mouseOverCell = voidCell;
        }
        MyOnMouseOver();
    }

    /// <summary>
    /// Turns pointer movement into cell exit and enter events; while the primary action is held,
    /// wall tools place or remove walls on each newly entered cell.
    /// </summary>
    public void MyOnMouseOver()
    {
        if (!mouseActionsEnabled)
        {
            return;
        }
        var gridCell = GetGridCellFromMousePosition();
        if (gridCell == null || Equals(gridCell, voidCell) || Equals(gridCell, mouseOverCell))
        {
            return;
        }
        if (mouseOverCell != null)
        {
            CellMouseExit(mouseOverCell);
        }
        mouseOverCell = gridCell;

        if (Ctx.Deps.InputActions.GameControls.PrimaryAction.IsPressed())
        {
            if (CanBuildWallFrom(gridCell))
            {
                PlaceWall(gridCell);
                return;
            }
            if (CanRemoveWall(gridCell))
            {
                RemoveWall(gridCell);
                return;
            }
        }
        CellMouseEnter(gridCell);
    }

    public void MyOnMouseLeftClick()
    {
        if (!mouseActionsEnabled)
        {
            return;
        }
        var gridCell = GetGridCellFromMousePosition();
        if (gridCell == null || Equals(gridCell, voidCell))
        {
            return;
        }
        // The async click handler is wrapped in a coroutine so it runs on the main thread with the
        // grid.
        StartCoroutine(CellMouseUpAsButton(gridCell).AsIEnumerator());
    }
    
    public void MyOnMouseRightClick()
    {
        if (!mouseActionsEnabled)
        {
            return;
        }
        var gridCell = GetGridCellFromMousePosition();
        if (gridCell == null || Equals(gridCell, voidCell))
        {
            return;
        }
        CellMouseUpRightButton(gridCell);
    }

    /// <summary>
    /// Removes a station platform: locates its middle cell from the track's midpoint, walks west
    /// and east to the first non-platform cells, and removes sinks, track, end signals and
    /// automation accessories. The station sign is disabled when no tracks remain.
    /// </summary>
    public void RemovePlatform(Station station, Track track)
    {
        var trackLength = Vector3.Distance(track.BoardTrack.TrackPoints.First(), track.BoardTrack.TrackPoints.Last());

        var mouseOverPoint = track.BoardTrack.transform.position + new Vector3(trackLength / 2, 0);
        var mouseOverCell = GetGridCellFromWorldPoint(mouseOverPoint);
        if (mouseOverCell == null || Equals(mouseOverCell, voidCell))
        {
            return;
        }
        if (station != null)
        {
            station.Tracks.Remove(track.StationNumber);
        }
        var gridCellAtWest = FindEndOfPlatform(mouseOverCell, GridDirection.W);
        var gridCellAtEast = FindEndOfPlatform(mouseOverCell, GridDirection.E);
        if (station?.AutomationEnabled(track.StationNumber) == true)
        {
            // Automation accessories sit on the first platform cell east of the western end.
            RemoveTrackAccessories(gridCellAtWest.Move(GridDirection.E));
        }
        var isWestSink = gridCellAtWest.IsSink();
        var isEastSink = gridCellAtEast.IsSink();
        // Sinks are removed from the board before bulldozing and their cell content cleared
        // afterwards, so the non-pure bulldoze can still pass the sink cells.
        if (isWestSink)
        {
            GameBoard.RemoveSink(gridCellAtWest.GetBoardSink());
        }
        if (isEastSink)
        {
            GameBoard.RemoveSink(gridCellAtEast.GetBoardSink());
        }
        // Bulldozes end to end in non-pure mode, which follows locked platform track.
        StartBulldoze(gridCellAtWest, false);
        BulldozeTrack(gridCellAtEast, false, false);
        if (isWestSink)
        {
            gridCellAtWest.Content = GridCell.ContentType.Null;
        }
        if (isEastSink)
        {
            gridCellAtEast.Content = GridCell.ContentType.Null;
        }
        if (gridCellAtWest.IsSemaphore())
        {
            RemoveSemaphore(gridCellAtWest);
        }
        if (gridCellAtEast.IsSemaphore())
        {
            RemoveSemaphore(gridCellAtEast);
        }
        if (station != null && station.StationSign != null && station.Tracks.Count == 0)
        {
            station.StationSign.SignEnabled = false;
        }
    }

    /// <summary>
    /// Turns a dead-end signal with one connection into a sink on the same cell and reconnects the
    /// track to it; other signals are left alone.
    /// </summary>
    public void ReplaceSemaphoreWithSink(BoardSemaphore boardSemaphore)
    {
        if (boardSemaphore.Semaphore.Connections.Count != 1)
        {
            return;
        }
        var position = boardSemaphore.transform.position;
        var track = boardSemaphore.Semaphore.Connections.First();
        var toSink = GetGridCellFromWorldPoint(position);
        Node.Disconnect(boardSemaphore.Semaphore, track);
        RemoveSemaphore(toSink, false, true);
        var sinkEntry = PlaceSink(toSink);
        Node.Connect(sinkEntry, track);
        sinkEntry.BoardSinkEntry.AdjustPosition();
    }

    /// <summary>
    /// Turns a sink back into a locked manual signal facing the given side, with its track stub on
    /// the opposite side, and reconnects the sink's track.
    /// </summary>
    public void ReplaceSinkWithSemaphore(BoardSinkEntry boardSinkEntry, GridDirection facing)
    {
        var position = boardSinkEntry.transform.position;
        var gridCell = GetGridCellFromWorldPoint(position);
        var track = boardSinkEntry.SinkEntry.RegularConnection;
        Node.Disconnect(boardSinkEntry.SinkEntry, track);
        RemoveSink(gridCell);
        var semaphore = GameBoard.CreateSemaphore(gridCell.GetPoint(), Semaphore.SemaphoreType.Manual, facing);
        semaphore.Active = true;
        semaphore.Locked = true;
        gridCell.Content = facing.IsEast ? GridCell.ContentType.ManualSemaphoreEast : GridCell.ContentType.ManualSemaphoreWest; 
        gridCell.AddTrack(facing.IsEast ? GridDirection.W : GridDirection.E);
        Node.Connect(semaphore, track);
    }
    
    /// <summary>
    /// Walks from a platform cell until the first non-platform cell, which is the end signal or
    /// sink cell.
    /// </summary>
    private static GridCell FindEndOfPlatform(GridCell currentCell, GridDirection gridDirection)
    {
        while (currentCell.IsPlatform())
        {
            currentCell = currentCell.Move(gridDirection);
        }
        return currentCell;
    }

    /// <summary>
    /// Arms the platform tool and stores the station, number and sink sides that PlacePlatform
    /// reads on the next valid click.
    /// </summary>
    public void BuildPlatform(Station station, int platformStationNumber, bool eastSink = false, bool westSink = false)
    {
        SetTypeToBuild(TypeToBuild.Platform);
        stationForBuild = station;
        platformNum = platformStationNumber;
        eastPlatformSink = eastSink;
        westPlatformSink = westSink;
    }

    public void BuildStationSign(Station station)
    {
        SetTypeToBuild(TypeToBuild.StationSign);
        stationForBuild = station;
    }

    /// <summary>
    /// Raises a connection's speed by one step in speed-change mode, or shows why it cannot. The
    /// event reports the speed one index below the new one as the previous speed.
    /// </summary>
    public void UpgradeConnectionSpeed(Connection connection)
    {
        if (CurrentTypeToBuild != TypeToBuild.TrackSpeedChange)
        {
            return;
        }

        var canUpgrade = false;
        CachedLocalizedString cantUpgradeReason = null;
        switch (ConnectionUpgradeCheck(connection))
        {
            case ConnectionUpgradability.Ok:
                canUpgrade = true;
                break;
            case ConnectionUpgradability.NokInactive:
                cantUpgradeReason = LsTrackInactive;
                break;
            case ConnectionUpgradability.NokMaxSpeedReached:
                cantUpgradeReason = LsTrackMaxSpeedReached;
                break;
            case ConnectionUpgradability.NokSpeedNotResearched:
                cantUpgradeReason = LsTrackSpeedNotUnlocked;
                break;
            case ConnectionUpgradability.NokInsufficientFunds:
                cantUpgradeReason = LsInsufficientFunds;
                break;
            case ConnectionUpgradability.NokOccupied:
                cantUpgradeReason = LsOccupiedOrAllocated;
                break;
        }

        if (!canUpgrade)
        {
            if (cantUpgradeReason != null)
            {
                ShowBuildAlert(GetGridCell(connection.BoardConnection.GetGridPoint()), cantUpgradeReason);
            }
            return;
        }

        ShowMoneyAndInventoryChange(GetGridCell(connection.BoardConnection.GetGridPoint()), CurrencyWallet.ConnectionUpgrade(connection));
        connection.UpgradeSpeed();
        connection.BoardConnection.DisplayPossibleUpgrade();
        connection.BoardConnection.PaintBySpeed();
        Ctx.Deps.EventManager.TriggerTrackSpeedChanged(connection, Connection.Speeds[connection.MaxSpeedIdx - 1], connection.MaxSpeedKmph);
    }

    /// <summary>
    /// Lowers a connection's speed by one step unless it is already at index 0, inactive or not
    /// free; the event reports the speed one index above as the previous speed.
    /// </summary>
    public void DowngradeConnectionSpeed(Connection connection)
    {
        if (CurrentTypeToBuild != TypeToBuild.TrackSpeedChange)
        {
            return;
        }

        if (connection.MaxSpeedIdx == 0)
        {
            return;
        }

        var gridCell = GetGridCell(connection.BoardConnection.GetGridPoint());
        
        if (!connection.Active)
        {
            ShowBuildAlert(gridCell, LsTrackInactive);   
            return;
        }
        
        if (connection.GetBoardNode().GetNodeForVisualState().AllocationState != Node.State.Free)
        {
            ShowBuildAlert(gridCell, LsOccupiedOrAllocated);
            return;
        }
        
        ShowMoneyAndInventoryChange(gridCell, CurrencyWallet.ConnectionDowngrade(connection));
        connection.DowngradeSpeed();
        connection.BoardConnection.DisplayPossibleUpgrade();
        connection.BoardConnection.PaintBySpeed();
        Ctx.Deps.EventManager.TriggerTrackSpeedChanged(connection, Connection.Speeds[connection.MaxSpeedIdx + 1], connection.MaxSpeedKmph);
    }

    /// <summary>
    /// Forces the full grid background to opaque and gives the plain one the configured background
    /// colour.
    /// </summary>
    public void UpdateBackground()
    {
        var color = GridBackgroundFull.color;
        color.a = 1;
        GridBackgroundFull.color = color;
        color = Deps.Colors.BackgroundColor;
        GridBackground.color = color;
    }
    
    /// <summary>
    /// Tests in order: active, upgradable, researched (skipped in the editor), affordable, free;
    /// the first failing test decides the message shown.
    /// </summary>
    private ConnectionUpgradability ConnectionUpgradeCheck(Connection connection)
    {
        if (!connection.Active)
        {
            return ConnectionUpgradability.NokInactive;   
        }
        if (!connection.Upgradable)
        {
            return ConnectionUpgradability.NokMaxSpeedReached;
        }
        if (Ctx.Deps.ResearchController != null && !inEditor)
        {
            var researchValue = Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.TrackSpeed);
            // The next speed step must not exceed the researched track speed.
            var speedValue = Connection.Speeds[connection.MaxSpeedIdx + 1];
            if (researchValue < speedValue)
            {
                return ConnectionUpgradability.NokSpeedNotResearched;
            }
        }

        if (!CurrencyWallet.CanUpgradeConnection(connection))
        {
            return ConnectionUpgradability.NokInsufficientFunds;
        }
        
        var possibleState = connection.GetBoardNode().GetNodeForVisualState();
        if (possibleState.AllocationState != Node.State.Free)
        {
            return ConnectionUpgradability.NokOccupied;
        }

        return ConnectionUpgradability.Ok;
    }

    private enum ConnectionUpgradability
    {
        Ok,
        NokInactive,
        NokMaxSpeedReached,
        NokSpeedNotResearched,
        NokInsufficientFunds,
        NokOccupied,
    }

    /// <summary>
    /// Plays particles at the start cell and moves them to the end cell over 0.5 s before stopping;
    /// a previous sequence is completed first so only one runs.
    /// </summary>
    private void PlayBuildDustAnimation(Vector3 playFromGridCell, Vector3 playUntilGridcell)
    {
        BuildParticlesMultiCell.transform.position = playFromGridCell;
        
        buildAnimationSequence?.Complete(true);
        buildAnimationSequence = DOTween.Sequence()
            .PrependCallback(BuildParticlesMultiCell.Play)
            .Join(BuildParticlesMultiCell.transform.DOMove(playUntilGridcell, 0.5f))
            .AppendCallback(BuildParticlesMultiCell.Stop)
            .OnKill(() => buildAnimationSequence = null)
            .Play();
    }

    /// <summary>
    /// Callback for SearchConnector; it gets the reached cell and the search origin and returns
    /// true to stop the search.
    /// </summary>
    public delegate bool ProcessDestination(
        DirectionalVisitedCell visitedCell, DirectionalVisitedCell originVisitedCell);

    /// <param name="isDestination">Actual search condition</param>
    /// <param name="processDestination">callback after hitting a valid destination; return true to stop the search</param>
    public void SearchConnector(GridCell origin, GridDirection initialDirection,
        Predicate<DirectionalVisitedCell> isDestination,
        ProcessDestination processDestination)
    {
        // The bounding box is computed once and kept until ClearNonEmptyAreaCache, so callers must
        // clear it after the grid changes.
        if (nonEmptyAreaCache == null)
        {
            nonEmptyAreaCache = NonEmptyArea;
        }

        // Search states are (cell, direction) pairs, since the directions a connector may turn to
        // depend on the direction it came in.
        var visited = new HashSet<DirectionalVisitedCell>();
        var toDo = new PriorityQueue<DirectionalVisitedCell>();

        // Uses the [minRow, maxCol, maxRow, minCol] order of NonEmptyArea.
        bool OutsideNonEmptyArea(GridCell cell) =>
            cell.Row < nonEmptyAreaCache[0] || cell.Row > nonEmptyAreaCache[2] ||
            cell.Column < nonEmptyAreaCache[3] || cell.Column > nonEmptyAreaCache[1];

        void VisitFrom(VisitedCell fromCell, GridDirection moveTo)
        {
            var cell = fromCell.GridCell.Move(moveTo);
            // Diagonal steps cost about √2 (1.414), so straight routes are dequeued before
            // diagonal ones of similar length.
            var step = moveTo.IsDiagonal() ? 1.414f : 1f;
            var nextCell = new DirectionalVisitedCell(cell, fromCell, fromCell.Distance + step, moveTo);
            if (visited.Contains(nextCell))
            {
                return;
            }
            toDo.Add(nextCell, nextCell.IntDistance);
        }

        // The origin is stored as if reached while moving back toward initialDirection; it expands
        // only initialDirection.
        var initialDirectionBack = initialDirection.Opposite();
        var sourceVisitedCell = new DirectionalVisitedCell(origin, null,0, initialDirectionBack);
        toDo.Add(sourceVisitedCell, 0);
        while (!toDo.IsEmpty())
        {
            var visitedCell = toDo.Dequeue();
            if (visited.Contains(visitedCell))
            {
                continue;
            }
            visited.Add(visitedCell);
            // A destination is reported even when it is a boundary cell, since the boundary check
            // below comes later.
            if (isDestination(visitedCell))
            {
                if (processDestination(visitedCell, sourceVisitedCell))
                {
                    break;
                }
            }
            // Boundary content and cells outside the used area are not expanded, which bounds the
            // search.
            if (VisitedCell.BoundaryContentTypes.Contains(visitedCell.GridCell.Content) ||
                OutsideNonEmptyArea(visitedCell.GridCell))
            {
                continue;
            }
            // Locked signals other than the origin stop the search from passing through.
            if (VisitedCell.SemaphoreContentTypes.Contains(visitedCell.GridCell.Content) &&
                !Equals(sourceVisitedCell, visitedCell) &&
                (visitedCell.GridCell.GetBoardSemaphore().Semaphore.Locked))
            {
                continue;
            }
            List<GridDirection> buildDirections;
            if (!Equals(visitedCell, sourceVisitedCell))
            {
                buildDirections = visitedCell.VisitDirection.PossibleBuildDirections();
            }
            else
            {
                buildDirections = new List<GridDirection> {initialDirection};
            }
            buildDirections
                .Where(gridDirection => !visitedCell.GridCell.IsThroughWall(gridDirection))
                .ForEach(gridDirection =>
                {
                    VisitFrom(visitedCell, gridDirection);
                });
        }
    }

    /// <summary>
    /// Bounding box of used cells in NonEmptyArea order, or null until the next SearchConnector
    /// call computes it.
    /// </summary>
    [CanBeNull]
    private int[] nonEmptyAreaCache;

    public void ClearNonEmptyAreaCache()
    {
        nonEmptyAreaCache = null;
    }

    private void PlayBuildSound()
    {
        RuntimeManager.PlayOneShot(Build);
    }

    private void PlayBuildCompletedSound()
    {
        RuntimeManager.PlayOneShot(BuildComplete);
    }

    private void PlayBulldozeCompleteSound()
    {
        RuntimeManager.PlayOneShot(BulldozeComplete);
    }

    /// <summary>
    /// Records whether the node counts as built from inventory under the current level rules.
    /// </summary>
    public void SetBuiltFromInventory(Node node)
    {
        node.BuiltFromInventory = IsBuildingFromInventory();
    }

    /// <summary>
    /// Money is used outside the editor when the wallet's economy is enabled.
    /// </summary>
    private bool IsBuildingFromWallet()
    {
        if (inEditor)
        {
            return false;
        }
        return Deps.GameControllers.Wallet.EconomyEnabled;
    }

    /// <summary>
    /// Inventory rules apply outside the editor, when unrestricted building is off and the level
    /// defines an inventory.
    /// </summary>
    public bool IsBuildingFromInventory()
    {
        if (inEditor)
        {
            return false;
        }
        if (Deps.LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled)
        {
            return false;
        }
        if (!Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Serializable snapshot of the grid shape and every cell, restored by Load.
    /// </summary>
    [Serializable]
    public class SavedGameGrid
    {
        private readonly int rows;
        private readonly int columns;
        private readonly HashSet<GridCell.SavedGridCell> cells;

        private SavedGameGrid()
        {
        }

        /// <summary>
        /// Columns is left at the length of the last row, so the grid is rebuilt as a rectangle of
        /// that width.
        /// </summary>
        public SavedGameGrid(GameGrid gameGrid)
        {
            cells = new HashSet<GridCell.SavedGridCell>();
            rows = gameGrid.cells.Length;
            foreach (var gridCells in gameGrid.cells)
            {
                columns = gridCells.Length;
                foreach (var gridCell in gridCells)
                {
                    cells.Add(new GridCell.SavedGridCell(gridCell));
                }
            }
        }

        /// <summary>
        /// Coroutine that restores the grid. It reuses the arrays when their shape matches, else
        /// allocates them and creates empty cells in batches of LoadingBatch with a yield per
        /// batch. It then loads each saved cell and resizes the colliders.
        /// </summary>
        public IEnumerator Load(GameGrid gameGrid)
        {
            if (!CanReuse(gameGrid))
            {
                gameGrid.cells = new GridCell[rows][];
                for (var i = 0; i < rows; i++)
                {
                    gameGrid.cells[i] = new GridCell[columns];
                }
                var yieldCount = 0;
                foreach (var savedGridCell in cells)
                {
                    // to initialize change color
                    var gridCell = new GridCell();
                    gameGrid.cells[savedGridCell.row][savedGridCell.column] = gridCell;
                    if (++yieldCount % LoadingBatch == 0)
                    {
                        yield return null;
                    }
                }
            }
            // required before AutoBlock creation
            cells.ForEach(savedCell =>
            {
                var gridCell = gameGrid.cells[savedCell.row][savedCell.column];
                savedCell.Load(gridCell, gameGrid);
            });
            gameGrid.AdjustSize(rows, columns);
            yield return null;
        }

        /// <summary>
        /// Reuse needs the same row count and every row with the saved column count.
        /// </summary>
        private bool CanReuse(GameGrid gameGrid) =>
            gameGrid.cells != null 
            && gameGrid.cells.Length == rows 
            && gameGrid.cells.All(row => row != null && row.Length == columns);
    }

    /// <summary>
    /// Queue entry for the station searches: a cell and its step count from the start.
    /// </summary>
    private class GridSearch
    {
        public GridCell GridCell;
        public int Distance;

        public GridSearch(GridCell gridCell, int distance)
        {
            GridCell = gridCell;
            Distance = distance;
        }
    }

    /// <summary>
    /// State of a track being drawn: the current origin cell, the board track, its bend points,
    /// whether it started on a track end, the track it started on and the last drawn direction.
    /// </summary>
    private class NewTrack
    {
        public GridCell Origin { get; private set; }
        public BoardTrack NewBoardTrack { get; set; }
        public readonly List<Vector2> Bendpoints = new List<Vector2>();
        public bool StartedFromTrackEnd;
        public BoardTrack OriginBoardTrack;
        public GridDirection Direction;

        /// <summary>
        /// Creates the board track and a Track for it; the Track is not kept here, and
        /// newTrack.Track is read right after, so the Track constructor attaches itself to the
        /// board track.
        /// </summary>
        public NewTrack(GridCell origin, BoardTrack prefab, Transform parent, int speedIndex)
        {
            var newTrack = Instantiate(prefab, parent);
            _ = new Track(newTrack, new List<Vector2>(), false) {MaxSpeedIdx = speedIndex};
            Origin = origin;
            // Recorded at the start so CanBuildNewTrackTo can refuse joining back to the origin
            // track's end.
            StartedFromTrackEnd = Origin.IsTrackEnd();
            OriginBoardTrack = origin.GetBoardTrack();
            NewBoardTrack = newTrack;
            var originPosition = new Vector2(origin.Column, origin.Row);
            AddPoint(originPosition);
            Direction = GridDirection.Zero;
            newTrack.Track.Active = true;
        }

        private void RefreshBoardTrack()
        {
            NewBoardTrack.Track.UpdatePoints(Bendpoints);
            NewBoardTrack.InitTrack(Bendpoints);
            NewBoardTrack.PaintBySpeed();
        }

        /// <summary>
        /// Makes the reached cell the new origin and adds it as a bend point.
        /// </summary>
        public void ContinueTrack(GridCell cell, GridDirection direction)
        {
            Origin.ResetColor();
            Origin = cell;
            Direction = direction;
            AddPoint(cell.GetPoint()); //position
        }

        /// <summary>
        /// Names the track, records its inventory origin and registers it with the node repository.
        /// </summary>
        public void FinishTrack()
        {
            NewBoardTrack.Track.CreateName();
            Ctx.Deps.GameGrid.SetBuiltFromInventory(NewBoardTrack.Track);
            Ctx.Deps.NodeRepository.AddNode(NewBoardTrack.Track);
        }

        /// <summary>
        /// A new point collinear with the last two replaces the last one instead of adding a bend:
        /// for (0,0), (2,0) and new (5,0), both unit vectors from (5,0) are (-1,0), so (2,0)
        /// becomes (5,0).
        /// </summary>
        private void AddPoint(Vector2 point)
        {
            if (Bendpoints.Count > 1)
            {
                var prevAngle = (Bendpoints.Last() - point).normalized;
                var nextAngle = (Bendpoints[Bendpoints.Count - 2] - point).normalized; 
                if (prevAngle == nextAngle)
                {
                    Debug.Log("Omitting last point: " + Bendpoints.Last());
                    Bendpoints[Bendpoints.Count - 1] = point;
                } else
                {
                    Bendpoints.Add(point);
                }
            }
            else
            {
                Bendpoints.Add(point);
            }
            RefreshBoardTrack();
        }
    }

    /// <summary>
    /// Search state that includes the arrival direction; equality and hashing both use it, so one
    /// cell reached from two directions gives two states.
    /// </summary>
    public class DirectionalVisitedCell : VisitedCell
    {
        public readonly GridDirection VisitDirection;

        public DirectionalVisitedCell(GridCell gridCell, VisitedCell visitedFrom, float distance,
            GridDirection visitDirection) : base(gridCell, visitedFrom, null, distance)
        {
            VisitDirection = visitDirection;
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!(obj is DirectionalVisitedCell visitedCell))
            {
                return false;
            }
            return Equals(VisitDirection, visitedCell.VisitDirection);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the direction hash, matching the fields Equals compares.
            return base.GetHashCode() * 397 ^ VisitDirection.GetHashCode();
        }
    }
}
}
