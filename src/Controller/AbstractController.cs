/*
 * Base for game controllers. It resolves the shared controllers context from a ControllersFinder
 * on the same GameObject, measures a per-frame time budget, and spreads a sparse update across
 * frames. Each instance takes a remainder from 0 to 9 in Awake order, and FixedUpdate runs
 * SparseFixedUpdate only in frames whose count has that remainder.
 */
using Game.Context;
using UnityEngine;

namespace Game.Controller
{
    public abstract class AbstractController : MonoBehaviour
    {
        private const float FrameYieldTime = 0.04f;
        private const int fixedUpdateFrameModulus = 10;
        private static int nextFixedUpdateFrameReminder = 0;

        private int fixedUpdateFrameReminder;
        private IControllers deps;

        /// <summary>
        /// Lazily initialised, so reading Deps before Awake still finds or adds the
        /// ControllersFinder.
        /// </summary>
        public IControllers Deps
        {
            get
            {
                if (deps == null)
                {
                    InitDeps();
                }

                return deps;
            }
            set => deps = value;
        }

        private int? currentFrame;
        private float frameStart;
        /// <summary>
        /// Becomes true once more than 0.04 s of real time has passed since the first query in the
        /// current frame; that first query records the start, so it always returns false.
        /// </summary>
        protected bool IsEnoughForFrame => InternalIsEnoughForFrame(ref currentFrame, ref frameStart, FrameYieldTime);

        private bool InternalIsEnoughForFrame(ref int? currentFrame, ref float frameStart, float FrameYieldTime)
        {
            if ((this.currentFrame == null) || (this.currentFrame.Value != UnityEngine.Time.frameCount))
            {
                currentFrame = UnityEngine.Time.frameCount;
                frameStart = UnityEngine.Time.realtimeSinceStartup;
            }

            return (UnityEngine.Time.realtimeSinceStartup - frameStart) > FrameYieldTime;
        }

        protected virtual void Awake()
        {
            // Round-robin slot: the first controller to wake gets 0, the tenth gets 9, the
            // eleventh gets 0 again. The counter is static and shared by all subclasses.
            fixedUpdateFrameReminder = nextFixedUpdateFrameReminder++;
            nextFixedUpdateFrameReminder %= fixedUpdateFrameModulus;
            
            InitDeps();
        }

        private void InitDeps()
        {
            ControllersFinder finder = GetComponent<ControllersFinder>();
            if (finder == null)
            {
                finder = gameObject.AddComponent<ControllersFinder>();
            }
            this.Deps = finder.Ctx;
        }

        protected virtual void SparseFixedUpdate()
        {
        }

        protected virtual void FixedUpdate()
        {
            // Keyed to the rendered frame count, so in a matching frame it runs in every fixed
            // step of that frame, and in none if no fixed step falls there.
            if (UnityEngine.Time.frameCount % fixedUpdateFrameModulus == fixedUpdateFrameReminder)
            {
                SparseFixedUpdate();
            }
        }
    }
}
