/*
 * Declares the schedule of trains not yet spawned. Trains are added, and removed by contract, on
 * cancellation or after spawning, while RetrieveAndRemoveNextTrainToPrepare takes the next train
 * for a given time of day. Scheduled trains are returned in two List forms, and
 * GetNextTrainToPrepare takes a count that defaults to three. Duration returns a TimeSpan for the
 * whole timetable.
 */
using System;
using System.Collections.Generic;
using Game.Contract;
using Game.Schedule;
using Game.Train;

namespace Game.Schedule
{
   public interface ITimetable
   {
      void AddTrain(Train.Train scheduledTrain);
      void RemoveTrainsByContract(Contract.Contract contract);
      void RemoveCancelledTrain(Train.Train scheduledTrain);
      int TrainsToDispatchCount();
      void Clear();
      IEnumerable<Train.Train> ByContract(Contract.Contract contract);
		
      /// <summary> Get list of totals, upcoming not yet spawned trains containing all their modifications </summary>
      List<Train.Train> GetScheduledTrains();
		
      int GetScheduledTrainsCount();
		
      List<Train.Train> GetScheduledTrainsNoCopy();
		
      /// <summary>
      /// By its name, this call removes the train it returns, unlike GetNextTrainToPrepare.
      /// </summary>
      Train.Train RetrieveAndRemoveNextTrainToPrepare (TimeSpan timeOfDay);
      void RemoveSpawnedTrain (Train.Train train);
      TimeSpan Duration ();
      void RemovePlatformlessTrains();
      void ConvertTrainsToWavesSchedule ();
      IEnumerable<Train.Train> GetNextTrainToPrepare(int num = 3);
   }
}
