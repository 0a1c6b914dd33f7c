// Stand-in for Unity's UI module (the engine is not available here). The scripts import the
// namespace and use none of it.
namespace UnityEngine.UI {
    static class Placeholder {
    }
}
