// Stands in for Unity's engine: the built-in navigation mesh agent. It keeps its settings and destination and
// does not move its transform.
namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        Vector3? m_destination;
        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float baseOffset { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public int walkableMask { get; set; } = -1;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }
        public bool pathPending => false;
        public Vector3 destination { get { return m_destination ?? transform.position; } set { SetDestination(value); } }
        public float remainingDistance => Vector3.Distance(transform.position, destination);
        public bool SetDestination(Vector3 target) { m_destination = target; return true; }
        public void Stop() { velocity = Vector3.zero; }
    }
}
