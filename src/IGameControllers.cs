/*
 * Groups the controllers, UI pieces and game-state objects used during a level, reached through
 * IControllers.GameControllers. It mixes interfaces with concrete types such as
 * ModalDialogUiController, CryptoCurrencyWallet, GameGrid, BuyController and TrainController. Code
 * that swaps one of those concrete parts has to change this interface.
 */
using Game.Hud;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Hud.Detail;
using Game.Hud.LeftPanel;
using Game.Railroad;
using Game.Score;
using Game.Time;
using Game.Tasks;
using InputControl;
using UnityEngine;
using UnityEngine.Localization;

namespace Game
{
    public interface IGameControllers
    {
        ModalDialogUiController ModalDialog { get; }
        IInterlocking Interlocking { get; }
        ITimeController TimeController { get; }
        /// <summary>
        /// This is the same CryptoCurrencyWallet type that ILevelController.Wallet exposes.
        /// </summary>
        CryptoCurrencyWallet Wallet { get; }
        IncreasingScore IncreasingScore { get; }
        IRoutingController RoutingController { get; }
        IRoutingInputController RoutingInputController { get; }
        ManualRoutingController ManualRoutingController { get; }
        DetailPanel DetailPanel { get; }
        IContractController ContractController { get; }
        GameGrid GameGrid { get; }
        LocalizationController LocalizationController { get; }
        IInputController InputController { get; }
        ITrainSpawnController TrainSpawnController { get; }
        ScrollText ScrollTextPrefab { get; }
        /// <summary>
        /// Written fully qualified because Game.Schedule is not imported in this file.
        /// </summary>
        Game.Schedule.ITimetable Timetable { get; }
        BuyController BuyController { get; }
        HintsController HintsController { get; }
        ITasksController TasksController { get; }
        TrainController TrainController { get; }
        Canvas UiCanvas { get; }
        NewContractsPanel NewContractsPanel { get; }
        
        IPauseController PauseController { get; }
    }
}
