// Stand-in for the Recast/Detour C# port: no nav mesh; crowd agents move straight toward their target at their speed, frame by frame.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RecastNavMeshQuery : MonoBehaviour
{
    public RecastNavCSharp.Crowd.Crowd Crowd = new RecastNavCSharp.Crowd.Crowd();
    public Detour.NavMeshQuery _navMeshQuery = new Detour.NavMeshQuery();
    public Detour.QueryFilter filter = new Detour.QueryFilter();
    public Detour.NavMesh NavMesh;

    public void ResetNavMesh(Detour.NavMesh navMesh) { NavMesh = navMesh; }

    void Update() { Crowd.Update(Time.deltaTime); }
}

public class NavMeshSerializer
{
    public Detour.NavMesh Reconstitute() { return new Detour.NavMesh(); }
}

namespace Detour
{
    public class NavMesh { }
    public class QueryFilter { }

    public class NavMeshQuery
    {
        // Every point counts as on the mesh: the nearest point is the centre itself.
        public long FindNearestPoly(float[] center, float[] extents, QueryFilter filter, ref long nearestRef, ref float[] nearestPt)
        {
            nearestRef = 1;
            nearestPt = (float[])center.Clone();
            return 0;
        }
    }
}

namespace RecastNavCSharp.Crowd
{
    public class CrowdAgentParams
    {
        public float Radius, Height, MaxAcceleration, MaxSpeed, CollisionQueryRange, PathOptimizationRange, SeparationWeight;
        public int ObstacleAvoidanceType;
    }

    public class CrowdAgent
    {
        public bool Active = true;
        public float[] npos = new float[3];
        public CrowdAgentParams Param;
        internal float[] target;
    }

    public class Crowd
    {
        readonly List<CrowdAgent> agents = new List<CrowdAgent>();

        public int AddAgent(float[] pos, CrowdAgentParams param)
        {
            agents.Add(new CrowdAgent { npos = (float[])pos.Clone(), Param = param });
            return agents.Count - 1;
        }

        public void RemoveAgent(int idx) { if (idx >= 0 && idx < agents.Count) agents[idx] = null; }

        public CrowdAgent GetAgent(int idx) { return idx >= 0 && idx < agents.Count ? agents[idx] : null; }

        public bool RequestMoveTarget(int idx, long refId, float[] pos)
        {
            var a = GetAgent(idx);
            if (a == null) return false;
            a.target = (float[])pos.Clone();
            return true;
        }

        internal void Update(float dt)
        {
            foreach (var a in agents)
            {
                if (a == null || !a.Active || a.target == null) continue;
                // Detour's crowd follows a path over the mesh, limits acceleration and steers
                // agents apart; here MaxAcceleration, Radius and SeparationWeight go unused.
                float dx = a.target[0] - a.npos[0], dy = a.target[1] - a.npos[1], dz = a.target[2] - a.npos[2];
                float dist = Mathf.Sqrt(dx * dx + dy * dy + dz * dz), step = a.Param.MaxSpeed * dt;
                float f = dist <= step || dist <= 0 ? 1f : step / dist;
                a.npos[0] += dx * f; a.npos[1] += dy * f; a.npos[2] += dz * f;
            }
        }
    }
}

namespace Recast.Json
{
    public abstract class JsonReader { }

    public class JsonTextReader : JsonReader
    {
        internal readonly TextReader reader;
        public JsonTextReader(TextReader reader) { this.reader = reader; }
    }

    // The nav mesh data is read through and dropped: the stand-in needs none of it.
    public class JsonSerializer
    {
        public T Deserialize<T>(JsonReader reader) where T : new()
        {
            (reader as JsonTextReader)?.reader.ReadToEnd();
            return new T();
        }
    }
}
