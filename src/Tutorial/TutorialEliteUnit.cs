/*
 * Tutorial step named TutorialEliteUnit, reusing all UnscriptedStep behavior.
 */
namespace Tutorial {
    public class TutorialEliteUnit : UnscriptedStep {
        public override string TutorialName {
            get { return "TutorialEliteUnit"; }
        }
    }
}
