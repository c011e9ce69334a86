/*
 * Extends IBoardInputController with selection modes. Each SetSelecting method takes a callback
 * that receives the picked Station, Connection or Node together with a bool, and SelectionActive
 * reports whether any mode is on. CanClearNode and ClearNode form a check and act pair.
 */
using System;
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace InputControl
{
    public interface IRoutingInputController : IBoardInputController
    {   
        /// <summary>
        /// True if the Controller is in any selection mode.
        /// </summary>
        bool SelectionActive { get; }
        void SetSelectingStation(Action<Station, bool> action, bool highlight = true);
        void SetSelectingConnection(Action<Connection, bool> action, bool destinationsOnly = true);
        void SetSelectingSemaphore(Action<Node, bool> action, bool highlight = true);
        bool CanClearNode(Node node);
        void ClearNode(Node node);
    }
}
