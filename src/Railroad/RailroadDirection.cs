using System;

namespace Game.Railroad
{
   /// <summary>
   /// The order matters: East is the first entry, so it is the zero value.
   /// </summary>
   [Serializable]
   public enum RailroadDirection
   {
      /// <summary>
      /// From Nodes with smaller indices towards nodes with higher indices.
      /// (Like left to right and bottom to top)
      /// </summary>
      East,
      /// <summary>
      /// From Nodes with higher indices towards nodes with smaller indices.
      /// (Like right to left and top to bottom)
      /// </summary>
      West,
   }
}
