/*
 * Manages board placeables: a registry of definitions offered by category, the list of placed
 * items, interactive placement, build mode, and save and load. ToPlace creates a placeable and
 * loads its object as a ghost. Update moves the ghost with the pointer, optionally snapped to the
 * grid, until a primary click places it or a secondary click cancels it. Placing adds the item to
 * the list, which build mode changes and saving walk. A construction ambient event plays while
 * build mode is on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FMOD.Studio;
using FMODUnity;
using Game.Controller;
using Game.Placeables.Definitions;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Placeables
{
    public class PlaceableController : AbstractController, IPlaceableController
    {
        /// <summary>
        /// Every placed object gets this z, whatever position is passed in.
        /// </summary>
        private const float ZPosition = -5;
        public GameObject PlaceableHolder;
        public EventReference ConstructionAmbient;

        private readonly List<IPlaceable> placeables = new();
        /// <summary>
        /// A set, so registering the same definition instance twice keeps one entry.
        /// </summary>
        private readonly HashSet<IPlaceableDefinition> registeredPlaceable = new();

        private EventInstance constructionAmbient;
        private IPlaceable placing;
        private GameObject placingObject;

        private bool inBuilding;

        private Vector3 mousePos;

        protected override void Awake()
        {
            base.Awake();

            RegisterPlaceable(new RectanglePlaceableDefinition());
            constructionAmbient = RuntimeManager.CreateInstance(ConstructionAmbient);
        }

        private void OnEnable()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed += OnPrimaryClick;
            Deps.InputActions.GameControls.SecondaryAction.performed += OnSecondaryClick;
        }

        private void OnDisable()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed -= OnPrimaryClick;
            Deps.InputActions.GameControls.SecondaryAction.performed -= OnSecondaryClick;
        }

        private void OnPrimaryClick(InputAction.CallbackContext obj)
        {
            // Ignored until a ghost has finished loading, and while the pointer is over UI.
            if (placingObject == null || placing == null || Deps.InputController.IsMouseOverUI()) return;

            // Places at the ghost's current position, which may be grid-snapped, rather than
            // reading the pointer again.
            PlaceGhost(placingObject.transform.position);
        }

        private void OnSecondaryClick(InputAction.CallbackContext obj)
        {
            if (placingObject == null || placing == null || Deps.InputController.IsMouseOverUI()) return;

            CancelPlacing();
        }

        private void Update()
        {
            if (placingObject == null || placing == null) return;

            mousePos = Deps.InputController.GetInteractionPositionInWorldPoint();
            if (IsAlignToGridPressed())
            {
                placingObject.transform.position = Board.GameBoard.AlignToGrid(mousePos);
            }
            else
            {
                placingObject.transform.position = mousePos;
            }
        }

        public bool IsAlignToGridPressed()
        {
            return Deps.InputActions.BuildControls.AlignToGridModifier.ReadValue<float>() > 0;
        }

        public void RegisterPlaceable(IPlaceableDefinition definition)
        {
            registeredPlaceable.Add(definition);
        }

        private void PlaceGhost(Vector3 position)
        {
            // The loaded ghost object becomes the placed object. Clearing the fields afterwards
            // stops Update from moving it.
            Place(placing, placingObject, position);
            placingObject = null;
            placing = null;
        }

        public async Task<GameObject> Place(IPlaceable placeable, Vector3 position)
        {
            GameObject go = await GetGameObject(placeable);
            Place(placeable, go, position);
            return go;
        }

        public void Place(IPlaceable placeable, GameObject go, Vector3 position)
        {
            // The current build mode is passed, so items placed during construction start
            // editable.
            placeable.PlaceObject(go, new Vector3(position.x, position.y, ZPosition), PlaceableHolder.transform,
                inBuilding);
            placeables.Add(placeable);
        }

        public void CancelPlacing()
        {
            if (placing != null) placing.ReleaseGameObject();

            // Clearing placing is what makes a pending ToPlace release its object when its load
            // finishes.
            placingObject = null;
            placing = null;
        }

        public void BuildModeOff()
        {
            CancelPlacing();
            foreach (IPlaceable placeable in placeables) placeable.BuildModeOff();
            inBuilding = false;
            constructionAmbient.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public void BuildModeOn()
        {
            foreach (IPlaceable placeable in placeables) placeable.BuildModeOn();
            inBuilding = true;
            // The ambient instance is created once in Awake; build mode only stops and restarts
            // it, and OnDestroy releases it.
            constructionAmbient.start();
        }

        private void OnDestroy()
        {
            constructionAmbient.stop(STOP_MODE.ALLOWFADEOUT);
            constructionAmbient.release();
        }

        public IEnumerable<IPlaceableDefinition> GetCategory(Category category, bool inEditor)
        {
            return registeredPlaceable.Where(definition => definition.Category == category);
        }

        public async void ToPlace(IPlaceableDefinition definition)
        {
            CancelPlacing();
            Deps.CameraController.SetRaycastForPlaceable();
            IPlaceable current = definition.CreatePlaceable();
            placing = current;
            GameObject loaded = await GetGameObject(current);
            // If placing changed during the load, through CancelPlacing or another ToPlace, this
            // object is released instead of becoming the ghost. Example: pick A, then B; A's load
            // finishes after B is chosen, sees placing is B, and releases A.
            if (placing != current)
            {
                current.ReleaseGameObject();
                return;
            }
            placingObject = loaded;
        }

        private async Task<GameObject> GetGameObject(IPlaceable placeable)
        {
            GameObject gameObject = await placeable.GetGameObjectAsync();
            // Parented under the holder as soon as it exists, so ghosts sit with placed items.
            if (gameObject != null) gameObject.transform.parent = PlaceableHolder.transform;

            return gameObject;
        }

        [System.Serializable]
        public class SavedPlaceableController
        {
            private List<SavedPlaceableState> placeables = new();

            private SavedPlaceableController()
            {
            }

            public SavedPlaceableController(PlaceableController controller)
            {
                // Only items with ShouldBeSaved are stored. The base default is false, so
                // addressable and sprite items are skipped unless a subclass overrides it, as
                // RectanglePlaceable does.
                foreach (IPlaceable placeable in controller.placeables)
                    if (placeable.ShouldBeSaved)
                        placeables.Add(placeable.GetSavedState());
            }

            public async void Load(PlaceableController placeableController)
            {
                // Items are placed in saved order, each load awaited before the next. Because the
                // method is async void, the caller returns before loading finishes.
                foreach (SavedPlaceableState state in placeables)
                {
                    IPlaceable placeable = state.Load();
                    // Goes through the normal Place path, so the controller's current build mode
                    // applies.
                    await placeableController.Place(placeable, state.Position);
                }
            }
        }
    }
}
