// Stands in for Unity's engine: the built-in navigation mesh agent. It keeps its settings and walks its transform
// straight to its destination at its speed each frame (no mesh: the game's own grid paths give the waypoints).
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
        public float remainingDistance => Flat(destination - transform.position).magnitude;
        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }
        public bool SetDestination(Vector3 target) { m_destination = target; stopped = false; return true; }
        public void Stop() { velocity = Vector3.zero; stopped = true; }
        bool stopped;

        internal void Advance(float deltaTime)
        {
            Vector3 to = Flat(destination - transform.position);
            float distance = to.magnitude;
            if (stopped || !enabled || !gameObject.activeInHierarchy || distance <= Mathf.Max(stoppingDistance, 0.01f))
            {
                velocity = Vector3.zero;
                return;
            }
            velocity = to / distance * speed;
            transform.position += to / distance * Mathf.Min(speed * deltaTime, distance);
        }
    }
}
