/*
 * Abstract BoardNode subtype adding no members; all behaviour comes from BoardNode.
 */
using Game.Context;
using Game.Controller;
using Game.Railroad;
using UnityEngine;
using Node = Game.Railroad.Node;
using static Game.Context.Ctx;
using Game.LevelEditor;

namespace Game
{
    public abstract class BoardPoint : BoardNode
    {
    }
}
