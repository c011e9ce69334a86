/*
 * Turns contracts and timetable entries into trains. A train can be spawned on a connection, on a
 * station track, in a coach yard, or as a free locomotive next to a track. Trains can also be kept
 * waiting, and TrainsOnBoard, WaitingTrains and WaitingToSpawn expose those groups.
 * RemoveWaitingByContract returns the trains it removes.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Contract;
using Game.Railroad;
using Game.Train;

namespace Game
{
    public interface ITrainSpawnController
    {
        void TrainFromContract(Contract.Contract contract);
        void DisposeTrain(Train.Train train);
        void SpawnTrain(Train.Train train, Connection trackToPut);
        void SpawnManuallyAcceptedTrainInStation(Train.Train train, int trackNr);
        void SpawnTrainInCoachYard(Train.Train train, CoachYard stationCoachYard, bool pushing);
        List<Train.Train> TrainsOnBoard { get; }
        List<Train.Train> WaitingTrains { get; }
        TrainSpawnController.WaitingToSpawnList WaitingToSpawn { get; }
        void SpawnWaiting();
        void SpawnFromTimetable();
        void AutoDispatchFromCoachYard();
        void Clear();
        void SpawnLoadedTrain(Train.Train locoTrain);
        
        IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract);
        BoardTrain CreateBoardTrain(Train.Train train);
        Train.Train SpawnFreeLocomotive(Track nextTo, RailroadDirection inDirection);
    }
}
