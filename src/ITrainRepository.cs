/*
 * Keeps the trains in play and finds them by reporting number, uuid, type and number, contract, or
 * station and time range. Loaded trains have their own AddLoadedTrain entry. InvokeOnceAfterLoad
 * lets a caller register an action against a train uuid.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Contract;
using Game.Railroad;
using Game.Train;

namespace Game
{
    public interface ITrainRepository
    {
        ICollection<Train.Train> Trains { get; }
        BoardTrain GetTrainPrefab();

        GameBoard GameBoard { get; }
        void Clear();
        Train.Train GetTrainByReportingNumber(string com1010);
        Train.Train GetTrainByUuid(string uuid);
        Train.Train GetTrainByTypeAndNumber(TrainType trainType, int number);
        IEnumerable<Train.Train> GetTrainsByContract(Contract.Contract contract);
        IEnumerable<Train.Train> GetTrainsByStationAndRange(Station station, TimeSpan from, TimeSpan to);
        void AddTrain(Train.Train obj);
        void AddLoadedTrain(Train.Train obj);
        void InvokeOnceAfterLoad(string uuid, Action<Train.Train> action);
        void Remove(Train.Train train);
        
        void RemoveAll(IEnumerable<Train.Train> scheduledForContract);
    }
}
