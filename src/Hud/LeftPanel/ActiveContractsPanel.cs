/*
 * Lists the player's active contracts in a sortable, filterable panel. GetItems takes the contract
 * controller's active contracts, drops one-off contracts that are already fulfilled, and passes
 * the rest through SortAndFilterEnumerable of the base panel. That base panel uses the
 * column-keyed tables below: orderDictionary supplies the sort key and filterDictionary supplies
 * the match test. The header and filter-field handlers only forward a column, plus the clicked
 * icon or the field text, to ChangeOrder or SetFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using TMPro;
using UnityEngine;

namespace Game.Hud.LeftPanel
{
    public class ActiveContractsPanel : AbstractSortedListPanel<Contract.Contract, ActiveContractItem, ContractColumns>
    {
        public TMP_InputField ReportingNumberFilterField;
        public ActiveContractItem ActiveContractItem;

        protected override bool ManualLayout => false;

        protected override ContractColumns DefaultColumn => ContractColumns.Default;

        protected override Dictionary<ContractColumns, Func<Contract.Contract, object>> OrderDictionary => orderDictionary;

        protected override Dictionary<ContractColumns, Func<Contract.Contract, string, bool>> FilterDictionary => filterDictionary;

        /// <summary>
        /// Sort key per column. Default and Number both sort by contract number. TrainType sorts by
        /// the enum's name, not its numeric value. Mandatory gives "" for contracts without a
        /// mandatory stop, so each column yields keys of a single type, and those contracts sort
        /// before any station name in ascending order.
        /// </summary>
        private Dictionary<ContractColumns, Func<Contract.Contract, object>> orderDictionary =
            new Dictionary<ContractColumns, Func<Contract.Contract, object>>()
            {
                { ContractColumns.Default, contract => contract.ContractNumber },
                { ContractColumns.Number, contract => contract.ContractNumber },
                { ContractColumns.TrainType, contract => contract.TrainType.ToString() },
                { ContractColumns.Origin, contract => contract.Origin.Station.Name },
                { ContractColumns.Mandatory, contract => contract.MandatoryStop != null ? contract.MandatoryStop.Station.Name : "" },
                { ContractColumns.Destination, contract => contract.Destination.Station.Name },
                { ContractColumns.Reward, contract => contract.PaymentPerTrainActual },
                { ContractColumns.Next, contract => contract.NextArrival },
            };

        /// <summary>
        /// Only Number, Origin, Mandatory and Destination can be filtered. Number is a prefix match
        /// on the contract number, so "12" keeps 12 and 125 but not 312. The station columns use
        /// case-insensitive substring matches. Mandatory returns false when there is no mandatory
        /// stop, so a mandatory filter hides contracts that have none.
        /// </summary>
        private Dictionary<ContractColumns, Func<Contract.Contract, string, bool>> filterDictionary =
            new Dictionary<ContractColumns, Func<Contract.Contract, string, bool>>()
            {
                { ContractColumns.Number, (contract, value) =>
                                              {
                                                  var contractNr = contract.ContractNumber.ToString();
                                                  return !string.IsNullOrEmpty(contractNr) &&
                                                         contractNr.StartsWith(value);
                                              } },
                { ContractColumns.Origin, (contract, value) => contract.Origin.Station.Name.Contains(value,StringComparison.OrdinalIgnoreCase) },
                { ContractColumns.Mandatory, (contract, value) => contract.MandatoryStop != null && contract.MandatoryStop.Station.Name.Contains(value,StringComparison.OrdinalIgnoreCase) },
                { ContractColumns.Destination, (contract, value) => contract.Destination.Station.Name.Contains(value,StringComparison.OrdinalIgnoreCase) },
            };

        protected override void Awake()
        {
            base.Awake();
            LazyInitiated = true;
        }

        protected override IList<Contract.Contract> GetItems()
        {
            // Recurrent contracts stay listed whatever their status. Other contracts stay only
            // until their status becomes FULFILLED, so a fulfilled one-off contract drops out on
            // the next refresh.
            var activeContracts =
                Deps.GameControllers.ContractController.ActiveContracts
                    .Where(contract =>
                               (contract.ContractType == ContractType.Recurrent ||
                                contract.Status != ContractStatus.FULFILLED));

            return SortAndFilterEnumerable(activeContracts).ToList();
        }

        protected override ActiveContractItem GetItemPrefab()
        {
            return ActiveContractItem;
        }

        /// <summary>
        /// Each header handler passes its column and the clicked icon to ChangeOrder. The sort key
        /// for that column comes from orderDictionary.
        /// </summary>
        public void HeaderNumberClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Number, icon);
        }

        public void HeaderTrainTypeClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.TrainType, icon);
        }

        public void HeaderFromClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Origin, icon);
        }

        public void HeaderMandatoryClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Mandatory, icon);
        }

        public void HeaderToClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Destination, icon);
        }

        public void HeaderRewardClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Reward, icon);
        }

        public void HeaderNextClicked(SortingIcon icon)
        {
            ChangeOrder(ContractColumns.Next, icon);
        }

        /// <summary>
        /// Each filter handler passes the current text of the given field to SetFilter under its
        /// column. The match test comes from filterDictionary.
        /// </summary>
        public void FilterByNumber(TMP_InputField field)
        {
            SetFilter(ContractColumns.Number, field.text);
        }

        public void FilterByOrigin(TMP_InputField field)
        {
            SetFilter(ContractColumns.Origin, field.text);
        }

        public void FilterByMandatory(TMP_InputField field)
        {
            SetFilter(ContractColumns.Mandatory, field.text);
        }

        public void FilterByDestination(TMP_InputField field)
        {
            SetFilter(ContractColumns.Destination, field.text);
        }

        public void ShowContract(Contract.Contract contract)
        {
            // Setting text through the property raises the field's value-changed event, so any
            // filter handler wired to it runs with this number. As a prefix match, showing
            // contract 12 also keeps 120 through 129 in view.
            ReportingNumberFilterField.text = contract.ContractNumber.ToString();
        }
    }
}
