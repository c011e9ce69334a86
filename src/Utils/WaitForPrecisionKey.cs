/*
 * Suspends a coroutine until InputController.PrecessionKeyPressed returns true.
 */
using Game.Context;
using UnityEngine;

namespace Utils
{
	public class WaitForPrecisionKey : CustomYieldInstruction
	{
		public override bool keepWaiting => !Ctx.Deps.InputController.PrecessionKeyPressed();
	}
}
