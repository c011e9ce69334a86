/*
 * Declares read-only start settings for a map, serialized with MessagePack as a union of three
 * implementations.
 */
using System;
using MessagePack;
namespace Game.Level
{
   /// <summary>
   /// Union keys 0 to 2 are written into serialized data to choose the subtype, so changing or
   /// reusing a key breaks reading data already stored.
   /// </summary>
   [Union(0, typeof(MapStartSettings))]
   [Union(1, typeof(DefaultSettings))]
   [Union(2, typeof(DefaultEndlessSettings))]
   public interface IMapSettings
   {
      TimeSpan InitialTime { get; }
      bool SkipTime { get; }
      TimeSpan ContractRepeatTime { get; }
      string PreviousSave { get; }
      bool FromEditor { get; }
      string ForTrialTrain { get; }
      string RandomGeneratorSeed { get; }
      bool ContestParticipation { get; }
      string ContinuationFlag { get; }

   }
}
