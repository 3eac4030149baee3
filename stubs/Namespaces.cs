// Stand-in for outside namespaces the scripts name in `using` but take no type from (the social platforms, TextMesh Pro, the
// standard image effects, the store's player services, the distribution SDK). A namespace exists in a
// referenced assembly only when it holds a type, so each keeps one empty internal placeholder.
namespace UnityEngine.SocialPlatforms { internal static class Placeholder { } }
namespace TMPro { internal static class Placeholder { } }
namespace UnityStandardAssets.ImageEffects { internal static class Placeholder { } }
namespace PlayerServices { internal static class Placeholder { } }
namespace Com.Seltalio.Subwaysurfers { internal static class Placeholder { } }
