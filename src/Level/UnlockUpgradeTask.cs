/*
 * Declares an obsolete, empty notification subclass with no behaviour of its own.
 */
using System;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Level
{
    [Obsolete]
    public class UnlockUpgradeTask : global::Game.Hud.Notification.Notification
    {
        public UnlockUpgradeTask()
        {
        }
    }
}
