using Game.Context;
using Game.Controller;
using Game.Exceptions;
using Game.Railroad;
using Libs.ObjectPool;
using UnityEngine;
using Node = Game.Railroad.Node;
using Deps = Game.Context.Ctx.Deps;
using Game.LevelEditor;

namespace Game
{
    /// <summary>
    /// Board piece that stands for a single point. It adds nothing to BoardNode.
    /// </summary>
    public abstract class BoardPoint : BoardNode
    {
    }
}
