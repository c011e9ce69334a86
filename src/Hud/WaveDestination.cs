/*
 * Pooled UI entry for one station visit in a train's schedule. SetDestination first resets every
 * layout and colors the stop indicator with the station sign's color. It then enables the first,
 * last, omitted or middle layout. The station sign is visible only while the pointer hovers over
 * the entry.
 */
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud
{
	public class WaveDestination : Pool.PooledObject, IPointerEnterHandler, IPointerExitHandler
	{
		public StationSignUi StationSign;

		[Header("Layouts")]
		public GameObject LayoutFirstDestination;
		public GameObject LayoutLastDestination;
		public GameObject LayoutOmittedDestination;
		public GameObject LayoutMiddleDestination;

		public Image StopIndicatorColor;
		public GameObject StopIndicator;

		public bool showMinimalSchedule;

		private void Awake()
		{
			StationSign.Hide();
			ResetDestination();
		}

		public void SetDestination(Schedule.StationVisit stationVisit, Train.Train train)
		{
			ResetDestination();

			// A visit without a station gets a white indicator.
			StopIndicatorColor.color = stationVisit.Station != null ? stationVisit.Station.StationSign.DefaultColor : Color.white;
			StationSign.SetStation(stationVisit.Station);

			if (train.FirstScheduled == stationVisit)
			{
				FirstDestination();
			}
			else if (train.LastScheduled == stationVisit)
			{
				LastDestination();
			}
			else if (showMinimalSchedule)
			{
				// A minimal schedule with more than three visits shows the first stop, an omitted
				// marker at index 2, and the last stop; every other middle entry hides its own
				// GameObject. Example: visits A B C D E show A, an omitted marker in C's slot, and
				// E, while B and D are hidden.
				if (train.ScheduledVisits.Count > 3)
				{
					if (train.ScheduledVisits[2] == stationVisit)
					{
						OmittedDestination();
					}
					else
					{
						gameObject.SetActiveWithCheck(false);
					}
				}
				else
				{
					MiddleDestination();
				}
			}
			else
			{
				MiddleDestination();
			}
		}

		/// <summary>
		/// Reactivates the entry and its stop indicator, since an earlier SetDestination may have
		/// hidden them, before the new layout is turned on.
		/// </summary>
		private void ResetDestination()
		{
			LayoutFirstDestination.SetActiveWithCheck(false);
			LayoutLastDestination.SetActiveWithCheck(false);
			LayoutOmittedDestination.SetActiveWithCheck(false);
			LayoutMiddleDestination.SetActiveWithCheck(false);

			StopIndicator.gameObject.SetActiveWithCheck(true);
			gameObject.SetActiveWithCheck(true);
		}

		public void FirstDestination()
		{
			LayoutFirstDestination.SetActiveWithCheck(true);
		}

		public void OmittedDestination()
		{
			LayoutOmittedDestination.SetActiveWithCheck(true);
			StopIndicator.gameObject.SetActiveWithCheck(false);
		}

		private void MiddleDestination()
		{
			LayoutMiddleDestination.SetActiveWithCheck(true);
		}

		public void LastDestination()
		{
			LayoutLastDestination.SetActiveWithCheck(true);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			StationSign.Show();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			StationSign.Hide();
		}
	}
}
