// Stands in for Unity's engine: the built-in navigation mesh agent. There is no mesh: each frame an enabled
// agent heads straight across the ground plane for its destination at its speed and halts within its
// stopping distance; Stop halts it until the next SetDestination.
using System.Linq;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        Vector3? m_destination;
        bool stopped;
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
        public float remainingDistance { get { Vector3 d = destination - transform.position; d.y = 0; return d.magnitude; } }
        public bool SetDestination(Vector3 target) { m_destination = target; stopped = false; return true; }
        public void Stop() { velocity = Vector3.zero; stopped = true; }

        internal static void MoveAll(float deltaTime)
        {
            foreach (var go in Engine.gameObjects.ToList())
                if (go.live && go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        if (c is NavMeshAgent agent && agent.enabled && !agent.destroyed) agent.Move(deltaTime);
        }

        void Move(float deltaTime)
        {
            float left = remainingDistance;
            if (stopped || m_destination == null || left <= stoppingDistance || deltaTime <= 0) { velocity = Vector3.zero; return; }
            Vector3 heading = destination - transform.position;
            heading.y = 0;
            float step = Mathf.Min(speed * deltaTime, left);
            transform.position += heading.normalized * step;
            velocity = heading.normalized * (step / deltaTime);
        }
    }
}
