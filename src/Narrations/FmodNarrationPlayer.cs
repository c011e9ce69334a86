/*
 * Plays narration lines through one FMOD Studio event and fills its programmer sound, for each
 * instance, with the audio table entry named by a key. PlayDialogue stops the current instance and
 * creates a new one. It pins the key string in a GCHandle, stores that handle as the instance's
 * user data and registers a static callback. FMOD then calls the callback to create the sound,
 * report that it stopped, free the sound and finally free the handle. Only one instance is tracked
 * at a time, in dialogueInstance.
 */
using System;
using System.Runtime.InteropServices;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Game.Context;

namespace Game.Narrations
{
    public class FmodNarrationPlayer
    {
        /// <summary>
        /// Kept in a field so the delegate handed to FMOD native code stays referenced for as long
        /// as this object lives.
        /// </summary>
        private readonly EVENT_CALLBACK dialogueCallback;
        private readonly EventReference narrationEventName;

        private EventInstance dialogueInstance;

        public FmodNarrationPlayer(EventReference narrationEventName)
        {
            this.narrationEventName = narrationEventName;
            dialogueCallback = DialogueEventCallback;
        }

        public virtual void PlayDialogue(string key)
        {
            StopDialogue();

            dialogueInstance = RuntimeManager.CreateInstance(narrationEventName);

            // The handle keeps the key reachable while native code holds only its IntPtr. It is
            // freed in the DESTROYED branch of the callback, not here.
            GCHandle stringHandle = GCHandle.Alloc(key);
            dialogueInstance.setUserData(GCHandle.ToIntPtr(stringHandle));
            dialogueInstance.setCallback(dialogueCallback);

            dialogueInstance.start();
        }

        public bool StopDialogue()
        {
            if (dialogueInstance.isValid())
            {
                dialogueInstance.stop(STOP_MODE.ALLOWFADEOUT);
                dialogueInstance.release();
                return true;
            }

            dialogueInstance.release();
            return false;
        }


        /// <summary>
        /// Static and marked for AOT so native code can invoke it. All data for an instance comes
        /// only from the user data pointer.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static RESULT DialogueEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            EventInstance instance = new EventInstance(instancePtr);

            instance.getUserData(out IntPtr stringPtr);
            GCHandle stringHandle = GCHandle.FromIntPtr(stringPtr);
            var key = stringHandle.Target as string;

            switch (type)
            {
                case EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
                    {
                        // The entry's own mode is OR-ed in below, so these flags are added to
                        // whatever the audio table requires.
                        MODE soundMode = MODE.LOOP_NORMAL | MODE.CREATECOMPRESSEDSAMPLE | MODE.NONBLOCKING;
                        var parameter =
                            (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr,
                                typeof(PROGRAMMER_SOUND_PROPERTIES));

                        // If the key is not in the loaded audio tables, or sound creation fails,
                        // the struct is left untouched.
                        if (RuntimeManager.StudioSystem.getSoundInfo(key, out SOUND_INFO soundInfo) == RESULT.OK)
                        {
                            if (RuntimeManager.CoreSystem.createSound(soundInfo.name_or_data, soundMode | soundInfo.mode,
                                    ref soundInfo.exinfo, out Sound sound) == RESULT.OK)
                            {
                                parameter.sound = sound.handle;
                                parameter.subsoundIndex = soundInfo.subsoundindex;
                                // Writes the changed struct back into native memory; without this,
                                // FMOD would not see the created sound.
                                Marshal.StructureToPtr(parameter, parameterPtr, false);
                            }
                        }

                        break;
                    }
                case EVENT_CALLBACK_TYPE.SOUND_STOPPED:
                    // The returned task is not awaited inside the callback.
                    Ctx.Deps.NarrationController.StopPlayingAsync(key);
                    break;
                case EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
                    {
                        var parameter =
                            (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr,
                                typeof(PROGRAMMER_SOUND_PROPERTIES));
                        var sound = new Sound(parameter.sound);
                        sound.release();
                        break;
                    }
                case EVENT_CALLBACK_TYPE.DESTROYED:
                    stringHandle.Free();
                    break;
            }

            // OK is returned for every callback type, including those with no case.
            return RESULT.OK;
        }
    }
}
