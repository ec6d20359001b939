// Stand-in for UnityEngine.AI (Unity navigation): NavMesh queries. No NavMesh is baked in the stand-in, so samples find nothing.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
    }

    public static class NavMesh
    {
        /// <summary>Nearest NavMesh point within maxDistance; with no NavMesh data there is none, so false.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return false;
        }
    }
}
