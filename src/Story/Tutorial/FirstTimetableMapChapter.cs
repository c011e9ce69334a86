/*
 * Offers the player a detour into the Wakefield timetable map through a chain of narrations driven
 * by OnNarrationStopped. Activation plays play_timetable_wakefield, its end plays
 * play_timetable_start, and that narration's end shows a custom modal. Accepting sets
 * hasPlayedTimetableMap, fades in and runs play_timetable_end; when that stops,
 * AfterFirstTimetableMapChapter is marked as played and the game is saved before the Wakefield
 * level starts with that save as previous. Declining clears the flag and runs the decline
 * narration. The flag is saved in the chapter state so that OnRegister can finish an already
 * active chapter that has played the map.
 */
using System;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Level;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial
{
    public class FirstTimetableMapChapter : NarrativeChapter
    {
        /// <summary>
        /// True after the player accepts the modal. Persisted through
        /// FirstTimetableMapChapterState.
        /// </summary>
        private bool hasPlayedTimetableMap;

        [Serializable]
        public class FirstTimetableMapChapterState : SavedNarrativeChapterState
        {
            private bool hasPlayedTimetableMap;

            // Used for serialization
            // ReSharper disable once UnusedMember.Local
            private FirstTimetableMapChapterState()
            {
            }

            public FirstTimetableMapChapterState(FirstTimetableMapChapter item) : base(item)
            {
                hasPlayedTimetableMap = item.hasPlayedTimetableMap;
            }

            public override Chapter Load()
            {
                FirstTimetableMapChapter chapter = new() {hasPlayedTimetableMap = hasPlayedTimetableMap};
                LoadBase(chapter);
                return chapter;
            }
        }

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            // Removed in OnDestroy. Without it, no step of the narration chain after the first
            // would run.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            switch (narration.Voiceover)
            {
                case "play_timetable_wakefield":
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("play_timetable_start").Immediately());
                    break;
                case "play_timetable_start":
                    // Recorded in player settings before the modal appears, whatever the player
                    // answers.
                    PlayerSettings.SetStoryPromptedForTimetableMode(true);
                    
                    // This modal is not controlled by the manager, therefore use CreateCustom defined for such cases
                    PlayMapModal modalDialogUiController = ModalDialogUiController.CreateCustom<PlayMapModal>();
                    // If CreateCustom returns null, Show is skipped and the chain stops here.
                    modalDialogUiController?.Show(
                        new Utils.CachedLocalizedString(TutorialTableReference, "modal_first_timetable_tutorial_title"),
                        new Utils.CachedLocalizedString(TutorialTableReference,
                            "modal_first_timetable_tutorial_desc"), "Wakefield", () =>
                        {
                            hasPlayedTimetableMap = true;
                            Ctx.Deps.OverlayController.FadeIn(0.5f);
                            RunNarration(new NarrationDefinition("play_timetable_end").Immediately());
                        }, () =>
                        {
                            hasPlayedTimetableMap = false;
                            RunNarration(new NarrationDefinition("play_timetable_decline").Immediately());
                        });
                    break;
                case "play_timetable_end":
                    Ctx.Deps.StoryController.GetChapter<AfterFirstTimetableMapChapter>().HasPlayedTimetableMap = true;
                    LoadTimetableMap();
                    break;
            }
        }

        private void LoadTimetableMap()
        {
            // The save is taken first. Its callback receives the save name and passes it as
            // PreviousSave to the Wakefield start.
            Ctx.Deps.GameController.SaveGameAndWait("Before Wakefield", saveName =>
            {
                MapStartSettings mapStartSettings = new MapStartSettings.MapSettingsBuilder().PreviousSave(saveName).Build();
                LevelDefinition levelDefinition = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "Wakefield");
                SceneController.Instance.StartNewGameWithoutReloadingScene(levelDefinition, mapStartSettings);
            });
        }

        public override void OnRegister()
        {
            base.OnRegister();
            // Finishes only when this chapter is the active one and the map was already accepted,
            // which skips replaying the offer.
            if (hasPlayedTimetableMap && Ctx.Deps.StoryController.ActiveChapter.GetType() == typeof(FirstTimetableMapChapter))
            {
                Ctx.Deps.StoryController.FinishChapter();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The fade-out here pairs with the FadeIn after accepting the modal.
            Ctx.Deps.OverlayController.FadeOut(0.5f);
            Ctx.Deps.GameControllers.DetailPanel.Hide();
            
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("play_timetable_wakefield").Immediately());
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }

        public override SavedChapterState GetSavedState()
        {
            return new FirstTimetableMapChapterState(this);
        }
    }
}
