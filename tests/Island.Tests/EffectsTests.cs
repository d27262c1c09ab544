using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Small builders for the effect tests: objects as a scene or prefab would hold them.
static class Fx
{
    public static GameObject Obj(string name, params Type[] comps) => new GameObject(name, comps);
    public static GameObject At(this GameObject g, Vector3 p, Transform parent = null)
    {
        if (parent != null) g.transform.parent = parent;
        g.transform.position = p;
        return g;
    }
    // Adds a script with its inspector fields set before Awake, as a loaded scene has them.
    public static T Add<T>(this GameObject g, Action<T> set) where T : Component
    {
        bool on = g.activeSelf; g.SetActive(false);
        var c = g.AddComponent<T>(); set(c);
        g.SetActive(on);
        return c;
    }
    public static Mesh MeshOf(this GameObject g, params Vector3[] v)
    {
        var m = new Mesh { vertices = v };
        g.GetComponent<MeshFilter>().sharedMesh = m;
        return m;
    }
    public static Mesh MeshOf(params Vector3[] v) => new Mesh { vertices = v };
    public static void Near(Vector4 expected, Vector4 actual, float tol = 1e-3f)
    {
        Vector4 d = expected - actual;
        Assert.True(d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w < tol * tol, $"expected {expected}, got {actual}");
    }
}

public class EffectsTests
{
    static GameObject Obj(string name, params Type[] comps) => Fx.Obj(name, comps);
    static void Near(Vector4 e, Vector4 a, float tol = 1e-3f) => Fx.Near(e, a, tol);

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
        EngineLoop.Run(30);
        Assert.Equal(100f, spin.transform.eulerAngles.y, 0.01f);   // 100 degrees a second
        float z = each.transform.localEulerAngles.z;
        EngineLoop.Step();
        Assert.Equal(10f, each.transform.localEulerAngles.x, 0.01f);
        Assert.NotEqual(z, each.transform.localEulerAngles.z);
        Assert.Equal(0, Mathf.RoundToInt(fac.transform.localEulerAngles.y) % 90);
    }

    [Fact]
    public void E2_Curve_animations_drive_pose_colour_and_visibility()
    {
        EngineLoop.Reset();
        var fade = AnimationCurve.Linear(0, 1, 1, 0);
        var target = Obj("target", typeof(ParticleSystem));
        target.GetComponent<ParticleSystem>().emissionRate = 7;
        var targetAnime = target.AddComponent<nk_MeshAnime>();
        var facility = Obj("facility").Add<nk_Island_FacilitiesAnime>(s => s.targetObj = new[] { target });
        facility.AnimeStop();
        Assert.False(targetAnime.animation); Assert.Equal(0f, target.GetComponent<ParticleSystem>().emissionRate);
        facility.AnimeStart();
        Assert.True(targetAnime.animation); Assert.Equal(7f, target.GetComponent<ParticleSystem>().emissionRate);

        var mesh = Obj("mesh").At(new Vector3(2, 0, 0)).AddComponent<nk_MeshAnime>();
        mesh.pos = true; mesh.PosX = AnimationCurve.Linear(0, 0.5f, 1, 1.5f);
        var mat = Obj("mat", typeof(MeshRenderer)).AddComponent<nk_MaterialAnime>();
        mat.A = fade; mat.EndMode = nk_MaterialAnime.Mode.Kill;
        var line = Obj("line", typeof(LineRenderer)).AddComponent<nk_LineRenderColorChange>();
        line.startColor = Color.red; line.endColor = Color.blue; line.A = fade;
        var onOff = Obj("onoff", typeof(MeshRenderer)).AddComponent<nk_MeshOnOffAnime>();
        onOff.OnOff = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 1));
        EngineLoop.Run(6);
        Assert.False(onOff.renderer.enabled);
        EngineLoop.Run(9);   // half way through the 1 s animations
        Assert.Equal(2f, mesh.transform.localPosition.x, 1e-3f);
        Assert.Equal(0.5f, mat.renderer.material.color.a, 1e-3f);
        Near(new Color(0.5f, 0, 0, 0.5f), line.GetComponent<LineRenderer>().startColor);
        EngineLoop.Run(5);
        Assert.True(onOff.renderer.enabled);
        EngineLoop.Run(15);
        Assert.Equal(3f, mesh.transform.localPosition.x, 1e-3f);   // snapped to the end value, script removed
        Assert.Null(mesh.gameObject.GetComponent<nk_MeshAnime>());
        Assert.True(mat == null);   // Kill destroys the object
    }

    [Fact]
    public void E3_Billboard_and_followers_track_their_targets()
    {
        EngineLoop.Reset();
        var cam = Obj("cam").At(new Vector3(10, 5, 0));
        var board = Obj("board").Add<nk_Builbord>(s => { s.Obj = cam; s.LifeTime = 1; s.billboarding = nk_Builbord.CameraFacingMode.Y_only; });
        var follow = Obj("follow").AddComponent<nk_cameraConstraint>();
        follow.CameraObj = cam; follow.pos = Vector3.up;
        var chara = Obj("chara");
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
        Assert.Equal(0.25f, bird.transform.localScale.x, 1e-5f);   // halved every frame
        EngineLoop.Run(33);
        Assert.True(board == null);   // LifeTime over
    }

    [Fact]
    public void E4_Bug_wanders_around_its_parent()
    {
        EngineLoop.Reset();
        var nest = Obj("nest").At(new Vector3(10, 0, 0));
        var bug = Obj("bug").At(new Vector3(10, 3, 0), nest.transform).AddComponent<nk_BugWalk>();
        bug.speed = 0.1f;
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
        manager.Lerp(from, to, 1);
        EngineLoop.Run(15);
        Assert.False(tracking.enabled);   // the cut has the camera
        Near(new Vector3(5, 0, 0), cam.transform.localPosition);
        EngineLoop.Run(20);
        Near(new Vector3(10, 0, 0), cam.transform.localPosition);
        Assert.Equal(90f, cam.transform.localEulerAngles.y, 0.01f);
        manager.ChangeCut(to);
        EngineLoop.Step();
        Assert.Equal(35f, cam.camera.fieldOfView);
        manager.ChangeCut(null);
        EngineLoop.Step();
        Assert.True(tracking.enabled); Assert.Equal(60f, cam.camera.fieldOfView);

        var rig2 = Obj("SkyAndLight");   // event camera: sets up the sky prefab and plays its clip
        var eventCam = Obj("Camera").At(Vector3.zero, Obj("GameObject").At(Vector3.zero, Obj("Camera_root").At(Vector3.zero, rig2.transform).transform).transform);
        var skyLight = Obj("Sky and Light").At(Vector3.zero, rig2.transform);
        skyLight.SetActive(false);
        var skyTime = skyLight.AddComponent<nk_Island_SkyTime>();
        var landMark = Obj("LandMark").At(Vector3.zero, skyLight.transform);
        Obj("event").Add<nk_Island_EventCamAnime>(s => { s.SkyAndLight = rig2; s.animationClip = new AnimationClip { name = "fly" }; s.time = 7; s.rainDrops = 3; s.LandMarkPos = new Vector3(0, 0, 50); });
        Assert.Equal(7f, skyTime.time); Assert.Equal(3, skyTime.rainDrops);
        Near(new Vector3(0, 0, 50), landMark.transform.position);
        Assert.True(eventCam.animation.IsPlaying("fly"));
    }

    [Fact]
    public void E6_Toggle_delayed_start_and_timed_destruction()
    {
        EngineLoop.Reset();
        GameObject a = Obj("a"), b = Obj("b"), shown = Obj("shown");
        var toggle = Obj("toggle").Add<nk_ObjToggle>(s => { s.on = true; s.targetObj = new[] { a, b }; });
        Assert.True(a.activeSelf); Assert.False(b.activeSelf);
        toggle.Toggle_Off();
        Assert.False(a.activeSelf); Assert.True(b.activeSelf);
        Obj("delay").Add<nk_DelayStart>(s => { s.Obj = shown; s.DelayTime = 0.5f; });
        var kill = Obj("kill").AddComponent<Kill>();
        kill.duration = 1;
        var particles = Obj("particles", typeof(ParticleSystem));
        particles.GetComponent<ParticleSystem>().duration = 0.5f;
        var killer = Obj("killer").AddComponent<nk_ParticleParentKiller>();
        killer.ParticleObj = particles; killer.DestroyGameObj = particles; killer.AddLifeTime = 0.2f;
        EngineLoop.Run(12);
        Assert.False(shown.activeSelf);
        EngineLoop.Run(8);
        Assert.True(shown.activeSelf); Assert.False(particles == null);
        EngineLoop.Run(6);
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
        big.transform.localScale = Vector3.one * 2;
        ps.emissionRate = 10; trail.endWidth = 0.5f;
        ps.gameObject.AddComponent<nk_Particle_Scale_x_Rate>();
        trail.gameObject.AddComponent<nk_Trail_Scale_x>();
        Assert.Equal(20f, ps.emissionRate); Assert.Equal(2f, trail.startWidth); Assert.Equal(1f, trail.endWidth);

        GameObject lamp = Obj("lamp", typeof(Light)), paint = Obj("paint", typeof(MeshRenderer));
        paint.renderer.material.SetColor("_TintColor", new Color(1, 0.5f, 0.5f, 1));
        var mul = Obj("mul").AddComponent<nk_ColorChangeMultiplication>();
        mul.RGBA = new Color(0.5f, 1, 1, 1); mul.size = 2; mul.targetObj = new[] { lamp, paint };
        mul.type = new[] { nk_ColorChangeMultiplication.TYPE._Color, nk_ColorChangeMultiplication.TYPE._TintColor };
        var dim = Obj("dim", typeof(Light));
        var leaf = Obj("leaf", typeof(MeshFilter)).At(Vector3.zero, dim.transform);
        leaf.MeshOf(Vector3.zero, Vector3.up).colors = new[] { Color.white, Color.red };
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
        gate.MeshOf(Array.ConvertAll(new int[9], i => new Vector3(0.1f, 0, 0)));
        gate.AddComponent<nk_Island_GateFxScaler>();
        var part = Obj("part", typeof(MeshFilter)).At(new Vector3(1, 2, 3));
        part.transform.eulerAngles = new Vector3(0, 90, 0);
        part.MeshOf(Vector3.right);
        part.AddComponent<nk_Island_LandScapePartsUV>();
        var group = Obj("group");
        for (int i = 0; i < 2; i++) Obj("c", typeof(MeshFilter), typeof(MeshRenderer)).At(new Vector3(5 * i, 0, 0), group.transform).MeshOf(Vector3.zero, Vector3.up);
        group.AddComponent<nk_Island_MeshCombine>();
        var river = Obj("river", typeof(SkinnedMeshRenderer));
        river.GetComponent<SkinnedMeshRenderer>().sharedMesh = Fx.MeshOf(Vector3.zero);
        river.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv = new[] { new Vector2(0.25f, 0) };
        river.Add<nk_Island_riverMesh>(s => { s.uvFlip = true; s.up = 2; });
        var ground = Obj("ground", typeof(MeshFilter), typeof(MeshCollider));
        ground.MeshOf(new Vector3(0, -0.1f, 0));
        var modifier = ground.AddComponent<nk_Island_MeshColliderModifier>();
        EngineLoop.Run(2);
        var w = wave.GetComponent<MeshFilter>().mesh.vertices;   // travelling wave: phase 1 on the second frame
        Assert.Equal(2 * Mathf.Sin(1), w[0].y, 1e-4f); Assert.Equal(2 * Mathf.Sin(2), w[1].y, 1e-4f);
        var mm = moon.GetComponent<MeshFilter>().mesh;
        Assert.Equal(-1f, mm.vertices[0].x); Assert.Equal(0.5f, mm.vertices[1].x, 1e-5f); Assert.Equal(0.25f, mm.uv[0].x, 1e-5f);
        var g = gate.GetComponent<MeshFilter>().mesh.vertices;
        Assert.Equal(-0.3f, g[0].x, 1e-5f); Assert.Equal(-0.375f, g[8].x, 1e-5f);
        Near(new Vector3(1, 2, 2), part.GetComponent<MeshFilter>().mesh.vertices[0]);
        Near(Vector3.zero, part.transform.position);
        var combined = group.GetComponent<MeshFilter>().mesh;
        Assert.Equal(4, combined.vertexCount); Near(new Vector3(5, 0, 0), combined.vertices[2]);
        Assert.Equal(0, group.transform.childCount);
        Assert.Null(river.GetComponent<SkinnedMeshRenderer>());
        Assert.Equal(-0.25f, river.GetComponent<MeshFilter>().mesh.uv[0].x);
        Near(new Vector3(0, 2, 0), river.transform.localPosition);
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
        Assert.Equal(4000, front.renderer.material.renderQueue);
        Assert.Equal(4000, inner.renderer.material.renderQueue);
        var m = toon.renderer.material;
        Assert.Equal(Mathf.Sin(60 * Mathf.Deg2Rad), m.GetFloat("_Sin"), 1e-4f);
        Assert.Equal(Mathf.Cos(60 * Mathf.Deg2Rad), m.GetFloat("_Cos"), 1e-4f);
        Assert.Equal(-0.5f, m.GetFloat("_SinMask"), 1e-4f);
        Assert.Same(m, piece.renderer.sharedMaterial);
        Assert.Equal(-0.5f, sea.renderer.material.GetFloat("_SinMask"), 1e-4f);
        Assert.Equal(DepthTextureMode.Depth, cam.camera.depthTextureMode);
        Assert.Same(depthShader, cam.camera.replacementShader);
    }

    [Fact]
    public void E10_Post_effects_and_resolution()
    {
        EngineLoop.Reset();
        var main = Obj("main", typeof(Camera));
        main.AddComponent<nk_LowerResolution>();
        Assert.Equal(320, Screen.width); Assert.Equal(568, Screen.height);
        var low = main.AddComponent<nk_LowerResolution4>();
        main.AddComponent<nk_PostFX_SunAndMoon>();
        var selection = main.AddComponent<nk_PostFX_selection>();
        selection.lineSize = 0.7f;
        var test = Obj("test", typeof(Camera)).AddComponent<TestMainCamera>();
        test.HiddenReplaceShader = Shader.Find("replace"); test.CompositeShader = Shader.Find("composite");
        test.blendMaterial = new Material(Shader.Find("blend"));
        EngineLoop.Run(20);
        Assert.Equal(4.1f, low.factor, 1e-4f);   // 30 fps is under 50: the factor rises every half second
        Assert.Equal(0, main.camera.cullingMask);
        Assert.Equal(DepthTextureMode.Depth, main.camera.depthTextureMode);
        var sunCam = main.transform.Find("ShaderCamera(SunAndMoon)").camera;
        Assert.Equal(CameraClearFlags.SolidColor, sunCam.clearFlags); Near(Color.black, sunCam.backgroundColor);
        main.SendMessage("OnPostRender");
        test.SendMessage("OnPostRender");
        Assert.Equal(0.7f, selection.blendMaterial.GetFloat("_LineSize"));
        Assert.Equal(160, test.particlesRT.width);
        Assert.Same(test.CompositeShader, test.blendMaterial.shader);
        Assert.Equal(DepthTextureMode.None, test.cam.depthTextureMode);
        var hdr = Obj("hdr", typeof(Camera)).AddComponent<nk_PostFX_FakeHDR>();
        var option = hdr.gameObject.AddComponent<nk_test_RenderOption>();
        EngineLoop.Step();
        option.Shadow(); option.Depth();
        Assert.False(hdr.hardShadow); Assert.False(hdr.cameraDepth);
        option.Shadow();
        Assert.True(hdr.hardShadow);
        UnityEngine.Object.DestroyImmediate(hdr.gameObject);   // OnDestroy ends its option subscription
    }

    [Fact]
    public void E11_Sky_time_drives_light_sun_stars_fog_and_rain_for_the_map_tile()
    {
        EngineLoop.Reset();
        var root = Obj("CameraAndSky");
        var cam = Obj("Camera", typeof(Camera), typeof(GlobalFog)).At(Vector3.zero, Obj("GameObject").At(Vector3.zero, Obj("Camera_root").At(Vector3.zero, root.transform).transform).transform);
        Island.OptionManager.Instance.HighQualityGraphic.Value = 0;
        var hdr = cam.AddComponent<nk_PostFX_FakeHDR>();
        Assert.Equal(320, Screen.width);   // the high quality option is off: half resolution
        var skyGo = Obj("Sky and Light").At(Vector3.zero, root.transform);
        Obj("LandMark").At(Vector3.zero, skyGo.transform);
        GameObject Part(string n, params Type[] t) => Obj(n, t).At(Vector3.zero, skyGo.transform);
        var rain = Part("rain").AddComponent<nk_IslandRain>();
        var sky = skyGo.Add<nk_Island_SkyTime>(s =>
        {
            s.LightObj = Part("light", typeof(Light)).light; s.CameraObj = cam; s.Rain = rain.gameObject; s.SunAndMoon = Part("sunAndMoon");
            s.Sun = Part("sun", typeof(MeshRenderer), typeof(LensFlare)); s.Moon = Part("moon", typeof(MeshRenderer)); s.Star = Part("star", typeof(MeshRenderer));
            s.Sky = Part("sky", typeof(MeshRenderer)); s.Cloud = Part("cloud", typeof(MeshRenderer));
            s.SunFLare = Part("flare"); s.SunFLareChase = Part("chase"); s.SunFLareTemp = Part("temp");
            s.LightColor = new Gradient(); s.sunColor = new Gradient(); s.moonColor = new Gradient();
            s.LightColor_Results = new Gradient(); s.sunColor_Results = new Gradient(); s.moonColor_Results = new Gradient();
            for (int i = 0; i < 5; i++) { s.skyColor[i] = new Gradient(); s.skyColor_Results[i] = new Gradient(); }
            s.time = 20; s.rainDrops = 500;
        });
        var tile = Obj("Island07_a").Add<nk_Island_MapTile>(s => { s.fog = 0.1f; s.fogHeightAnime = true; s.tone = 0.8f; });
        Assert.Equal(0.8f, hdr.tone); Assert.True(hdr.AirDistance); Assert.Equal(0.1f, sky.globalDensity);
        EngineLoop.Step();
        var fog = hdr.lowerResolutionCamera.GetComponent<GlobalFog>();
        Assert.Equal(0.2f, fog.globalDensity, 1e-5f); Assert.Equal(8f, fog.heightScale, 1e-4f);   // rain thickens the fog
        Assert.False(cam.GetComponent<GlobalFog>().enabled);
        Assert.Equal(500, rain.rainDrops);
        Assert.Equal(60f, sky.SunAndMoon.transform.localEulerAngles.z, 0.01f);   // 20:00 is 300 degrees round
        Assert.Equal(42f, sky.LightObj.transform.localEulerAngles.y, 0.01f);    // folded to -60, times -0.7
        Assert.True(sky.Star.activeSelf); Assert.Equal(2f, sky.Star.renderer.material.GetColor("_Color").a, 1e-4f);
        Assert.Equal(1.5f - Mathf.Sin(Time.time * 0.5f), sky.height, 1e-5f);
        UnityEngine.Object.DestroyImmediate(root);   // OnDestroy ends the effect's option subscription
    }

    [Fact]
    public void E12_Gateway_change_swaps_the_effect_and_plays_the_switch()
    {
        EngineLoop.Reset();
        foreach (var n in new[] { "Fx_Gateway_start", "Fx_Gateway_exclamation", "Fx_Gateway_arrow_White", "Fx_GateChange" })
            EngineLoop.RegisterResource("FX/" + n, () =>
            {
                var g = new GameObject(n);
                g.AddComponent<nk_MeshAnime>().enabled = false; g.AddComponent<nk_MeshAnime>().enabled = false;
                return g;
            });
        var gate = Obj("gate").At(new Vector3(3, 0, 0)).AddComponent<nk_Island_GatewayChange>();
        gate.changeGate(1);
        var start = gate.transform.Find("Fx_Gateway_start");
        Near(new Vector3(3, 0, 0), start.position);
        gate.changeGate(5);   // the old gateway animates out with its last anime, the new one in with its first
        var mark = gate.transform.Find("Fx_Gateway_exclamation").GetComponents<nk_MeshAnime>();
        Assert.True(start.GetComponents<nk_MeshAnime>()[1].enabled); Assert.False(start.GetComponents<nk_MeshAnime>()[0].enabled);
        Assert.True(mark[0].enabled); Assert.False(mark[1].enabled);
        Assert.Null(gate.transform.Find("Fx_GateChange(Clone)"));
        gate.changeGate(3);   // leaving the "!" gateway plays the change effect
        Assert.NotNull(gate.transform.Find("Fx_GateChange(Clone)"));
        Assert.NotNull(gate.transform.Find("Fx_Gateway_arrow_White"));

        EngineLoop.RegisterResource("FX/Fx_Gateway", () => { var g = new GameObject("Fx_Gateway"); g.AddComponent<Island.Quest.Gateway>(); return g; });
        var tile = Obj("tile");
        var marker = Obj("marker").At(new Vector3(2, 0, 0), tile.transform).Add<nk_Island_FxGateway>(s => s.ID = 4);
        var gw = tile.transform.Find("Fx_Gateway").GetComponent<Island.Quest.Gateway>();   // the marker becomes a gateway
        Assert.Equal(4, gw.GatewayId); Near(new Vector3(2, 0, 0), gw.transform.localPosition);
        EngineLoop.Step();
        Assert.True(marker == null);
    }

    [Fact]
    public void E13_Motion_test_players_play_the_numbered_clip_and_return_to_stand()
    {
        EngineLoop.Reset();
        EngineLoop.RegisterResource("Fx/Motion/0001_fx", () => new GameObject("0001_fx"));
        var actor = Obj("actor", typeof(Animation));
        var anim = actor.animation;
        anim.AddClip(new AnimationClip { name = "0001_wave", length = 1 }, "0001_wave");
        anim.AddClip(new AnimationClip { name = "Stand" }, "Stand");
        var motionFx = Obj("motionFx").At(Vector3.zero, actor.transform);
        var emotion = actor.AddComponent<nk_Island_emotion_test>();
        emotion.number = "0001"; emotion.go = true;
        var changer = Obj("changer", typeof(Animation)).Add<nk_Island_MotionChanger>(s => { s.clip = new AnimationClip { name = "Run" }; s.startTime = 0.5f; });
        EngineLoop.Run(2);
        Assert.True(anim.IsPlaying("0001_wave"));
        Assert.Equal(1, motionFx.transform.childCount);   // the matching effect
        Assert.False(changer.animation.IsPlaying("Run"));
        EngineLoop.Run(35);
        Assert.True(anim.IsPlaying("Stand")); Assert.False(anim.IsPlaying("0001_wave"));
        Assert.True(changer.animation.IsPlaying("Run"));
    }

    [Fact]
    public void E14_Enemy_approaches_and_crouches_when_a_bullet_hits()
    {
        EngineLoop.Reset();
        Obj("ground", typeof(BoxCollider)).At(new Vector3(0, -0.5f, 0)).GetComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        var player = Obj("player").At(new Vector3(0, 0.01f, 10));
        var sheep = Obj("sheep", typeof(CharacterController), typeof(Animation)).At(new Vector3(0, 0.01f, 0));
        sheep.tag = "Object";
        sheep.AddComponent<tkEnemy>().targetObj = player;
        EngineLoop.Run(31);   // farther than 5: walks at 3 a second toward the target (from the second frame)
        Near(new Vector3(0, 0.01f, 3), sheep.transform.position);
        Assert.True(sheep.animation.IsPlaying("0121_sheepWalk"));
        var bullet = Obj("bullet").At(new Vector3(0, 1, 0));
        bullet.transform.eulerAngles = new Vector3(0, 90, 0);
        bullet.AddComponent<tkBulletShot>();
        EngineLoop.Run(6);
        Near(new Vector3(2, 1, 0), bullet.transform.position);   // 10 a second along its own facing
        bullet.SendMessage("OnTriggerEnter", sheep.GetComponent<CharacterController>());
        EngineLoop.Step();
        Assert.True(bullet == null);
        Assert.True(sheep.animation.IsPlaying("Crouch"));
        EngineLoop.RegisterResource("Prefabs/Quest/AtkBullet", () => EngineLoop.Prefab(() => Obj("AtkBullet")));
        var actor = Obj("actor", typeof(CharacterController), typeof(Animation));
        Obj("AtkPoint").At(new Vector3(0, 1, 1), actor.transform);
        actor.AddComponent<tkActCharacter>();
        EngineLoop.Step();
        Input.SetButton("Fire1", true);
        EngineLoop.Step();
        Input.SetButton("Fire1", false);
        Assert.Equal(new Vector3(0, 1, 1), actor.transform.Find("AtkBullet(Clone)").position);   // shot from the attack point
        EngineLoop.Step();
        Assert.True(actor.animation.IsPlaying("PickUp"));
    }

    [Fact]
    public void E15_Fishing_spot_tells_inside_points_and_picks_one_in_its_box()
    {
        EngineLoop.Reset();
        var spot = Obj("spot");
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
        Assert.Equal(1136f / 640f, observer.Ratio, 1e-4f);
        var effect = Obj("effect").AddComponent<Island.UI.ScreenEffectOrientation>();
        effect.transform.localEulerAngles = new Vector3(0, 0, 45);
        EngineLoop.Step();   // subscribes and gets the current orientation
        Assert.Equal(0f, effect.transform.localEulerAngles.z, 0.01f);
        var seen = ScreenOrientation.Unknown;
        OrientationObserver.OnOrientationChangeHandler handler = (before, now) => seen = before;
        OrientationObserver.OnOrientationChange += handler;
        OrientationObserver.Orientation = ScreenOrientation.LandscapeLeft;
        OrientationObserver.OnOrientationChange -= handler;
        Assert.Equal(ScreenOrientation.Portrait, seen);
        Assert.True(OrientationObserver.IsLandscape());
        Assert.Equal(90f, effect.transform.localEulerAngles.z, 0.01f);
        UnityEngine.Object.DestroyImmediate(effect.gameObject);   // OnDestroy ends its subscription
    }

    [Fact]
    public void E17_Log_viewer_draws_the_logged_lines_each_frame()
    {
        EngineLoop.Reset();
        var go = Obj("Reporter", typeof(Reporter));
        go.AddComponent<ReporterGUI>();
        Debug.Log("shown in the viewer");
        EngineLoop.Step();
        Assert.Equal(1, go.GetComponent<Reporter>().shownLines);
    }

    [Fact]
    public void E18_Intro_finds_its_camera_after_the_first_frame()
    {
        EngineLoop.Reset();
        var cam1 = Obj("Cam1", typeof(Camera)).camera;
        var intro = Obj("intro").AddComponent<Intro>();
        var field = typeof(Intro).GetField("cam1", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Null(field.GetValue(intro));
        EngineLoop.Step();
        Assert.Same(cam1, field.GetValue(intro));
    }
}
