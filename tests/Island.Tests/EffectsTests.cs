/*
 * Checks the island's effect, camera and scene scripts. Most tests build a small hierarchy with
 * the Fx helpers, advance EngineLoop frame by frame, and then assert on transforms, colours,
 * meshes and components. The later tests load whole scenes through World or Application.LoadLevel
 * instead. Frame counts are chosen so that 30 steps make one second, as the spin check of 100
 * degrees after Run(30) shows. Each test starts with a reset so that time and frame counts begin
 * fresh.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Small builders for the effect tests: objects as a scene or prefab would hold them.
static class Fx
{
    public static GameObject Obj(string name, params Type[] comps) => new GameObject(name, comps);
    /// <summary>
    /// The position p is in world space and is applied after any reparenting, so the object ends
    /// exactly at p. A null parent leaves the object at the root. The same object is returned so
    /// calls can be chained.
    /// </summary>
    public static GameObject At(this GameObject g, Vector3 p, Transform parent = null)
    {
        if (parent != null) g.transform.parent = parent;
        g.transform.position = p;
        return g;
    }
    // Adds a script with its inspector fields set before Awake, as a loaded scene has them.
    public static T Add<T>(this GameObject g, Action<T> set) where T : Component
    {
        // Unity delays Awake on an inactive object until it is activated. Deactivating first lets
        // set fill the fields before Awake reads them. An object that was already inactive stays
        // inactive, and its Awake waits.
        bool on = g.activeSelf; g.SetActive(false);
        var c = g.AddComponent<T>(); set(c);
        g.SetActive(on);
        return c;
    }
    /// <summary>
    /// Builds a mesh from vertices alone and installs it as the shared mesh of the object's
    /// MeshFilter. It returns the mesh so callers can add uv or colors. It needs a MeshFilter on
    /// the object.
    /// </summary>
    public static Mesh MeshOf(this GameObject g, params Vector3[] v)
    {
        var m = new Mesh { vertices = v };
        g.GetComponent<MeshFilter>().sharedMesh = m;
        return m;
    }
    /// <summary>
    /// A free-standing mesh for renderers without a MeshFilter, such as the SkinnedMeshRenderer in
    /// the river case.
    /// </summary>
    public static Mesh MeshOf(params Vector3[] v) => new Mesh { vertices = v };
    /// <summary>
    /// Pads w with 0 so vectors and colours share one check. A Color argument converts implicitly
    /// to Vector4 and lands on the other overload.
    /// </summary>
    public static void Near(Vector3 expected, Vector3 actual, float tol = 1e-3f) =>
        Near(new Vector4(expected.x, expected.y, expected.z, 0), new Vector4(actual.x, actual.y, actual.z, 0), tol);
    public static void Near(Vector4 expected, Vector4 actual, float tol = 1e-3f)
    {
        // Compares the squared distance over all four components with tol squared. With tol 1e-3,
        // the whole difference vector must be shorter than 0.001, not each component on its own.
        float x = expected.x - actual.x, y = expected.y - actual.y, z = expected.z - actual.z, w = expected.w - actual.w;
        Assert.True(x * x + y * y + z * z + w * w < tol * tol, $"expected {expected}, got {actual}");
    }
}

public class EffectsTests
{
    /// <summary>
    /// Thin forwards so the tests can call the helpers without the Fx prefix.
    /// </summary>
    static GameObject Obj(string name, params Type[] comps) => Fx.Obj(name, comps);
    static void Near(Vector4 e, Vector4 a, float tol = 1e-3f) => Fx.Near(e, a, tol);
    static void Near(Vector3 e, Vector3 a, float tol = 1e-3f) => Fx.Near(e, a, tol);

    [Fact]
    public void E1_Spin_and_random_rotation_turn_the_object()
    {
        EngineLoop.Reset();
        var spin = Obj("spin").AddComponent<Rotate>();
        var each = Obj("each").AddComponent<nk_RandomRotAnimeEachFrame>();
        each.rot = nk_RandomRotAnimeEachFrame.eRot.z;
        each.transform.localEulerAngles = new Vector3(10, 0, 0);
        var fac = Obj("fac").At(Vector3.zero);
        fac.transform.eulerAngles = new Vector3(0, 45, 0);
        fac.AddComponent<nk_Island_FacilitiesRandomRot>();
        // 30 frames make one second, so Rotate's expected 100 degrees a second gives a y of 100.
        EngineLoop.Run(30);
        Assert.Equal(100f, spin.transform.eulerAngles.y, 0.01f);   // 100 degrees a second
        float z = each.transform.localEulerAngles.z;
        // The x angle stays at 10 while z changes, so eRot.z is expected to touch only the z
        // angle.
        EngineLoop.Step();
        Assert.Equal(10f, each.transform.localEulerAngles.x, 0.01f);
        Assert.NotEqual(z, each.transform.localEulerAngles.z);
        // The starting yaw of 45 must not survive; the facility is expected to settle on a
        // multiple of 90.
        Assert.Equal(0, Mathf.RoundToInt(fac.transform.localEulerAngles.y) % 90);
    }

    [Fact]
    public void E2_Curve_animations_drive_pose_colour_and_visibility()
    {
        EngineLoop.Reset();
        // Both tangents are -1, the slope of the line from 1 to 0, so the curve is linear and
        // gives 0.5 at half time.
        var fade = new AnimationCurve(new Keyframe(0, 1) { outTangent = -1 }, new Keyframe(1, 0) { inTangent = -1 });
        var target = Obj("target", typeof(ParticleSystem));
        target.GetComponent<ParticleSystem>().emissionRate = 7;
        var targetAnime = target.AddComponent<nk_MeshAnime>();
        var facility = Obj("facility").Add<nk_Island_FacilitiesAnime>(s => s.targetObj = new[] { target });
        // Stopping is expected to clear the target's animation flag and zero its emission.
        // Starting brings back the original 7, so the rate must be remembered across the stop.
        facility.AnimeStop();
        Assert.False(targetAnime.animation); Assert.Equal(0f, target.GetComponent<ParticleSystem>().emissionRate);
        facility.AnimeStart();
        Assert.True(targetAnime.animation); Assert.Equal(7f, target.GetComponent<ParticleSystem>().emissionRate);

        var mesh = Obj("mesh").At(new Vector3(2, 0, 0)).AddComponent<nk_MeshAnime>();
        // The expected positions equal the start x times the curve. At half way that is 2 × 1.0 =
        // 2; at the end it is 2 × 1.5 = 3.
        mesh.pos = true; mesh.PosX = new AnimationCurve(new Keyframe(0, 0.5f) { outTangent = 1 }, new Keyframe(1, 1.5f) { inTangent = 1 });
        var mat = Obj("mat", typeof(MeshRenderer)).AddComponent<nk_MaterialAnime>();
        mat.A = fade; mat.EndMode = nk_MaterialAnime.Mode.Kill;
        var line = Obj("line", typeof(LineRenderer)).AddComponent<nk_LineRenderColorChange>();
        line.startColor = Color.red; line.endColor = Color.blue; line.A = fade;
        var onOff = Obj("onoff", typeof(MeshRenderer)).AddComponent<nk_MeshOnOffAnime>();
        // The curve is 0 at the start and reaches 1 at 0.5 s. So after 6 frames (0.2 s) the
        // renderer is off, and after 20 frames (about 0.67 s) it is on.
        onOff.OnOff = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 1));
        EngineLoop.Run(6);
        Assert.False(onOff.renderer.enabled);
        EngineLoop.Run(9);   // half way through the 1 s animations
        Assert.Equal(2f, mesh.transform.localPosition.x, 1e-3f);
        Assert.Equal(0.5f, mat.renderer.material.color.a, 1e-3f);
        // Red scaled by the fade value of 0.5 gives (0.5, 0, 0, 0.5). Both the colour channels and
        // alpha are expected to follow the curve.
        Near(new Color(0.5f, 0, 0, 0.5f), line.GetComponent<LineRenderer>().startColor);
        EngineLoop.Run(5);
        Assert.True(onOff.renderer.enabled);
        // This brings the total to 35 frames, past the one-second length of every curve.
        EngineLoop.Run(15);
        Assert.Equal(3f, mesh.transform.localPosition.x, 1e-3f);   // snapped to the end value, script removed
        Assert.Null(mesh.gameObject.GetComponent<nk_MeshAnime>());
        // Unity's overloaded equality reports a destroyed object as null, so this catches the
        // destruction.
        Assert.True(mat == null);   // Kill destroys the object
    }

    [Fact]
    public void E3_Billboard_and_followers_track_their_targets()
    {
        EngineLoop.Reset();
        var cam = Obj("cam").At(new Vector3(10, 5, 0));
        // The camera sits at (10, 5, 0) and the board at the origin. In Y_only mode the board
        // should face +x with a yaw of 90 and keep zero pitch despite the camera's height.
        var board = Obj("board").Add<nk_Builbord>(s => { s.Obj = cam; s.LifeTime = 1; s.billboarding = nk_Builbord.CameraFacingMode.Y_only; });
        var follow = Obj("follow").AddComponent<nk_cameraConstraint>();
        follow.CameraObj = cam; follow.pos = Vector3.up;
        var chara = Obj("chara");
        // jt_head sits under a joint of the same character that owns the motionFx branch.
        // constraintPart jt_head makes the effect copy the world position of that joint.
        var head = Obj("jt_head").At(new Vector3(1, 2, 3), Obj("joint").At(Vector3.zero, chara.transform).transform);
        var fx = Obj("fx").At(Vector3.zero, Obj("motionFx").At(Vector3.zero, chara.transform).transform).AddComponent<nk_Island_MotionFxConstraint>();
        fx.constraintPart = nk_Island_MotionFxConstraint.cPart.jt_head;
        var bird = Obj("bird").AddComponent<AdjustBirdTransform>();
        bird.size = true;
        EngineLoop.Run(2);
        Assert.Equal(90f, board.transform.eulerAngles.y, 0.01f);
        Assert.Equal(0f, board.transform.eulerAngles.x, 0.01f);
        Near(new Vector3(10, 1, 0), follow.transform.position);
        Near(head.transform.position, fx.transform.position);
        // Two frames from a scale of 1 gives 1 → 0.5 → 0.25.
        Assert.Equal(0.25f, bird.transform.localScale.x, 1e-5f);   // halved every frame
        // 2 + 33 = 35 frames is more than the 30 frames of the one-second LifeTime.
        EngineLoop.Run(33);
        Assert.True(board == null);   // LifeTime over
    }

    [Fact]
    public void E4_Bug_wanders_around_its_parent()
    {
        EngineLoop.Reset();
        var nest = Obj("nest").At(new Vector3(10, 0, 0));
        // The bug starts 3 above its nest at (10, 0, 0).
        var bug = Obj("bug").At(new Vector3(10, 3, 0), nest.transform).AddComponent<nk_BugWalk>();
        bug.speed = 0.1f;
        // After 90 frames (3 s) it must be on the ground within 1.5 of the nest in x and z, with
        // no pitch.
        EngineLoop.Run(90);
        var p = bug.transform.position;
        Assert.InRange(p.x, 8.5f, 11.5f); Assert.InRange(p.z, -1.5f, 1.5f);
        Assert.Equal(0f, p.y, 0.01f);
        Assert.Equal(0f, bug.transform.eulerAngles.x, 0.01f);
        EngineLoop.Run(120);   // a new goal comes within 3 s
        Assert.NotEqual(p, bug.transform.position);
    }

    [Fact]
    public void E5_Camera_cuts_blend_the_camera_and_the_event_camera_plays()
    {
        EngineLoop.Reset();
        var rig = Obj("rig");
        var cam = Obj("Camera", typeof(Camera)).At(Vector3.zero, Obj("GameObject").At(Vector3.zero, rig.transform).transform);
        var tracking = rig.AddComponent<Island.Quest.TrackingCamera>();
        var manager = Obj("cuts").AddComponent<Island.CameraCutManager>();
        var from = CameraCut.Create(null, Vector3.zero, Quaternion.identity);
        var to = CameraCut.Create(null, new Vector3(10, 0, 0), Quaternion.Euler(0, 90, 0), 35);
        // A one-second blend from the origin to (10, 0, 0) with a 90 degree yaw. The target cut
        // also carries a field of view of 35.
        manager.Lerp(from, to, 1);
        EngineLoop.Run(15);
        Assert.False(tracking.enabled);   // the cut has the camera
        // 15 frames is half the blend, so the camera is half way along.
        Near(new Vector3(5, 0, 0), cam.transform.localPosition);
        EngineLoop.Run(20);
        Near(new Vector3(10, 0, 0), cam.transform.localPosition);
        Assert.Equal(90f, cam.transform.localEulerAngles.y, 0.01f);
        manager.ChangeCut(to);
        EngineLoop.Step();
        Assert.Equal(35f, cam.camera.fieldOfView);
        // Clearing the cut hands the camera back to TrackingCamera and restores a field of view of
        // 60.
        manager.ChangeCut(null);
        EngineLoop.Step();
        Assert.True(tracking.enabled); Assert.Equal(60f, cam.camera.fieldOfView);

        var rig2 = Obj("SkyAndLight");   // event camera: sets up the sky prefab and plays its clip
        // The event camera is looked up along the path SkyAndLight / Camera_root / GameObject /
        // Camera, so the names matter.
        var eventCam = Obj("Camera").At(Vector3.zero, Obj("GameObject").At(Vector3.zero, Obj("Camera_root").At(Vector3.zero, rig2.transform).transform).transform);
        var skyLight = Obj("Sky and Light").At(Vector3.zero, rig2.transform);
        // Sky and Light stays inactive, so nk_Island_SkyTime's Awake has not run when the event
        // script writes into it.
        skyLight.SetActive(false);
        var skyTime = skyLight.AddComponent<nk_Island_SkyTime>();
        var landMark = Obj("LandMark").At(Vector3.zero, skyLight.transform);
        Obj("event").Add<nk_Island_EventCamAnime>(s => { s.SkyAndLight = rig2; s.animationClip = new AnimationClip { name = "fly" }; s.time = 7; s.rainDrops = 3; s.LandMarkPos = new Vector3(0, 0, 50); });
        // No frame has been stepped, so the event script must apply time, rain and landmark
        // position while it is being added.
        Assert.Equal(7f, skyTime.time); Assert.Equal(3, skyTime.rainDrops);
        Near(new Vector3(0, 0, 50), landMark.transform.position);
        Assert.True(eventCam.GetComponent<Animation>().IsPlaying("fly"));
    }

    [Fact]
    public void E6_Toggle_delayed_start_and_timed_destruction()
    {
        EngineLoop.Reset();
        GameObject a = Obj("a"), b = Obj("b"), shown = Obj("shown");
        var toggle = Obj("toggle").Add<nk_ObjToggle>(s => { s.on = true; s.targetObj = new[] { a, b }; });
        // With on true, the first target is shown and the second hidden; Toggle_Off swaps them.
        Assert.True(a.activeSelf); Assert.False(b.activeSelf);
        toggle.Toggle_Off();
        Assert.False(a.activeSelf); Assert.True(b.activeSelf);
        Obj("delay").Add<nk_DelayStart>(s => { s.Obj = shown; s.DelayTime = 0.5f; });
        var kill = Obj("kill").AddComponent<Kill>();
        kill.duration = 1;
        var particles = Obj("particles", typeof(ParticleSystem));
        particles.GetComponent<ParticleSystem>().duration = 0.5f;
        var killer = Obj("killer").AddComponent<nk_ParticleParentKiller>();
        // The particles should live for duration 0.5 plus AddLifeTime 0.2, which is 0.7 s or 21
        // frames.
        killer.ParticleObj = particles; killer.DestroyGameObj = particles; killer.AddLifeTime = 0.2f;
        // 12 frames is 0.4 s, still short of the 0.5 s delay.
        EngineLoop.Run(12);
        Assert.False(shown.activeSelf);
        EngineLoop.Run(8);
        // After 20 frames (0.67 s) the object is shown, but the particles' 21 frames are not yet
        // up.
        Assert.True(shown.activeSelf); Assert.False(particles == null);
        EngineLoop.Run(6);
        // At 26 frames the particles are gone, while Kill's one second (30 frames) is not yet
        // over.
        Assert.True(particles == null); Assert.False(kill == null);
        EngineLoop.Run(10);
        Assert.True(kill == null);
    }

    [Fact]
    public void E7_Particle_and_colour_adjustments_follow_scale_and_tint()
    {
        EngineLoop.Reset();
        var big = Obj("big");
        var ps = Obj("ps", typeof(ParticleSystem)).At(Vector3.zero, big.transform).GetComponent<ParticleSystem>();
        var trail = Obj("trail", typeof(TrailRenderer)).At(Vector3.zero, big.transform).GetComponent<TrailRenderer>();
        // The parent's scale of 2 is expected to double the emission from 10 to 20 and the trail's
        // end width from 0.5 to 1.
        big.transform.localScale = Vector3.one * 2;
        ps.emissionRate = 10; trail.endWidth = 0.5f;
        ps.gameObject.AddComponent<nk_Particle_Scale_x_Rate>();
        trail.gameObject.AddComponent<nk_Trail_Scale_x>();
        Assert.Equal(20f, ps.emissionRate); Assert.Equal(2f, trail.startWidth); Assert.Equal(1f, trail.endWidth);

        GameObject lamp = Obj("lamp", typeof(Light)), paint = Obj("paint", typeof(MeshRenderer));
        paint.renderer.material.SetColor("_TintColor", new Color(1, 0.5f, 0.5f, 1));
        var mul = Obj("mul").AddComponent<nk_ColorChangeMultiplication>();
        // Each target is multiplied channel by channel according to its type entry. The lamp's
        // white gives (0.5, 1, 1, 1). The tint (1, 0.5, 0.5, 1) gives (0.5, 0.5, 0.5, 1).
        mul.RGBA = new Color(0.5f, 1, 1, 1); mul.size = 2; mul.targetObj = new[] { lamp, paint };
        mul.type = new[] { nk_ColorChangeMultiplication.TYPE._Color, nk_ColorChangeMultiplication.TYPE._TintColor };
        var dim = Obj("dim", typeof(Light));
        var leaf = Obj("leaf", typeof(MeshFilter)).At(Vector3.zero, dim.transform);
        leaf.MeshOf(Vector3.zero, Vector3.up).colors = new[] { Color.white, Color.red };
        // The expected results halve the colour channels and keep alpha. The light's white becomes
        // (0.5, 0.5, 0.5, 1), and the leaf's red vertex colour becomes (0.5, 0, 0, 1).
        dim.AddComponent<nk_Island_ColorIntensity>();
        EngineLoop.Step();
        Near(new Color(0.5f, 1, 1, 1), lamp.light.color);
        Near(new Color(0.5f, 0.5f, 0.5f, 1), paint.renderer.material.GetColor("_TintColor"));
        Near(new Color(0.5f, 0.5f, 0.5f, 1), dim.light.color);
        Near(new Color(0.5f, 0, 0, 1), leaf.GetComponent<MeshFilter>().mesh.colors[1]);
    }

    [Fact]
    public void E8_Mesh_processing_moves_vertices_and_uvs()
    {
        EngineLoop.Reset();
        var wave = Obj("wave", typeof(MeshFilter));
        wave.MeshOf(Vector3.zero, Vector3.right);
        var deformer = wave.AddComponent<nk_MeshDeformer>();
        deformer.type = nk_MeshDeformer.TYPE.Y; deformer.power = 2; deformer.speed = 30;
        var moon = Obj("moon", typeof(MeshFilter));
        moon.MeshOf(Vector3.left, Vector3.right).uv = new[] { Vector2.zero, Vector2.right };
        moon.AddComponent<nk_Island_Moon>().moon = 1.5f;
        var gate = Obj("gate", typeof(MeshFilter));
        gate.transform.localScale = Vector3.one * 2;
        // Nine vertices all at x 0.1 under a scale of 2.
        gate.MeshOf(Array.ConvertAll(new int[9], i => new Vector3(0.1f, 0, 0)));
        gate.AddComponent<nk_Island_GateFxScaler>();
        var part = Obj("part", typeof(MeshFilter)).At(new Vector3(1, 2, 3));
        // With a yaw of 90, the vertex (1, 0, 0) turns to (0, 0, -1). Adding the position (1, 2,
        // 3) gives (1, 2, 2), the expected vertex after the transform is reset to the origin.
        part.transform.eulerAngles = new Vector3(0, 90, 0);
        part.MeshOf(Vector3.right);
        part.AddComponent<nk_Island_LandScapePartsUV>();
        var group = Obj("group");
        // Two children, at x 0 and x 5, each with two vertices. The combined mesh has four
        // vertices, and the third is the second child's origin at (5, 0, 0).
        for (int i = 0; i < 2; i++) Obj("c", typeof(MeshFilter), typeof(MeshRenderer)).At(new Vector3(5 * i, 0, 0), group.transform).MeshOf(Vector3.zero, Vector3.up);
        group.AddComponent<nk_Island_MeshCombine>();
        var river = Obj("river", typeof(SkinnedMeshRenderer));
        river.GetComponent<SkinnedMeshRenderer>().sharedMesh = Fx.MeshOf(Vector3.zero);
        river.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv = new[] { new Vector2(0.25f, 0) };
        // uvFlip is expected to negate u, turning 0.25 into -0.25. up raises the local y to 2. The
        // skinned renderer is expected to be replaced by a MeshFilter.
        river.Add<nk_Island_riverMesh>(s => { s.uvFlip = true; s.up = 2; });
        var ground = Obj("ground", typeof(MeshFilter), typeof(MeshCollider));
        ground.MeshOf(new Vector3(0, -0.1f, 0));
        var modifier = ground.AddComponent<nk_Island_MeshColliderModifier>();
        EngineLoop.Run(2);
        var w = wave.GetComponent<MeshFilter>().mesh.vertices;   // travelling wave: phase 1 on the second frame
        // A vertex at x gets 2 × sin(x + 1) on the second frame: sin(1) at x 0 and sin(2) at x 1.
        Assert.Equal(2 * Mathf.Sin(1), w[0].y, 1e-4f); Assert.Equal(2 * Mathf.Sin(2), w[1].y, 1e-4f);
        var mm = moon.GetComponent<MeshFilter>().mesh;
        Assert.Equal(-1f, mm.vertices[0].x); Assert.Equal(0.5f, mm.vertices[1].x, 1e-5f); Assert.Equal(0.25f, mm.uv[0].x, 1e-5f);
        var g = gate.GetComponent<MeshFilter>().mesh.vertices;
        Assert.Equal(-0.3f, g[0].x, 1e-5f); Assert.Equal(-0.375f, g[8].x, 1e-5f);
        Near(new Vector3(1, 2, 2), part.GetComponent<MeshFilter>().mesh.vertices[0]);
        Near(Vector3.zero, part.transform.position);
        var combined = group.GetComponent<MeshFilter>().mesh;
        Assert.Equal(4, combined.vertices.Length); Near(new Vector3(5, 0, 0), combined.vertices[2]);
        Assert.Equal(0, group.transform.childCount);
        Assert.Null(river.GetComponent<SkinnedMeshRenderer>());
        Assert.Equal(-0.25f, river.GetComponent<MeshFilter>().mesh.uv[0].x);
        Near(new Vector3(0, 2, 0), river.transform.localPosition);
        // The collider vertex at -0.1 is expected at 0.9, one unit higher.
        Assert.Equal(0.9f, modifier.vertices[0].y, 1e-5f);
    }

    [Fact]
    public void E9_Material_and_camera_setup()
    {
        EngineLoop.Reset();
        var front = Obj("front", typeof(MeshRenderer));
        var inner = Obj("inner", typeof(MeshRenderer)).At(Vector3.zero, front.transform);
        front.AddComponent<RenderFrontThanNGUI>();
        var toon = Obj("toon", typeof(MeshRenderer));
        toon.transform.eulerAngles = new Vector3(0, 30, 0);
        var piece = Obj("piece", typeof(MeshRenderer)).At(Vector3.zero, toon.transform);
        var sea = Obj("sea", typeof(MeshRenderer));
        var water = Obj("water").AddComponent<nk_Island_water>();
        water.obj = sea;
        var tri = toon.AddComponent<nk_Island_TriPlanarToon>();
        tri.rotation = 90; tri.water = water.gameObject;
        var cam = Obj("cam", typeof(Camera));
        cam.AddComponent<nk_TurnOnDepthBuffer>();
        var depthShader = Shader.Find("DepthCam");
        cam.Add<nk_Island_DepthCam>(d => d.DepthCamShader = depthShader);
        EngineLoop.Step();
        // RenderFrontThanNGUI is expected to set queue 4000 on its own material and on its
        // child's.
        Assert.Equal(4000, front.renderer.material.renderQueue);
        Assert.Equal(4000, inner.renderer.material.renderQueue);
        var m = toon.renderer.material;
        // The rotation of 90 less the object's yaw of 30 gives 60 degrees, fed in as _Sin and
        // _Cos.
        Assert.Equal(Mathf.Sin(60 * Mathf.Deg2Rad), m.GetFloat("_Sin"), 1e-4f);
        Assert.Equal(Mathf.Cos(60 * Mathf.Deg2Rad), m.GetFloat("_Cos"), 1e-4f);
        Assert.Equal(-0.5f, m.GetFloat("_SinMask"), 1e-4f);
        // Child renderers are expected to share the parent's material instance rather than hold
        // copies.
        Assert.Same(m, piece.renderer.sharedMaterial);
        Assert.Equal(-0.5f, sea.renderer.material.GetFloat("_SinMask"), 1e-4f);
        Assert.Equal(DepthTextureMode.Depth, cam.camera.depthTextureMode);
        Assert.Same(depthShader, cam.camera.replacementShader);
    }

    [Fact]
    public void E10_Post_effects_and_resolution()
    {
        Island.Tests.World.Reset();
        Island.Tests.World.Server();
        Island.Tests.World.ThroughTitle("Base");
        var hdr = UnityEngine.Object.FindObjectOfType<nk_PostFX_FakeHDR>();
        // The screen is shrunk to the original width divided by resolutionFactor.
        Assert.Equal(Island.GameManager.OriginalScreenSize.x / hdr.resolutionFactor, Screen.width);
        // The material only exists once the camp camera has rendered, so the test waits up to 30
        // frames for it.
        Assert.True(EngineLoop.RunUntil(() => hdr.material != null, 30));   // the camp camera's image, each frame
        Near(new Vector4(2, 0, 0.5f, 1), hdr.material.GetVector("_Parameter"));   // blur, the threshold over the HDR strength, intensity
        Assert.Equal(1f, hdr.material.GetFloat("_Tone"));
        Assert.NotNull(hdr.material.GetTexture("_SkyDome"));
        Assert.Equal(CameraClearFlags.SolidColor, hdr.lowerResolutionCamera.camera.clearFlags);

        // The render test scene: the lowered resolution, the effects' cameras and materials, the render options.
        Island.Tests.World.Reset();
        Application.LoadLevel("TestMainCamera");
        GameObject main = GameObject.Find("main");
        var test = GameObject.Find("test").GetComponent<TestMainCamera>();
        EngineLoop.Run(20);
        Assert.Equal(4.1f, main.GetComponent<nk_LowerResolution4>().factor, 1e-4f);   // 30 fps is under 50: the factor rises every half second
        Assert.Equal(0, main.camera.cullingMask);
        Assert.Equal(DepthTextureMode.Depth, main.camera.depthTextureMode);
        var sunCam = main.transform.Find("ShaderCamera(SunAndMoon)").camera;
        Assert.Equal(CameraClearFlags.SolidColor, sunCam.clearFlags); Near(Color.black, sunCam.backgroundColor);
        Assert.Equal(0.7f, main.GetComponent<nk_PostFX_selection>().blendMaterial.GetFloat("_LineSize"));
        Assert.Equal(Screen.width / 2, test.particlesRT.width);
        Assert.Same(test.CompositeShader, test.blendMaterial.shader);
        Assert.Equal(DepthTextureMode.None, test.cam.depthTextureMode);
        var option = GameObject.Find("hdr").GetComponent<nk_test_RenderOption>();
        hdr = option.GetComponent<nk_PostFX_FakeHDR>();
        Assert.Equal(hdr.threshhold / hdr.fakeHDRstrength, hdr.material.GetVector("_Parameter").z);   // its camera's image
        // Each call flips one option. Shadow runs twice, so hard shadows end up on again while
        // depth stays off.
        option.Shadow(); option.Depth();
        Assert.False(hdr.hardShadow); Assert.False(hdr.cameraDepth);
        option.Shadow();
        Assert.True(hdr.hardShadow);
    }

    // The map capture tool's scene, run in the project folder as the editor runs it, until it shows its first tile.
    static nk_Island_MapTile CaptureScene()
    {
        Island.Tests.World.Reset();
        var cwd = System.IO.Directory.GetCurrentDirectory();
        // The scene is loaded with the working directory set to the parent of the data folder, so
        // relative paths resolve as they do in the editor. finally puts the directory back even
        // when the load or an assertion fails.
        System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Application.dataPath));
        try
        {
            Application.LoadLevel("MapCapture");
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<nk_Island_MapTile>() != null, 60));
        }
        finally { System.IO.Directory.SetCurrentDirectory(cwd); }
        // One more frame lets the new tile run its first update before it is returned.
        EngineLoop.Step();
        return UnityEngine.Object.FindObjectOfType<nk_Island_MapTile>();
    }

    [Fact]
    public void E11_Sky_time_drives_light_sun_stars_fog_and_rain_for_the_map_tile()
    {
        CaptureScene();
        var cam = GameObject.Find("CameraAndSky/Camera_root/GameObject/Camera");
        var hdr = cam.GetComponent<nk_PostFX_FakeHDR>();
        var sky = GameObject.Find("CameraAndSky/Sky and Light").GetComponent<nk_Island_SkyTime>();
        Assert.Equal(0.8f, hdr.material.GetFloat("_Tone"));                     // the tile's tone
        Assert.Equal(hdr.fakeHDRstrength, sky.LightIntensity_FakeHDR);
        // The light intensity is expected as 0.5 divided by the HDR strength.
        Assert.Equal(0.5f / hdr.fakeHDRstrength, sky.LightObj.intensity, 1e-5f);
        var fog = hdr.lowerResolutionCamera.GetComponent<GlobalFog>();
        Assert.Equal(0.1f, fog.globalDensity, 1e-5f); Assert.Equal(4f, fog.heightScale, 1e-4f);   // the tile's fog, thickened by the rain
        Assert.False(cam.GetComponent<GlobalFog>().enabled);
        Assert.Equal(250, sky.Rain.GetComponent<nk_IslandRain>().rainDrops);
        Assert.Equal(135f, sky.SunAndMoon.transform.localEulerAngles.z, 0.01f);   // 15:00 is 225 degrees round
        Assert.Equal(328.5f, sky.LightObj.transform.localEulerAngles.y, 0.01f);   // folded to 45, times -0.7
        Assert.False(sky.Star.activeSelf);
        // The height follows 1.5 - sin(Time.time × 0.5), so it is compared with the same formula
        // at the moment of the check.
        Assert.Equal(1.5f - Mathf.Sin(Time.time * 0.5f), sky.height, 1e-5f);
        var sun = cam.GetComponent<nk_PostFX_SunAndMoon>();
        Assert.Equal(CameraClearFlags.SolidColor, cam.transform.Find("ShaderCamera(SunAndMoon)").camera.clearFlags);
        Assert.NotNull(sun.material.GetTexture("_Bloom"));                       // the sun and moon's glow, each frame
    }

    [Fact]
    public void E12_Gateway_change_swaps_the_effect_and_plays_the_switch()
    {
        var tile = CaptureScene();
        // Each marker of the tile became a gateway in its place.
        var gates = tile.GetComponentsInChildren<Island.Quest.Gateway>();
        // Gateways 1 to 4 must all exist. No nk_Island_FxGateway marker may remain.
        Assert.Equal(new[] { 1, 2, 3, 4 }, gates.Select(g => g.GatewayId).OrderBy(i => i));
        Assert.Empty(tile.GetComponentsInChildren<nk_Island_FxGateway>());
        var gate = gates.Single(g => g.GatewayId == 2);
        Near(new Vector3(8, 0, 0), gate.transform.localPosition);
        gate.ChangeState(Island.Quest.QuestMapTile.GatewayState.Start);
        var start = gate.transform.Find("Fx_Gateway_start");
        // The start effect is placed on its gateway.
        Near(gate.transform.position, start.position);
        gate.ChangeState(Island.Quest.QuestMapTile.GatewayState.Locked);   // the old gateway animates out, the new one in
        Assert.True(start.GetComponents<nk_MeshAnime>().Last().enabled);
        Assert.True(gate.transform.Find("Fx_Gateway_exclamation").GetComponent<nk_MeshAnime>().enabled);
        // Going from Start to Locked animates the effects but does not spawn the change effect.
        Assert.Null(gate.transform.Find("Fx_GateChange(Clone)"));
        gate.ChangeState(Island.Quest.QuestMapTile.GatewayState.Unactivated);   // leaving the "!" gateway plays the change effect
        Assert.NotNull(gate.transform.Find("Fx_GateChange(Clone)"));
        Assert.NotNull(gate.transform.Find("Fx_Gateway_arrow_White"));
    }

    [Fact]
    public void E13_Motion_test_players_play_the_numbered_clip_and_return_to_stand()
    {
        Island.Tests.World.Reset();
        Application.LoadLevel("nk_Island_Motion_test");
        GameObject player = GameObject.Find("player"), actor = GameObject.Find("actor"), changer = GameObject.Find("changer");
        var motion = player.GetComponent<nk_Island_Motion_test>();
        Transform playerFx = player.transform.Find("motionFx"), motionFx = actor.transform.Find("motionFx");
        var anim = actor.GetComponent<Animation>();
        EngineLoop.Step();
        Assert.True(player.GetComponent<Animation>().IsPlaying("200112_Stand"));                 // the stand clip of the project's motions
        motion.number = "1003"; motion.go = true;
        EngineLoop.Step();
        // The number "1003" picks the actor's clip with that prefix and one matching effect under
        // motionFx.
        Assert.True(anim.IsPlaying("1003_wave"));
        Assert.Equal(1, motionFx.childCount);             // the matching effect
        Assert.True(player.GetComponent<Animation>().IsPlaying("100331_Handwave"));
        Assert.Equal(1, playerFx.childCount);
        Assert.False(changer.GetComponent<Animation>().IsPlaying("Run"));
        // 50 frames, about 1.7 s, are expected to cover the clip and its return to stand.
        EngineLoop.Run(50);
        Assert.True(anim.IsPlaying("Stand")); Assert.False(anim.IsPlaying("1003_wave"));
        Assert.True(changer.GetComponent<Animation>().IsPlaying("Run"));
        Assert.True(player.GetComponent<Animation>().IsPlaying("200112_Stand"));
        Assert.Equal(1, player.GetComponent<Animation>().GetClipCount());                        // back to the stand clip alone
    }

    [Fact]
    public void E14_Enemy_approaches_and_crouches_when_a_bullet_hits()
    {
        Island.Tests.World.Reset();
        Application.LoadLevel("tkEnemy");
        GameObject sheep = GameObject.Find("sheep"), actor = GameObject.Find("actor");
        EngineLoop.Run(31);   // farther than 5: walks at 3 a second toward the target (from the second frame)
        // The sheep walks from the second frame on: 30 frames at 3 a second is 1 s, which moves it
        // 3 along z.
        Near(new Vector3(0, 0.01f, 3), sheep.transform.position);
        Assert.True(sheep.GetComponent<Animation>().IsPlaying("0121_sheepWalk"));
        EngineLoop.Step();
        // The button is held for exactly one frame, so exactly one bullet is fired.
        Input.SetButton("Fire1", true);
        EngineLoop.Step();
        Input.SetButton("Fire1", false);
        var bullet = actor.transform.Find("AtkBullet(Clone)");
        Near(new Vector3(0, 1, -1), bullet.position);   // shot from the attack point
        EngineLoop.Step();
        Assert.True(actor.GetComponent<Animation>().IsPlaying("PickUp"));
        EngineLoop.Run(5);
        // Six frames after the shot is 0.2 s at 10 a second, which is 2 units: from z -1 to z 1.
        Near(new Vector3(0, 1, 1), bullet.position);    // 10 a second along its facing
        // Stands in for a physics contact by sending the trigger message with the sheep's
        // collider.
        bullet.SendMessage("OnTriggerEnter", sheep.GetComponent<CharacterController>());
        EngineLoop.Step();
        Assert.True(bullet == null);
        Assert.True(sheep.GetComponent<Animation>().IsPlaying("Crouch"));
    }

    [Fact]
    public void E15_Fishing_spot_tells_inside_points_and_picks_one_in_its_box()
    {
        EngineLoop.Reset();
        var spot = Obj("spot");
        // The box is centred at (10, 0, 0) with size 4 × 1 × 2, so it covers x from 8 to 12 and z
        // from -1 to 1. (11, 0, 0.5) is inside; (13, 0, 0) is past the x edge.
        Obj("water", typeof(BoxCollider)).At(new Vector3(10, 0, 0), spot.transform).GetComponent<BoxCollider>().size = new Vector3(4, 1, 2);
        var fish = spot.AddComponent<FishPlaceholder>();
        Assert.True(fish.IsInsideBox(new Vector3(11, 0, 0.5f)));
        Assert.False(fish.IsInsideBox(new Vector3(13, 0, 0)));
        var p = fish.GetRandomFishingPoint(Vector3.zero);
        Assert.InRange(p.x, 8f, 12f); Assert.InRange(p.z, -1f, 1f);
    }

    [Fact]
    public void E16_Orientation_observer_notifies_and_turns_screen_effects()
    {
        EngineLoop.Reset();
        Screen.width = 1136; Screen.height = 640;
        OrientationObserver.Orientation = ScreenOrientation.Portrait;
        var observer = Obj("observer").AddComponent<OrientationObserver>();
        // The ratio is width over height: 1136 / 640 = 1.775.
        Assert.Equal(1136f / 640f, observer.Ratio, 1e-4f);
        var effect = Obj("effect").AddComponent<Island.UI.ScreenEffectOrientation>();
        effect.transform.localEulerAngles = new Vector3(0, 0, 45);
        EngineLoop.Step();   // subscribes and gets the current orientation
        Assert.Equal(0f, effect.transform.localEulerAngles.z, 0.01f);
        ScreenOrientation? seen = null;
        // The handler records the orientation from before the change. It is removed again before
        // the assertions so it does not outlive the test.
        OrientationObserver.OnOrientationChangeHandler handler = (before, now) => seen = before;
        OrientationObserver.OnOrientationChange += handler;
        OrientationObserver.Orientation = ScreenOrientation.LandscapeLeft;
        OrientationObserver.OnOrientationChange -= handler;
        Assert.Equal(ScreenOrientation.Portrait, seen);
        Assert.True(OrientationObserver.IsLandscape());
        // In landscape the effect is expected to turn to 90 degrees; in portrait it turns back to
        // 0.
        Assert.Equal(90f, effect.transform.localEulerAngles.z, 0.01f);
        UnityEngine.Object.DestroyImmediate(effect.gameObject);   // OnDestroy ends its subscription
    }

    [Fact]
    public void E18_Intro_finds_its_camera_after_the_first_frame()
    {
        EngineLoop.Reset();
        var cam1 = Obj("Cam1", typeof(Camera)).camera;
        var intro = Obj("intro").AddComponent<Intro>();
        // cam1 is private, so it is read through reflection. It is expected to be null after Awake
        // and set only once the first frame has run.
        var field = typeof(Intro).GetField("cam1", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Null(field.GetValue(intro));
        EngineLoop.Step();
        Assert.Same(cam1, field.GetValue(intro));
    }
}
