/*
 * Tutorial step named TutorialMinigun; all sequencing comes from UnscriptedStep.
 */
namespace Tutorial {
    public class TutorialMinigun : UnscriptedStep {
        public override string TutorialName {
            get { return "TutorialMinigun"; }
        }
    }
}
