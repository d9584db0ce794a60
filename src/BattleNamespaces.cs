// Namespaces that battle files import by name: FireManager (AoeBoxes), FlamethrowerBehaviour
// (Creature.Weapon) and CommonBehaviour (Pangolin.Unit, Assets.Scripts, Assets.Scripts.Battle).
// Everything those files use is declared in the global namespace, so these hold no types; they
// are declared so that the using directives resolve.
namespace AoeBoxes { }
namespace Creature.Weapon { }
namespace Pangolin.Unit { }
namespace Assets.Scripts.Battle { }
