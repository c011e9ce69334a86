/*
 * Declares copy and paste of node settings: IsConfigTransferable tests whether a saved state fits,
 * PasteConfig applies one, and NeighboursForConfigPaste lists further targets.
 */
using System.Collections.Generic;

namespace Game.Railroad
{
   public interface IConfigTransferable
   {
      void PasteConfig(ISavedNodeState savedState);
      bool IsConfigTransferable(ISavedNodeState savedState);
      IEnumerable<IConfigTransferable> NeighboursForConfigPaste();
   }
}
