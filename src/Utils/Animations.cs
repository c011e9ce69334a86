using DG.Tweening;
using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Build and removal animations of board objects. Callers add their own completion to the
	/// returned sequences and play them.
	/// </summary>
	public static class Animations
	{
		/// <summary>
		/// The sprite jumps to twice its size 50 units higher, drops into place in 0.1 s, then the
		/// particles play while it punches.
		/// </summary>
		public static Sequence ShowBuildAnimation(SpriteRenderer spriteRenderer, ParticleSystem particles)
		{
			var target = spriteRenderer.transform;
			var scale = target.localScale;
			var y = target.localPosition.y;
			return DOTween.Sequence()
				.Join(target.DOLocalMoveY(y + 50f, 0f))
				.Join(target.DOScale(scale * 2f, 0f))
				.Append(target.DOScale(scale, 0.1f).SetEase(Ease.OutQuint))
				.Join(target.DOLocalMoveY(y, 0.1f).SetEase(Ease.OutQuint))
				.AppendCallback(particles.Play)
				.Join(target.DOPunchScale(scale * 0.2f, 0.2f, 2).SetEase(Ease.OutCirc));
		}

		/// <summary>
		/// The sprite punches, then grows to twice its size, rises 50 units and fades out.
		/// </summary>
		public static Sequence HideBuildAnimation(SpriteRenderer spriteRenderer)
		{
			var target = spriteRenderer.transform;
			var scale = target.localScale;
			var y = target.localPosition.y;
			return DOTween.Sequence()
				.Join(target.DOPunchScale(scale * 0.2f, 0.2f, 2).SetEase(Ease.OutQuint))
				.Join(target.DOScale(scale * 2f, 0.1f).SetEase(Ease.InSine).SetDelay(0.1f))
				.Join(target.DOLocalMoveY(y + 50f, 0.1f).SetEase(Ease.InSine).SetDelay(0.1f))
				.Join(spriteRenderer.DOFade(0f, 0.1f).SetDelay(0.1f));
		}
	}
}
