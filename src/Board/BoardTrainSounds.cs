/*
 * Drives one train's looping FMOD ambient sound, feeding it the train's speed and a movement state
 * every frame, and plays a one-shot clip when that train's schedule finishes. Start creates,
 * starts and attaches the instance and caches the parameter IDs. Update does nothing until Start
 * has run, and OnDestroy stops the instance with fade-out and then releases it.
 */
using FMOD.Studio;
using FMODUnity;

using Game.Context;

using UnityEngine;

namespace Game.Board
{
    public class BoardTrainSounds : MonoBehaviour
    {
        public EventReference FinishedClip;

        public Train.Train Train;

        public EventReference TrainAmbientEvent;

        private EventInstance trainAmbient;

        private PARAMETER_ID speedParamId;
        private PARAMETER_ID stateParamId;

        private int state;

        private bool paramsCached;

        private void Start()
        {
            trainAmbient = RuntimeManager.CreateInstance(TrainAmbientEvent);
            trainAmbient.start();
            RuntimeManager.AttachInstanceToGameObject(trainAmbient, GetComponent<Transform>());

            trainAmbient.getDescription(out EventDescription trainAmbientDescription);
            trainAmbientDescription.getParameterDescriptionByName("speed", out PARAMETER_DESCRIPTION speedParamDescription);
            speedParamId = speedParamDescription.id;
            trainAmbientDescription.getParameterDescriptionByName("state", out PARAMETER_DESCRIPTION stateParamDescription);
            stateParamId = stateParamDescription.id;

            paramsCached = true;
        }

        public void OnEnable()
        {
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
        }

        private void Update()
        {
            if (!paramsCached)
            {
                return;
            }

            trainAmbient.setParameterByID(speedParamId, (float)Train.CurrentSpeedKmph);

            // State is 1 when there are no stop reasons; with stop reasons it is 2 while the speed
            // is still above zero, and 0 once the train has stopped.
            if (Train.StopReasons.Count > 0)
            {
                state = Train.CurrentSpeed > 0 ? 2 : 0;
            }
            else
            {
                state = 1;
            }

            trainAmbient.setParameterByID(stateParamId, state);
        }

        private void OnDestroy()
        {
            trainAmbient.stop(STOP_MODE.ALLOWFADEOUT);
            trainAmbient.release();
        }

        private void TrainScheduleFinished(object[] args)
        {
            if (Train == null) return;

            // Compares the event's train with this one, so only the matching train plays the
            // finished clip.
            if ((Train.Train)args[0] != Train) return;

            RuntimeManager.PlayOneShot(FinishedClip, transform.position);
        }
    }
}
