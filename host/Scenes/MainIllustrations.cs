using Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// Seconds from one signal of an illustration's timeline to the next; the timeline ends at
        /// its last signal. The timelines' real lengths are not known.
        /// </summary>
        private const double SignalSpacing = 2d;

        /// <summary>
        /// The illustrations' timelines, each with the controller's calls that its signals make, in
        /// their order; the last one stops the illustration.
        /// </summary>
        private static void Illustrations(IllustrationController c)
        {
            c.OfficeIntroIllustrationTimeline = Timeline(c, nameof(c.OfficeIntroIllustrationTimeline), c.Hello, c.StopOfficeIntroIllustration);
            c.TrainArrivalIllustrationTimeline = Timeline(c, nameof(c.TrainArrivalIllustrationTimeline), c.TrainArrivalCoffee, c.TrainArrivalContract, c.StopTrainArrivalIllustration);
            c.JozicWatchIllustrationTimeline = Timeline(c, nameof(c.JozicWatchIllustrationTimeline), c.StopJozicWatchIllustration);
            c.JozicCreditsIllustrationTimeline = Timeline(c, nameof(c.JozicCreditsIllustrationTimeline), c.StopCreditsIllustration);
            c.JozicOutIllustrationTimeline = Timeline(c, nameof(c.JozicOutIllustrationTimeline), c.StopJozicOutIllustration);
            c.FullTrainsIllustrationTimeline = Timeline(c, nameof(c.FullTrainsIllustrationTimeline), c.RushHour, c.StopFullTrainsIllustration);
            c.JozicEndIllustrationTimeline = Timeline(c, nameof(c.JozicEndIllustrationTimeline), c.StopJozicEndIllustration);
        }

        private static PlayableDirector Timeline(IllustrationController controller, string name, params UnityAction[] calls)
        {
            var director = Add<PlayableDirector>(name, controller.transform);
            var receiver = Add<SignalReceiver>(director.gameObject);
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = name;
            timeline.fixedDuration = calls.Length * SignalSpacing;
            timeline.CreateMarkerTrack();
            for (int i = 0; i < calls.Length; i++)
            {
                var signal = ScriptableObject.CreateInstance<SignalAsset>();
                timeline.markerTrack.CreateMarker<SignalEmitter>((i + 1) * SignalSpacing).asset = signal;
                var reaction = new UnityEvent();
                reaction.AddListener(calls[i]);
                receiver.AddReaction(signal, reaction);
            }
            director.playableAsset = timeline;
            return director;
        }
    }
}
