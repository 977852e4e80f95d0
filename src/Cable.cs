/*
 * Builds a simulated rope between two transforms with the Obi rope library. CreateCable makes a
 * hidden cable under one shared solver and stores its endpoints. Start then runs ResetCable, which
 * lays out spline control points, sizes the rope, adds it to the solver, pins both ends with
 * particle handles and eases the rope toward its target length. For manual cables, ResetCable
 * first routes the points around colliders with Pathfinder, running UnblockSockets and a second
 * search when a socket stalls. Pathfinder hands its result back through the manualPath and
 * blockedSocket fields, so ResetCable reads them only after that coroutine has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obi;

public partial class Cable : MonoBehaviour {
    /// <summary>
    /// World-space corner points written by Pathfinder. ResetCable converts them to rope-local
    /// space and uses a straight start-to-end pair when the field is still null.
    /// </summary>
    private Vector3[] manualPath;
    /// <summary>
    /// Static, so the prefab is loaded once and every cable is parented to, and simulated by, the
    /// same solver.
    /// </summary>
    private static GameObject cablePrefab;
    private static ObiSolver solver;
    private ObiRope rope;
    private ObiCurve path;
    private ObiRopeCursor cursor;

    /// <summary>
    /// With these defaults ResetCable sets resolution to 0.003 * 70 * 16 / 1 = 3.36, at which a
    /// rope of the target length needs about 70 particles.
    /// </summary>
    private int particleCount = 70;
    private float thickness = 0.003f;
    private float length = 1.0f;

    /// <summary>
    /// CreateCable assigns these. Start builds the rope only when both are set.
    /// </summary>
    private Transform startPoint, endPoint;
    private ObiParticleHandle startHandle, endHandle;
    
    /// <summary>
    /// Static, so each cable that joins the solver takes the next value and its particles get a
    /// phase different from earlier cables.
    /// </summary>
    private static int phase = 1;
    private bool manual;

    /// <summary>
    /// One instance, reused for every step of the shrink loop.
    /// </summary>
    private WaitForSecondsRealtime shrinkCableWait = new WaitForSecondsRealtime(0.005f);

    void Start() {
        rope = GetComponent<ObiRope>();
        path = GetComponent<ObiCurve>();
        cursor = GetComponent<ObiRopeCursor>();

        // CreateCable sets both endpoints right after Instantiate, and Start runs later, so cables
        // made through the factory reach ResetCable.
        if(startPoint != null && endPoint != null)
            StartCoroutine(ResetCable());
    }

    /// <summary>
    /// Finds an existing ObiSolver or instantiates the CableContainer resource when no solver is
    /// cached yet.
    /// </summary>
    public static Cable CreateCable(Transform startPoint, Transform endPoint, bool manual = false) {
        if (!cablePrefab)
            cablePrefab = Resources.Load<GameObject>("Cable");

        if (!solver) {
            solver = FindObjectOfType<ObiSolver>() ?? Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();
        }

        GameObject cableObject = Instantiate(cablePrefab, solver.transform);
        // The renderer stays hidden until ResetCable turns it on.
        cableObject.GetComponent<Renderer>().enabled = false;
        Cable cable = cableObject.GetComponent<Cable>();
        cable.startPoint = startPoint;
        cable.endPoint = endPoint;
        cable.manual = manual;
        return cable;
    }

    /// <summary>
    /// The handles may be components that already existed on the endpoints, and they are destroyed
    /// along with the cable object.
    /// </summary>
    public void DeleteCable() {
        Destroy(startHandle);
        Destroy(endHandle);
        Destroy(gameObject);
    }

    /// <summary>
    /// Control points run a, a+tangent, any middle points, b-tangent, b, all in the rope's local
    /// space.
    /// </summary>
    IEnumerator ResetCable() {
        Vector3 a = rope.transform.InverseTransformPoint(startPoint.position);
        Vector3 b = rope.transform.InverseTransformPoint(endPoint.position);
        // A 0.02-unit step along the a-to-b direction, so the curve leaves both ends heading
        // toward the other end.
        Vector3 tangent = (b - a).normalized * 0.02f;

        path.controlPoints.Clear();
        AddControlPoint(a);
        AddControlPoint(a + tangent);

        // Pathfinder-generated cables
        if(manual) {
            CablePlug cable_plug = startPoint.GetComponent<CablePlug>();
            if (cable_plug)
                cable_plug.isLoadingManual = true;

            // The CablePlug flag stays set while this search runs and is cleared before the points
            // are added.
            yield return StartCoroutine(Pathfinder(startPoint, endPoint));

            // When a socket stalled, a capsule is swept in at each end, and then the search is
            // repeated once.
            if (blockedSocket) {
                yield return StartCoroutine(UnblockSockets());
                yield return StartCoroutine(Pathfinder(startPoint, endPoint));
            }

            if (manualPath == null)
                manualPath = new Vector3[] { startPoint.position, endPoint.position };

            if (cable_plug)
                cable_plug.isLoadingManual = false;

            for (int i = 0; i < manualPath.Length; i++) {
                AddControlPoint(rope.transform.InverseTransformPoint(manualPath[i]));
            }

            cable_plug = null;

        } else {
            Vector3 middle = (a + b) / 2;
            // Without a computed route, two points offset by ±0.02 on every axis around the
            // midpoint give the curve a slight bend.
            AddControlPoint(middle + Vector3.one * 0.02f);
            AddControlPoint(middle - Vector3.one * 0.02f);
        }

        AddControlPoint(b - tangent);
        AddControlPoint(b);

        path.RecalculateSplineLenght(0.00001f, 7);

        // Resolution is scaled so that the target length, rather than the curve's length, maps to
        // particleCount particles.
        rope.resolution = thickness * particleCount * 16f / length;

        // Example: for a 0.5 curve, about 0.5 / 0.003 * 0.21 ≈ 35 particles exist against about 70
        // for the full length. The 35 missing particles plus 20 spare make 55 pooled particles,
        // which lets the cursor lengthen the rope.
        if (path.Length < length) {
            int ropeCountNoPadding = Mathf.CeilToInt(path.Length / thickness * rope.resolution / 16f);
            int ropeCountPadding = Mathf.CeilToInt(length / thickness * rope.resolution / 16f);
            rope.pooledParticles = Math.Max(ropeCountPadding - ropeCountNoPadding, 0) + 20;
        }

        rope.Solver = solver;
        yield return StartCoroutine(rope.GeneratePhysicRepresentationForMesh()); // first initialization

        // When AddToSolver returns false, everything up to the yield break is skipped and the
        // fallback at the end runs instead.
        if (rope.AddToSolver(null)) {

            // Update particle phases so that we can disable self-collisions within the rope:
            phase++;
            // Every particle gets the thickness as its radius on all three axes.
            Vector3 smallRadii = Vector3.one * thickness;

            for (int i = 0; i < rope.principalRadii.Length; ++i) {
                rope.principalRadii[i] = smallRadii;
                rope.phases[i] = phase;
            }
            rope.PushDataToSolver(ParticleData.PRINCIPAL_RADII | ParticleData.PHASES);

            // Take the first batch and grab the last particle to use as a handle:
            ObiConstraintBatch batch = rope.DistanceConstraints.GetFirstBatch();

            // now map the indexes to the actor:
            int secondEndParticle = batch.springIndices[(batch.ConstraintCount - 1) * 2 + 1];

            // add particle handles to both ends of the rope:
            startHandle = startPoint.GetComponent(out ObiParticleHandle startFound) ? startFound : startPoint.gameObject.AddComponent<ObiParticleHandle>();
            startHandle.Actor = rope;
            // Two particles per end are pinned: one at the socket and one 0.015 ahead along its
            // forward axis, so the rope leaves the socket along that axis. All four use the mass
            // of particle 0.
            startHandle.AddParticle(0, startPoint.position, Quaternion.identity, rope.invMasses[0], 0); //add the first particle of the rope as a handle.
            startHandle.AddParticle(1, startPoint.position + startPoint.forward * 0.015f, Quaternion.identity, rope.invMasses[0], 0); //add the second particle of the rope as a handle.
            
            // An existing handle on the endpoint is reused; otherwise a new one is added.
            endHandle = endPoint.GetComponent(out ObiParticleHandle endFound) ? endFound : endPoint.gameObject.AddComponent<ObiParticleHandle>();
            endHandle.Actor = rope;
            endHandle.AddParticle(secondEndParticle, endPoint.position, Quaternion.identity, rope.invMasses[0], 0); //add the last particle of the rope as a handle.
            endHandle.AddParticle(secondEndParticle - 1, endPoint.position + endPoint.forward * 0.015f, Quaternion.identity, rope.invMasses[0], 0); //add the second to last particle of the rope as a handle.

            GetComponent<Renderer>().enabled = true;

            // Each of the 100 steps, 5 ms apart in real time, lerps from the current rest length
            // by i * 0.01 while the cursor slides from 0 to 0.99. Step 0 leaves the length
            // unchanged.
            if (rope.RestLength > length) {
                // slowly change the actual length of the rope to the one we want.
                for (int i = 0; i < 100; i++) {
                    cursor.normalizedCoord = i * 0.01f;
                    cursor.ChangeLength(Mathf.Lerp(rope.RestLength, length, i * 0.01f));
                    yield return shrinkCableWait;
                }
            }

            // set the final length.
            cursor.normalizedCoord = 0.5f;
            // Applies the exact target at the middle of the rope, whether or not the shrink loop
            // ran.
            cursor.ChangeLength(length);

            // we are done
            yield break;
        }

        // Reached only when the rope could not be added to the solver.
        GetComponent<ObiRopeExtrudedRenderer>().sectionThicknessScale = 0.06f;

        yield return StartCoroutine(rope.GeneratePhysicRepresentationForMesh()); // second initialization

        GetComponent<Renderer>().enabled = true;
    }

    void AddControlPoint(Vector3 point) {
        // All three tangent vectors are zero and the mode is Free.
        path.controlPoints.Add(new ObiCurve.ControlPoint(point, Vector3.zero, Vector3.zero, Vector3.zero, ObiCurve.ControlPoint.BezierCPMode.Free));
    }

    /// <summary>
    /// Set by Pathfinder when one socket's strands keep failing to advance. ResetCable checks it
    /// after the first search.
    /// </summary>
    private bool blockedSocket;

    /// <summary>
    /// Sweeps a temporary copy of each endpoint's capsule collider from behind into place over 21
    /// frames, then removes the copies.
    /// </summary>
    IEnumerator UnblockSockets() {

        GameObject[] colliders = new GameObject[2];
        Transform[] points = new[] { startPoint, endPoint };

        Vector3[] startPositions = new Vector3[2];
        for (int i = 0; i < 2; i++) {
            colliders[i] = new GameObject("CablePlugCollider");
            // Kept inactive while it is parented, sized and placed, and switched on only at its
            // starting offset.
            colliders[i].SetActive(false);
            // Parented to the endpoint's parent, not the endpoint, so zero local position means
            // that parent's origin.
            colliders[i].transform.parent = points[i].transform.parent;
            colliders[i].transform.localPosition = Vector3.zero;
            colliders[i].transform.localRotation = Quaternion.identity;
            colliders[i].transform.localScale = Vector3.one;

            CapsuleCollider source = points[i].GetComponent<CapsuleCollider>();
            CapsuleCollider target = colliders[i].AddComponent<CapsuleCollider>();

            target.radius = source.radius;
            target.height = source.height;
            target.direction = source.direction;
            // Starts 0.7 capsule heights back along local z.
            startPositions[i] = new Vector3(0, 0, source.height * -0.7f);
            
            colliders[i].transform.localPosition = startPositions[i];

            colliders[i].SetActive(true);
        }

        int frames = 20;

        //Move them back
        for (int i = 0; i <= frames; i++) {
            // Sine ease-out. At i = 10, time = sin(π/4) ≈ 0.707, so the capsules cover most of the
            // distance in the first half of the frames.
            float time = Mathf.Sin((float)i / frames * Mathf.PI / 2);
            colliders[0].transform.localPosition = Vector3.Lerp(startPositions[0], Vector3.zero, time);
            colliders[1].transform.localPosition = Vector3.Lerp(startPositions[1], Vector3.zero, time);
            yield return null;
        }

        for (int i = 0; i < 2; i++) {
            DestroyImmediate(colliders[i]);
        }
    }

    /// <summary>
    /// The step length, which is also the CheckSphere radius, and the cap on outer search
    /// iterations.
    /// </summary>
    private static float pathfindResolution = 0.01f;
    private static int pathfindLimit = 100;

    /// <summary>
    /// Bidirectional greedy search. Each socket grows five strands one step at a time, and a start
    /// strand that gets a clear line of sight to any end-strand point completes the route.
    /// </summary>
    IEnumerator Pathfinder(Transform begin, Transform end) {

        Transform[] sockets = new[] { begin, end };
        Stack<Vector3>[][] openList = new Stack<Vector3>[2][];
        Stack<Vector3>[][] closedList = new Stack<Vector3>[2][];
        Vector3[][][] movements = new Vector3[2][][];

        for (int i = 0; i < sockets.Length; i++) {
            // Each row is one strand's preference order of three directions in the socket's own
            // axes. The first free direction wins.
            movements[i] = new[] { new[] { -sockets[i].forward, sockets[i].right, sockets[i].forward },
                                   new[] { -sockets[i].forward, -sockets[i].right, sockets[i].forward },
                                   new[] { sockets[i].forward, sockets[i].up, -sockets[i].forward },
                                   new[] { sockets[i].right, sockets[i].forward, -sockets[i].right },
                                   new[] { -sockets[i].right, sockets[i].forward, sockets[i].right }, };
            for (int j = 0; j < movements[i].Length; j++) {
                for (int k = 0; k < movements[i][j].Length; k++)
                    movements[i][j][k] *= pathfindResolution;
            }
        }

        int numMovements = movements[0].Length;
        Vector3[][] currPos = new Vector3[sockets.Length][];
        int[][] lastMovement = new int[sockets.Length][];
        for (int i = 0; i < sockets.Length; i++) {
            openList[i] = new Stack<Vector3>[numMovements];
            closedList[i] = new Stack<Vector3>[numMovements];
            currPos[i] = new Vector3[numMovements];
            lastMovement[i] = new int[numMovements];
            for (int j = 0; j < numMovements; j++) {
                openList[i][j] = new Stack<Vector3>();
                closedList[i][j] = new Stack<Vector3>();
                // Each strand starts two steps ahead of the socket along its forward axis.
                closedList[i][j].Push(sockets[i].position + sockets[i].forward * pathfindResolution * 2);
                currPos[i][j] = Vector3.zero;
                // The -1 makes the first successful move always record the seed point as a corner.
                lastMovement[i][j] = -1;
            }
        }
        Vector3 curr;

        float sliceStart = Time.realtimeSinceStartup;

        int c = 0;
        //Actual pathfinder
        int[] pathfindLimit = new int[2];
        blockedSocket = false;
        for (; c < Cable.pathfindLimit; c++) {
            //Temporal forward pathfinding
            for (int i = 0; i < sockets.Length; i++) {
                for (int j = 0; j < numMovements; j++) {
                    // More than six strand attempts in a row for one socket without any step
                    // forward counts as blocked.
                    if (pathfindLimit[i] > numMovements + 1) {
                        blockedSocket = true;
                        yield break;
                    }

                    pathfindLimit[i]++;

                    curr = closedList[i][j].Peek();
                    for (int k = 0; k < movements[i][j].Length; k++) {
                        // Yields a frame once 9 ms of real time has passed since the last yield,
                        // which spreads the search across frames.
                        if(Time.realtimeSinceStartup - sliceStart > 0.009f) {
                            sliceStart = Time.realtimeSinceStartup;
                            yield return null;
                        }

                        Vector3 calc = curr + movements[i][j][k];
                        // The currPos check blocks stepping back onto the point the strand
                        // occupied before its last step.
                        if (currPos[i][j] != calc && !Physics.CheckSphere(calc, pathfindResolution, LayerDatabase.Instance.CableCollision, QueryTriggerInteraction.Ignore)) {
                            pathfindLimit[i] = 0;
                            // Only points where the direction changes are kept in openList, so the
                            // route keeps corners rather than every step.
                            if (lastMovement[i][j] != k) {
                                lastMovement[i][j] = k;
                                openList[i][j].Push(closedList[i][j].Peek());
                            }
                            
                            closedList[i][j].Push(calc);
                            // Only start-side strands test for a link, and each one checks every
                            // point visited by every end-side strand.
                            if (i == 0) {
                                for (int x = 0; x < numMovements; x++) {
                                    foreach (var p2 in closedList[1][x]) {
                                        if (!Physics.Linecast(calc, p2, LayerDatabase.Instance.CableCollision, QueryTriggerInteraction.Ignore)) {
                                            Vector3[] newPath = { calc, p2 };
                                            int[] index = { j, x };
                                            List<Vector3> path = new List<Vector3>();

                                            // Stack enumeration gives the newest point first, so
                                            // the reverse puts the start strand's corners in
                                            // socket-to-calc order. The end strand's corners,
                                            // newest first, already run from p2 back to its
                                            // socket.
                                            foreach (var p in openList[0][index[0]]) {
                                                path.Add(p);
                                            }
                                            path.Reverse();

                                            path.Add(newPath[0]);
                                            path.Add(newPath[1]);

                                            foreach (var p in openList[1][index[1]]) {
                                                path.Add(p);
                                            }

                                            manualPath = path.ToArray();
                                            yield break;
                                        }
                                    }
                                }
                            }
                            // Each strand takes at most one step per outer iteration.
                            break;
                        }  
                    }
                    currPos[i][j] = curr;
                    curr = Vector3.zero;
                }
            }
        }
        // When no link is found within the cap, manualPath is left unchanged.
        yield return 0;
    }
}
