// Stand-in for plug-in namespaces that src/ only imports (JSON, state-machine and capture libraries): no public names,
// so nothing in them can clash with the project's own. A namespace reaches another assembly only through a type in it,
// hence one internal marker each.
namespace MiniJSON { internal static class NamespaceMarker { } }
namespace NJson { internal static class NamespaceMarker { } }
namespace NGUIStateMachine { internal static class NamespaceMarker { } }
namespace CaptureAndSaveLib { internal static class NamespaceMarker { } }
