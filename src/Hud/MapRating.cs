/*
 * Drives the post-level rating panel. Voting is shown only for levels stored on Steam. Clicking a
 * thumb plays a punch animation, and the animation's final callback sends the vote. The icons are
 * then replaced by a loading indicator, followed by a success or failure indicator.
 */
using DG.Tweening;
using Game.Context;
using Steamworks;
using UnityEngine;

namespace Game.Hud
{
	public class MapRating : MonoBehaviour
	{
		public GameObject Rating;
		public GameObject RatingLoading;
		public GameObject RatingOk;
		public GameObject RatingNok;
		public GameObject RatingIcons;

		public RectTransform VoteUp;
		public RectTransform VoteDown;
		
		private Sequence voteUpClickedSequence;
		private Sequence voteDownClickedSequence;
		
		private void Awake()
		{
			// Both sequences are built once and kept alive with SetAutoKill(false), so each click
			// can Restart them. OnKill nulls the field, so the null-conditional Kill in OnDestroy
			// skips a sequence that is already gone.
			voteUpClickedSequence = DOTween.Sequence()
				.Join(VoteUp.DOPunchRotation(new Vector3(0, 0, 15), 0.5f, 2, 0.2f))
				.Join(VoteUp.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 2, 0.2f))
				.AppendCallback(() => { VoteInternal(true); })
				.SetAutoKill(false)
				.OnKill(() => { voteUpClickedSequence = null; });
			
			voteDownClickedSequence = DOTween.Sequence()
				.Join(VoteDown.DOPunchRotation(new Vector3(0, 0, -15), 0.5f, 2, 0.2f))
				.Join(VoteDown.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 2, 0.2f))
				.AppendCallback(() => { VoteInternal(false); })
				.SetAutoKill(false)
				.OnKill(() => { voteDownClickedSequence = null; });
		}

		private void OnDestroy()
		{
			voteUpClickedSequence?.Kill();
			voteDownClickedSequence?.Kill();
		}

		public void ShowRatingScreen()
		{
			Rating.SetActive(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Storage == Level.Storage.Steam);
			RatingIcons.SetActive(true);
			RatingLoading.SetActive(false);
			RatingOk.SetActive(false);
			RatingNok.SetActive(false);
		}
		
		public void VoteUpClicked()
		{
			voteUpClickedSequence.Restart();
		}

		public void VoteDownClicked()
		{
			voteDownClickedSequence.Restart();
		}
		
		/// <summary>
		/// Runs only when the click animation ends. Because it is async void, the loading indicator
		/// stays visible until VoteAsync completes.
		/// </summary>
		private async void VoteInternal(bool vote)
		{
			RatingIcons.SetActive(false);
			RatingLoading.SetActive(true);

			Result? result = await Ctx.Deps.SteamController.VoteAsync(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, vote);

			RatingLoading.SetActive(false);
			
			// A null result is not equal to Result.OK, so a missing result also shows the failure
			// indicator.
			if (result != Result.OK)
			{
				RatingNok.SetActive(true);
			}
			else
			{
				RatingOk.SetActive(true);
			}
		}
	}
}
