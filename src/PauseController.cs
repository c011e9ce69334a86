/*
 * Runs the in-game pause menu. Showing it pauses music, playtime tracking and illustrations and
 * raises the fade overlay, which in Play mode also stops game time; closing reverses each step.
 * Each frame the buttons are enabled from the current level's definition and from whether a
 * wave-end screen is open. That flag is refreshed on opening and on every finished wave while the
 * menu is up. Save, load, restart, editor, main menu and exit actions hand off to the save list,
 * game controller and scene controller.
 */
using System;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.MainMenu.Saves;
using Game.Hud.Modals;
using JetBrains.Annotations;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
public class PauseController : MonoBehaviour, IPauseController
{
    [Header("Button references")]
    public Button SaveButton;
    public Button SaveExitButton;
    public Button LoadButton;
    public Button RestartButton;
    public Button EditorButton;
    public Button MainMenuButton;

    public SaveList SaveList;

    public ModalOptions Options;
    
    public GameObject Banner;

    private bool shown;
    private bool canSave;


    private void Awake()
    {
        if (Banner != null)
        {
            Banner.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // With no current level the chain yields null. Save, load and editor then turn off, while
        // the restart comparison null != Unknown is true, so restart stays enabled.
        var levelDef = Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition;
        var saveLoadPossible = levelDef?.SaveLoadPossible ?? false;
        SaveButton.interactable = saveLoadPossible && canSave;
        SaveExitButton.interactable = saveLoadPossible && canSave;
        LoadButton.interactable = saveLoadPossible;
        RestartButton.interactable = Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Storage != Game.Level.Storage.Unknown;
        EditorButton.interactable = Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Storage == Game.Level.Storage.Community;
    }

    public void TogglePauseMenu()
    {
        // While shown, each toggle backs out one layer: the save list first, then the options
        // modal, and only then the menu itself.
        if (shown)
        {
            if (SaveList.gameObject.activeSelf)
            {
                SaveList.CancelClicked();
                return;
            }

            if (Options != null && Options.IsShown())
            {
                Options.Hide();
                return;
            }

            ClosePauseMenu();
        }
        else
        {
            ShowPauseMenu();
        }
    }

    public void ShowPauseMenu()
    {
        gameObject.SetActive(true);
        // Subscribed only while the menu is open so that canSave follows wave ends. ClosePauseMenu
        // unsubscribes.
        Game.Context.Ctx.Deps.EventManager.OnWaveFinished += OnWaveFinished;
        UpdateCanSaveStatus();
        if (Game.Context.Ctx.Deps.GameButtons != null)
        {
            Game.Context.Ctx.Deps.GameButtons.DeactivateAll();
        }

        shown = true;
        Game.Context.Ctx.Deps.OverlayController.ShowOverlay();
        Game.Context.Ctx.Deps.MusicController?.PauseMusic();
        Game.Context.Ctx.Deps.SteamController?.PausePlaytimeTracking();
        Game.Context.Ctx.Deps.IllustrationController.PauseIllustration();

        // The rush-hour modal opens only when the wave-end check yields false. If the game
        // controllers or the modal dialog are missing, the nullable comparison is not false and no
        // modal appears.
        if (Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition?.ScoringModel == Level.ScoringModel.RushHour &&
            Game.Context.Ctx.Deps.LevelController.StartSettings.ContinuationFlag != "RushHourTrial" &&
            Game.Context.Ctx.Deps.GameControllers?.ModalDialog?.IsWaveEndScreenOpened() == false)
        {
            ModalDialogUiController.CreateCustom<RushHourPauseModal>().Show();
        }
    }

    public bool IsShown()
    {
        return shown;
    }

    [UsedImplicitly]
    public void ClosePauseMenu(bool isSaveAndExt = false)
    {
        Game.Context.Ctx.Deps.EventManager.OnWaveFinished -= OnWaveFinished;
        // Cleared before HideOverlay, which returns early while IsShown is true.
        shown = false;  
        
        // On save-and-exit the fade overlay is left up, so the time controller stays stopped while
        // the save runs.
        if (!isSaveAndExt)
        {
            Game.Context.Ctx.Deps.OverlayController.HideOverlay();
        }

        if (Options != null && Options.IsShown())
        {
            Options.Hide();
        }


        SaveList.CancelClicked();
        gameObject.SetActive(false);
        Game.Context.Ctx.Deps.MusicController?.ResumeMusic();
        Game.Context.Ctx.Deps.SteamController?.ResumePlaytimeTracking();
        Game.Context.Ctx.Deps.IllustrationController.ResumeIllustration();

        if (Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition?.ScoringModel == Level.ScoringModel.RushHour)
        {
            UnityEngine.Object.FindObjectOfType<RushHourPauseModal>()?.Close();
        }        
    }
    public void ClosePauseMenu()
    {
        ClosePauseMenu(false);
    }


    [UsedImplicitly]
    public void Exit()
    {
        Game.Context.Ctx.Deps.SteamController?.StopPlaytimeTracking();
        Game.Context.Ctx.Deps.GameController.Quit();
    }

    [UsedImplicitly]
    public void SaveExit()
    {        
        Game.Context.Ctx.Deps.SteamController?.StopPlaytimeTracking();
        // Quit runs from the save's completion callback. The menu is then closed without hiding
        // the overlay.
        Game.Context.Ctx.Deps.GameController.SaveGameAndWait(_ => {Game.Context.Ctx.Deps.GameController.Quit(); }, true, true);
        ClosePauseMenu(true);
    }

    [UsedImplicitly]
    public void Save()
    {
        string levelDiscriminator = Game.Context.Ctx.Deps.StorageController.LevelDiscriminator(Game.Context.Ctx.Deps.LevelController.StartSettings);
        SaveList.ShowForSave(Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition, levelDiscriminator);
    }

    [UsedImplicitly]
    public void Load()
    {
        string levelDiscriminator = Game.Context.Ctx.Deps.StorageController.LevelDiscriminator(Game.Context.Ctx.Deps.LevelController.StartSettings);
        SaveList.ShowForLoad(Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition, levelDiscriminator);
    }

    [UsedImplicitly]
    public void OptionsClicked()
    {
        // A new options modal is created on every click. It replaces the stored reference that
        // TogglePauseMenu and ClosePauseMenu hide.
        Options = Game.Hud.ModalDialogUiController.CreateCustom<ModalOptions>();
        Options?.Show();
    }

    public void Restart()
    {
        Game.Context.Ctx.Deps.GameController.RestartLevel();
    }

    public void MainMenu()
    {
        Game.Context.Ctx.Deps.SteamController?.StopPlaytimeTracking();
        // Unlike SaveExit, this closes the menu normally, which hides the overlay and restores the
        // saved time state.
        Game.Context.Ctx.Deps.GameController.SaveGameAndWait(_ => {Game.Context.Ctx.Deps.GameController.MainMenu(); }, true, true);
        ClosePauseMenu();
    }

    public void EditorClicked()
    {
        SceneController.Get().EditLevel(Game.Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition, Game.Context.Ctx.Deps.LevelController.StartSettings);
    }

    void OnWaveFinished(int waveOrdinal, bool wasFailed)
    {
        UpdateCanSaveStatus();
    }

    void UpdateCanSaveStatus()
    {
        // True only when the modal dialog exists and reports no wave-end screen. A missing
        // controller or dialog makes the comparison false, which disables both save buttons.
        canSave = Game.Context.Ctx.Deps.GameControllers?.ModalDialog?.IsWaveEndScreenOpened() == false;
    }
}
}
