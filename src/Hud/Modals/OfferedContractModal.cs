/*
 * Shows the terms of an offered contract and lets the player accept or decline it, or just close
 * it when it is shown for information only. Show stores the contract and fills every field from
 * it. AcceptClicked and DeclineClicked pass that same stored contract to the contract controller,
 * so Show must run before either button is used. Each handler sets CloseSound before Hide so the
 * closing plays the matching sound.
 */
using FMODUnity;
using Game.Context;
using Game.Contract;
using Game.Score;
using TMPro;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hud.Modals {
		using UnityEngine;
		using UIElements;

		public class OfferedContractModal : AbstractModal {
				public TextMeshProUGUI ContractNumber;
				public Destinations Destinations;

				public TextMeshProUGUI ActualAvgSpeed;
				public TextMeshProUGUI MaxAvgSpeed;

				public TextMeshProUGUI ActualRewardMoney;
				public TextMeshProUGUI MaxRewardMoney;
				public ResearchCost ActualRewardPoints;
				public ResearchCost MaxRewardPoints;

				public TextMeshProUGUI Delay;
				public TextMeshProUGUI WrongPlatform;
				public TextMeshProUGUI Percent;

				public TextMeshProUGUI Repeat;
				public TextMeshProUGUI MaxTrains;

				public GameObject UrbanTrainRewardPanel;
				public TextMeshProUGUI UrbanTrainStationCount;
				public TextMeshProUGUI UrbanTrainRewardPerStation;
				public TextMeshProUGUI UrbanTrainTotalReward;
				public ResearchCost UrbanTrainLesserXPReward;
				public ResearchCost UrbanTrainGreaterXPReward;
				
				public CachedLocalizedString LsRepeat;
				public CachedLocalizedString LsTrains;

				public GameObject NormalButtons;
				public GameObject InfoButtons;
				
				public EventReference AcceptSound;
				public EventReference DeclineSound;

				/// <summary>
				/// Contract from the last Show; the accept and decline handlers read it.
				/// </summary>
				private Contract.Contract contract;

				public void AcceptClicked() {
						Ctx.Deps.GameControllers.ContractController.AcceptContractConditions( this.contract );

						// Set before Hide so the close plays the accept sound.
						this.CloseSound = AcceptSound;
						this.Hide();
				}

				public void DeclineClicked() {
						Ctx.Deps.GameControllers.ContractController.DeclineContractConditions( this.contract );
						
						this.CloseSound = DeclineSound;
						this.Hide();
				}

				public void OkClicked() {
						this.Hide();
				}

				public void Show( Contract.Contract contract, bool infoOnly = false ) {
						base.Show();

						this.contract = contract;
						Destinations.DisplayTrain( contract.CurrentTrain );
						ContractNumber.text = contract.ContractNumber.ToString();

						// The urban reward panel is shown only for urban trains, and its fields
						// are filled only then.
						bool isUrbanTrain = contract.TrainType == TrainType.URBAN;
						UrbanTrainRewardPanel.SetActive( isUrbanTrain );
						if ( isUrbanTrain ) {
							// Station count is maximum pay per train divided by maximum pay per
							// station. For example, 1200 per train at 300 per station shows 4.
							UrbanTrainStationCount.text = $"{contract.PaymentPerTrainMaximum / contract.PaymentPerStationMaximum}";
							UrbanTrainRewardPerStation.text = contract.PaymentPerStationMaximum.Money();
							UrbanTrainTotalReward.text = contract.PaymentPerTrainMaximum.Money();
							UrbanTrainLesserXPReward.SetResearchCost( contract.PrimaryResearchAward, contract.SecondaryResearchAward, true, false );
							UrbanTrainGreaterXPReward.SetResearchCost( contract.PrimaryResearchAward, contract.SecondaryResearchAward, true, false );

							// The lesser panel shows when the secondary award is zero and the
							// greater panel when it is above zero; both panels receive the same
							// values.
							UrbanTrainLesserXPReward.gameObject.transform.parent.gameObject.SetActive( contract.SecondaryResearchAward == 0 );
							UrbanTrainGreaterXPReward.gameObject.transform.parent.gameObject.SetActive( contract.SecondaryResearchAward > 0 );
						}

						this.ActualAvgSpeed.text = contract.Prototype.GetAverageSpeedBySchedule().Kmph();
						this.MaxAvgSpeed.text = contract.GetExpectedAverageSpeed().Kmph();

						this.ActualRewardMoney.text = contract.PaymentPerTrainActual.Money();
						// Compares the schedule's average speed with the contract's expected
						// speed, the same two values shown above.
						Percent.text = contract.Prototype.GetAverageSpeedBySchedule()
								.PercentCeiling100( contract.GetExpectedAverageSpeed() );
						this.MaxRewardMoney.text = contract.PaymentPerTrainMaximum.Money();

						this.ActualRewardPoints.SetResearchCost( contract.PrimaryResearchAward, contract.SecondaryResearchAward, true, false );
						this.MaxRewardPoints.SetResearchCost( contract.PrimaryResearchAward, contract.SecondaryResearchAward, true, false );
						
						// The mandatory train count fills the localized trains text.
						LsTrains.FillLocalizedStringOnce( s => this.MaxTrains.text = s, contract.MandatoryCount );

						this.Delay.text = contract.DelayPenalization.Money();
						this.WrongPlatform.text = contract.WrongPlatformPenalization.Money();

						// The repeat period is passed in minutes; for example, a 90-minute period
						// gives 90.
						LsRepeat.FillLocalizedStringOnce( s => this.Repeat.text = s, contract.Period.TotalMinutes );

						// Info mode replaces the accept/decline buttons with the OK-only set.
						InfoButtons.gameObject.SetActive( infoOnly );
						NormalButtons.gameObject.SetActive( !infoOnly );
				}
		}
}
