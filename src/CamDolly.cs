/*
 * Plays a scripted camera shot: spawns a debug train on the board track at grid cell column 39,
 * row 32, calls the scene's TimeController Time25, then starts this object's PlayableDirector, in
 * that order.
 */
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Story;
using Game.Time;
using UnityEngine;

public class CamDolly : MonoBehaviour
{
    private BoardTrack GetBoardTrackFromGrid(int column, int row)
    {
        return Ctx.Deps.GameGrid.GetGridCell(column, row).GetBoardTrack();
    }

    private void SpawnTrain(int column, int row)
    {
        var desiredBoardTrack = GetBoardTrackFromGrid(column, row);
        Ctx.Deps.GameControllers.TrainController.SpawnDebugTrain(desiredBoardTrack.Track);
    }

    public void PlayCamAnimation()
    {
        SpawnTrain(39, 32);
        FindObjectOfType<TimeController>().Time25();
        GetComponent<UnityEngine.Playables.PlayableDirector>().Play();
    }
}
