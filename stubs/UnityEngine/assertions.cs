// Plain stand-in: the engine's UnityEngine.Assertions namespace, which src/ names and does not call.
namespace UnityEngine.Assertions;
