/*
 * Declares three empty Notification subclasses. Each is marked obsolete and adds no members of its
 * own.
 */
using System;
using Game.Hud.Notification;

namespace Game.Level
{
    [Obsolete]
    public class BuildTrackTask : Notification
    {
    }

    [Obsolete]
    public class AcceptContractTask : Notification
    {
    }


    [Obsolete("New Task system will be used")]
    public class DispatchTrainsTask : Notification
    {
    }
}
