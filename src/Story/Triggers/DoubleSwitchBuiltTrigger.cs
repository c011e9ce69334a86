using System.Linq;
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	/// <summary>
	/// For the first time the player finish building a double switch, this trigger will execute.
	/// </summary>
	public class DoubleSwitchBuiltTrigger : AbstractChapterTrigger<object>
	{
		public DoubleSwitchBuiltTrigger() : base(null)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		private void OnTrackBuilt(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			var builtTrack = (Track)args[0];
			// A switch with four connections counts as a double switch; only the endpoints of the
			// new track's connection are checked.
			var doubleSwitch =  builtTrack.Connection.EndPoints.FirstOrDefault(point => point is Switch && point.Connections.Count == 4);
			if (doubleSwitch != null)
				OnEventTriggered();
		}
	}
}
