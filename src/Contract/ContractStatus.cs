using TMPro;
using UnityEngine;
using static Game.Contract.ContractController;

namespace Game.Contract
{
    /// <summary>
    /// Lifecycle states of a contract.
    /// </summary>
    public enum ContractStatus
    {
        /// <summary>
        /// Contract is simply waiting in offered list, never appeared on hour panel with train
        /// </summary>
        OFFERED,

        /// <summary>
        /// Contract had been shown in hour panel and train has been placed on a path
        /// </summary>
        TRIAL,
        /// <summary>
        /// Terminal states are REJECTED, FULFILLED and PURGED, while ACCEPTED and MANDATORY are
        /// kept.
        /// </summary>
        REJECTED,
        ACCEPTED,
        MANDATORY,
        FULFILLED,
        PURGED
    }
}
