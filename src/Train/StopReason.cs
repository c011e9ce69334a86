/*
 * Enumerates twelve reasons a train stops; TrackEnd is value zero, so an unset field reads as
 * TrackEnd.
 */
namespace Game.Train
{
   public enum StopReason
   {
      TrackEnd, 
      AutoBlock,
      Semaphore,
      Station,
      Reversing,
      User,
      Train,
      IncompleteSchedule,
      NoStop,
      UnfinishedTrial,
      DestinationCoachYard,
      TrainToLong
   }
}
