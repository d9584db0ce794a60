// DebugMenu imports the namespace MistBattleResult by name, but uses nothing from it: everything
// the debug menu's battle-result tools use is declared in the global namespace. It is declared so
// that the using directive resolves, and holds no types.
namespace MistBattleResult { }
