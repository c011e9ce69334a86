/*
 * Draws one pooled vehicle of a board train, picking its sprite by vehicle type and level of
 * detail and its material and color from highlight, LOD and station coloring. Property setters
 * only store a value and set redrawNeeded; RedrawIfNeeded applies the material and color, and
 * ForceRedraw and LOD changes trigger it at once. Settings, interface and LOD events are bound in
 * OnEnable and OnDisable, but station color changes are bound for the whole object lifetime. Each
 * frame it sets exhaust particles from train speed, and a collision with another visible train's
 * vehicle ends the game unless the shared node is in shunting.
 */
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Train;
using Pool;
using UnityEngine;
using UnityEngine.Profiling;

namespace Game.Board
{
    public class BoardVehicle : PooledObject, IFocusable
    {
        /// <summary>
        /// Starts true so the first RedrawIfNeeded paints even if no setter changed anything.
        /// </summary>
        private bool redrawNeeded = true;
        public SpriteRenderer SpriteRenderer;
        /// <summary>
        /// The three sprite arrays are indexed by lodLevel, so each needs an entry for every LOD
        /// level the camera reports.
        /// </summary>
        public Sprite[] SpriteLoco;
        public Sprite[] SpritePassenger;
        public Sprite[] SpriteCargo;
        public ParticleSystem ParticleSystem;
        public BoxCollider2D ClickCollider;

        public Material MaterialNormal;
        public Material MaterialHover;
        public Material MaterialLod2;
    
        private Vehicle vehicle;
        private Colors colors;
        public BoardTrain ParentTrain;
        private Vector2 originalSize;

        private float CurrentSpeed;
        private ParticleSystem.EmissionModule emissionModule;
        private ParticleSystem.MainModule mainModule;

        private bool highlight;
        private OperationMode trainOperationMode;

        private bool coloredStations;
        private int lodLevel;
    
        /// <summary>
        /// Setting the same vehicle again does nothing; a new one swaps the sprite at once and
        /// leaves the color to the next redraw.
        /// </summary>
        public Vehicle Prototype
        {
            set
            {
                if (vehicle == value)
                    return;

                vehicle = value;
                redrawNeeded = true;
                UpdateSprites(value);
            }
        }

        public bool Highlight
        {
            set
            {
                if (highlight == value)
                    return;

                highlight = value;
                redrawNeeded = true;
            }
        }

        public OperationMode TrainOperationMode
        {
            set
            {
                if (trainOperationMode == value)
                    return;

                trainOperationMode = value;
                redrawNeeded = true;
            }
        }

        public Vector3 Center
        {
            set => transform.localPosition = value;
        }

        private Vector3 orientation;

        public Vector3 Head
        {
            // The vector runs from the head to the center. When twice its length is shorter than
            // the original width the sprite is shortened to it, e.g. width 40 with the head 15
            // away gives width 30.
            set
            {
                Vector3 vector = transform.localPosition - value;

                if (vector.Equals(orientation))
                {
                    return;
                }
                orientation = vector;
                SpriteRenderer.size = orientation.magnitude * 2 < originalSize.x ? new Vector2(orientation.magnitude * 2, originalSize.y) : originalSize;
                // Rotating local left onto head-to-center puts the head on the sprite's local +x
                // side.
                transform.localRotation = Quaternion.FromToRotation(Vector3.left, vector);
            }
        }

        private void Awake()
        {
            originalSize = SpriteRenderer.size;
            // The emission and main modules are cached once, and their later settings apply to the
            // particle system.
            emissionModule = ParticleSystem.emission;
            mainModule = ParticleSystem.main;
            colors = Ctx.Deps.Colors;
        
            // Built once with auto-kill off so Arrive can restart it each time; OnKill clears the
            // field.
            arriveTween = transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 10).SetAutoKill(false).OnKill(() =>
            {
                arriveTween = null;
            });
            // Subscribed in Awake and removed in OnDestroy, so station color changes also reach
            // vehicles that are disabled in the pool.
            Ctx.Deps.EventManager.StationColorChanged += ForceRedraw;
        }

        public void OnEnable()
        {
            Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            // Handlers are run once here because events raised while the vehicle was disabled were
            // missed.
            UpdateSettings();
            InterfaceConfigurationChanged();
            Ctx.Deps.EventManager.LodChanged += LodChanged;
            LodChanged(MainControllerHolder.Current.GetBoardCamera().LodLevel);
        }

        private void LodChanged(int newLevel)
        {
            lodLevel = newLevel;
            redrawNeeded = true;
            // Redraws before swapping sprites, so the material for the new level is set first.
            RedrawIfNeeded();
            UpdateSprites(vehicle);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        private void UpdateSettings()
        {
            emissionModule.enabled = PlayerSettings.GetTrainParticles();
        }

        private void InterfaceConfigurationChanged()
        {
            coloredStations = Ctx.Deps.InterfaceController.ColoredStationSigns;
            
            if (ParentTrain != null)
            {
                ForceRedraw();
            }
        }

        private void Update()
        {
            if (ParentTrain is null)
                return;

            CurrentSpeed = ParentTrain.Train.CurrentSpeed;

            // Speed times 3.6 must exceed 15 for particles to be emitted; at speed 30 the rate is
            // between 0.25 and 0.5.
            if (CurrentSpeed * 3.6f > 15)
            {
                emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(ParentTrain.Train.CurrentSpeed / 120, ParentTrain.Train.CurrentSpeed / 60);
            }
            else
            {
                emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(0);
            }

            // The sprite is hidden while the precession key is held and shown otherwise; it is
            // only written when the state must change.
            if (Ctx.Deps.InputController.PrecessionKeyPressed() == SpriteRenderer.enabled)
            {
                SpriteRenderer.enabled = !Ctx.Deps.InputController.PrecessionKeyPressed();
            }
        }

        private void UpdateSprites(Vehicle vehicle)
        {
            // Any other type, including null, gets the cargo sprite.
            switch (vehicle)
            {
                case Locomotive _:
                    SpriteRenderer.sprite = SpriteLoco[lodLevel];
                    break;
            
                case PassengerCar _:
                    SpriteRenderer.sprite = SpritePassenger[lodLevel];
                    break;
            
                default:
                    SpriteRenderer.sprite = SpriteCargo[lodLevel];
                    break;
            }
        }

        private Tweener arriveTween;

        public void Arrive()
        {
            arriveTween.Restart();
        }
        
        private void OnDestroy()
        {
            arriveTween?.Kill();
            Ctx.Deps.EventManager.StationColorChanged -= ForceRedraw;
        }

        public void ForceRedraw()
        {
            redrawNeeded = true;
            RedrawIfNeeded();
        }

        public void RedrawIfNeeded()
        {
            if (!redrawNeeded)
            {
                return;
            }

            var vehicleColor = vehicle switch
            {
                Locomotive => colors.LocomotiveColor,
                PassengerCar => colors.PassangerCarColor,
                _ => colors.CargoCarColor
            };

            switch (lodLevel)
            {
                // LOD 2 always uses its own material, ignoring highlight.
                case 2:
                    SpriteRenderer.material = MaterialLod2;
                    break;
                
                default:
                    if (highlight)
                    {
                        SpriteRenderer.material = MaterialHover;
                    }
                    else
                    {
                        SpriteRenderer.material = trainOperationMode switch
                        {
                            OperationMode.Shunting => MaterialNormal,
                            _ => MaterialNormal
                        };
                    }
                    break;
            }

            // Color is set only once the vehicle belongs to a train; the flag is cleared either
            // way.
            if (ParentTrain != null)
            {
                var visit = ParentTrain.Train.NextStationVisitForDispatching();
                // With station coloring on, vehicles without a control post take the color of the
                // train's next dispatching station.
                if (coloredStations && visit != null && !vehicle.HasControlPost)
                {
                    SpriteRenderer.color = Colors.GetStationColor(visit.Station);
                }
                else
                {
                    SpriteRenderer.color = vehicleColor;
                }
            }

            redrawNeeded = false;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // Colliders without a BoardTrain above them, vehicles of the same train and invisible
            // trains never cause a crash.
            var otherParentTrain = other.collider.GetComponentInParent<BoardTrain>();
            if (otherParentTrain == null)
            {
                return;
            }

            if (otherParentTrain == ParentTrain)
            {
                return;
            }

            if (!ParentTrain.Train.TrainIsVisible)
            {
                return;
            }

            // The first node that both trains occupy decides whether the contact is allowed.
            var firstIntersectNode = otherParentTrain.Train.OccupiedNodes.Intersect(ParentTrain.Train.OccupiedNodes).FirstOrDefault();

            // Rule Shunting doesn't crash. Only other trains appear.
            if (firstIntersectNode != null && firstIntersectNode.AllocationState == Railroad.Node.State.Shunting)
            {
                return;
            }
        
            // Any other contact ends the game, reporting both trains' reporting numbers.
            Ctx.Deps.GameController.TrainCrashGameOver(ParentTrain.Train.ReportingNumber, otherParentTrain.Train.ReportingNumber);
        }
    
        public void Clear()
        {
            ReturnToPool();
        }

        public Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }
    }
}
