/*
 * Controls illustrations. Each named illustration has a Start method and most also have a Stop
 * method. PauseIllustration and ResumeIllustration take no argument, so they do not name which
 * illustration they act on.
 */
namespace Game
{
    public interface IIllustrationController
    {
        void PauseIllustration();
        void ResumeIllustration();

        void StartOfficeIntroIllustration();
        void StopOfficeIntroIllustration();
        void StartTrainArrivalIllustration();
        void StopTrainArrivalIllustration();
        void StartJozicWatchIllustration();
        void StopJozicWatchIllustration();
        void StartCreditsIllustration();
        void StopCreditsIllustration();
        void StartJozicOutIllustration();
        void StopJozicOutIllustration();
        void StartJozicEndIllustration();
        void StopJozicEndIllustration();
        void StartFullTrainsIllustration();
    }
}
