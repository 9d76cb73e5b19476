// Stand-in for UnityEngine.AI.NavMeshAgent: walks its transform in a straight line toward the destination at speed on the stand-in player loop (no navmesh).
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool hasTarget;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }

        /// <summary>The point being walked to; the agent's own position when it has none.</summary>
        public Vector3 destination
        {
            get => hasTarget ? target : transform.position;
            set => SetDestination(value);
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            LoopTicker.Ensure(this, Tick);
            return true;
        }

        public void ResetPath() => hasTarget = false;

        // Turning the agent off takes it off the navmesh and drops its path; turned on, it starts afresh, not stopped.
        void OnDisable() => hasTarget = false;
        void OnEnable() => isStopped = false;

        bool Tick()
        {
            if (this == null || !hasTarget) return false;
            if (!isActiveAndEnabled || isStopped) return true;
            Vector3 position = transform.position;
            if (Vector3.Distance(position, target) < 1e-4f) { hasTarget = false; return false; }
            transform.position = Vector3.MoveTowards(position, target, speed * Time.deltaTime);
            return true;
        }
    }
}
