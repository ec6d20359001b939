// Stand-in for namespaces that src/ only imports (Unity Jobs, Profiling, Collections.LowLevel.Unsafe,
// IO.LowLevel.Unsafe, Burst.CompilerServices, UnityEngine.Scripting/Rendering/Assertions, UniTask): src/ uses
// nothing in them. A namespace exists in a compiled library only through a type, hence one internal marker each.
namespace Unity.Jobs { internal static class StandInNamespace { } }
namespace Unity.Profiling { internal static class StandInNamespace { } }
namespace Unity.Collections.LowLevel.Unsafe { internal static class StandInNamespace { } }
namespace Unity.IO.LowLevel.Unsafe { internal static class StandInNamespace { } }
namespace Unity.Burst.CompilerServices { internal static class StandInNamespace { } }
namespace UnityEngine.Scripting { internal static class StandInNamespace { } }
namespace UnityEngine.Rendering { internal static class StandInNamespace { } }
namespace UnityEngine.Assertions { internal static class StandInNamespace { } }
namespace Cysharp.Threading.Tasks { internal static class StandInNamespace { } }
