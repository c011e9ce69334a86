/*
 * Fires the first time a signal of the configured semaphore type is built, listening to
 * SemaphoreBuilt until destroyed; the nested state saves the type so a reloaded trigger watches
 * for the same one.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class AutoSignalBuiltTrigger : AbstractChapterTrigger<object>
	{
		[System.Serializable]
		public class AutoSignalBuiltTriggerState : SavedTriggerState
		{
			private readonly Semaphore.SemaphoreType semaphoreType;

			private AutoSignalBuiltTriggerState()
			{
			}

			public AutoSignalBuiltTriggerState(AutoSignalBuiltTrigger item) : base(item)
			{
				semaphoreType = item.semaphoreType;
			}

			/// <summary>
			/// Rebuilds the trigger from the saved type, which subscribes it again, then lets
			/// LoadBase restore the shared base state.
			/// </summary>
			public override AbstractChapterTrigger<object> Load()
			{
				AutoSignalBuiltTrigger item = new AutoSignalBuiltTrigger(semaphoreType);
				LoadBase(item);
				return item;
			}
		}

		private readonly Semaphore.SemaphoreType semaphoreType;

		public AutoSignalBuiltTrigger(Semaphore.SemaphoreType semaphoreType) : base(null)
		{
			this.semaphoreType = semaphoreType;
			Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
		}

		private void OnSemaphoreBuilt(Semaphore semaphore)
		{
			if (HasBeenTriggered())
				return;

			if (semaphore?.Type != semaphoreType)
				return;

			OnEventTriggered();
		}
	}
}
