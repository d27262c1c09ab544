/*
 * Drives a day-night cycle from the public time value in hours. Every frame it sets fog, light
 * direction, colour, shadows and ambient, sky and cloud material colours, stars, sun and moon
 * tint, rain settings and an optional sun flare. Start rescales the gradients once so their 0..1
 * range covers sunrise to sunset (light and sky), 6:00 to 18:00 (sun) or 18:00 to 6:00 (moon);
 * SkyTime then evaluates them at time/24. The cave flag replaces all of this with a fixed dark
 * setup. Material instances taken from renderers are destroyed in OnDestroy.
 */
using UnityEngine;

public class nk_Island_SkyTime : MonoBehaviour {
    
    /// <summary>
    /// This component never advances time; it only wraps and reads it.
    /// </summary>
    public float time = 0;
    public int H = 0;
    public int M = 0;

    float cloudy_temp;
    float amountTemp;
    public GameObject CameraObj;
    public Light LightObj;
    
    public GameObject SunAndMoon;
    public GameObject Sun;
    public bool SunFLareChk = false;
    public GameObject SunFLare;
    public GameObject SunFLareChase;
    public GameObject SunFLareTemp;
    
    Transform Sun_transform;
    Transform SunAndMoon_transform;
    Transform SunFLare_transform;
    Transform SunFLareChase_transform;
    Transform SunFLareTemp_transform;
    
    float SunFLare_alpha;
    
    private Mesh SunFLare_mesh;
    private Color[] SunFLare_RGB = new Color[4];
    

    public Transform sunTransform;
    Material sunMaterial;
    LensFlare lensFlare;
    public GameObject Moon;
    Material moonMaterial;
    public GameObject Star;
    Material starMaterial;
    public GameObject Sky;
    Material skyMaterial;
    public Shader sky2shader;
    private GameObject Sky2;
    Material sky2Material;
    public GameObject Cloud;
    public Material cloudMaterial;
    public GameObject Rain;
    public int rainDrops = 0;
    nk_IslandRain nk_IslandRain;
    GradientColorKey[] gck;
    public GradientAlphaKey[] gak;
    public Gradient LightColor;
    public Color caveLightColor;
    [HideInInspector]
    public Gradient LightColor_Results;
    public Color AmbientLight;
    
    float SunRiseStar;
    float SunSetStar;

    Color tempColor;
    float skyGray;
    public Gradient sunColor;
    public Gradient moonColor;
    [HideInInspector]
    public Gradient sunColor_Results;
    [HideInInspector]
    public Gradient moonColor_Results;
    /// <summary>
    /// Entry i drives material property _Color(i+1); Start writes the remapped copies into
    /// skyColor_Results, whose five entries must exist.
    /// </summary>
    public Gradient[] skyColor = new Gradient[5];
    [HideInInspector]
    public Gradient[] skyColor_Results = new Gradient[5];

    float Angle;
    float lightAngle;
    float Alpha;
    public bool cave;
    
    float tp24;
    
    private const float skyIntensity = 1.6f;
    float sunSetSunRise;
    
    float lightAdjustment;
    float dayAdjustment;
    float nightAdjustment;
    
    public float sph = 10.0f;
    
    public float SunRise = 5.0f;
    public float SunSet = 19.0f;

    public float LightIntensity = 0.5f;   
    public float LightIntensity_FakeHDR = 1.0f;   

    float ThisTime;

    GlobalFog globalFog;
    public bool fogHDR = false;
    [Range(0.0f, 0.5f)]
    public float globalDensity;
    float globalDensity_Colortemp;
    
    float globalDensity_temp;
    float heightScale = 5.0f;
    public float height;
    
    public Color globalFogColor;
    public Color globalColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    
    Color globalFogColor_temp;

    [Range(0.0f, 1.0f)]
    public float cloudy = 0.3f;
    
    [Range(0.0f, 1.0f)]
    public float cloudSpeed = 0.3f;
    
    Transform myTransform;
    Transform camTransform;

    [HideInInspector]
    public bool hardShadow = true;


    float shadowBias;

    public GameObject landMark;
    
    nk_PostFX_FakeHDR nk_PostFX_FakeHDR;

    void Awake ()
    {
        // Bias grows with screen pixel count and has a floor of 0.1; at 1920x1080 the ratio is
        // exactly 0.1, so smaller screens also get the floor.
        shadowBias = Screen.width * Screen.height;
        shadowBias /= 20736000.0f;
        if (shadowBias < 0.1f){
            shadowBias = 0.1f;
        }
        LightObj.shadowBias = shadowBias;


        RenderSettings.ambientLight = AmbientLight;
        
        landMark = transform.Find ("LandMark").gameObject;
        
        // A copy of Sky, parented at zero offset so it follows Sky, with a new material from
        // sky2shader; SkyTime drives only its _Color1, _Color2 and _Color4.
        Sky2 = Instantiate(Sky) as GameObject;
        Sky2.name = "AirDistance";
        Sky2.layer = 15;
        Sky2.transform.parent = Sky.transform;
        Sky2.transform.localPosition = Vector3.zero;
        Sky2.renderer.material = new Material (sky2shader);
        sky2Material = Sky2.renderer.material;
        
        Sun_transform = Sun.transform;
        SunAndMoon_transform = SunAndMoon.transform;
        SunFLare_transform = SunFLare.transform;
        SunFLareChase_transform = SunFLareChase.transform;
        SunFLareTemp_transform = SunFLareTemp.transform;
    }

    void  Start ()
    {
        // With defaults, stars show before 6:00 and after 18:00, fading across the hour next to
        // sunrise and sunset.
        SunRiseStar = SunRise + 1;
        SunSetStar = SunSet - 1;
        
        sunMaterial = Sun.renderer.material;
        lensFlare = Sun.GetComponent<LensFlare>();
        moonMaterial = Moon.renderer.material;
        starMaterial = Star.renderer.material;
        skyMaterial = Sky.renderer.material;
        cloudMaterial = Cloud.renderer.material;
        nk_IslandRain = Rain.GetComponent<nk_IslandRain>();
        
        sunSetSunRise = SunSet - SunRise;
        
        nk_PostFX_FakeHDR = CameraObj.GetComponent<nk_PostFX_FakeHDR>();
        // CameraObj is replaced by the post effect's lower-resolution camera, so the fog component
        // and camTransform come from that camera.
        CameraObj = nk_PostFX_FakeHDR.lowerResolutionCamera;
        
        globalFog = CameraObj.GetComponent<GlobalFog>();
        globalFog.startDistance = 5;
        
        myTransform = gameObject.transform;
        camTransform = CameraObj.transform;

        gck = new GradientColorKey[LightColor.colorKeys.Length];
        for(int i = 0; i < LightColor.colorKeys.Length; i ++){
            gck[i].color = LightColor.colorKeys[i].color;
            // Maps a key from the sunrise-to-sunset span onto the whole day: with SunRise 5 and
            // SunSet 19, time 0 becomes 5/24 ≈ 0.208 and time 1 becomes 19/24 ≈ 0.792.
            gck[i].time = LightColor.colorKeys[i].time * (sunSetSunRise / 24f) + (SunRise / 24.0f);
        }
        
        // Two extra keys, first and last, extend the alpha curve past sunrise and sunset by the
        // spacing of the two nearest keys, with 0.7 times the alpha of the second key in from that
        // end; beyond them the gradient holds its end values.
        gak = new GradientAlphaKey[LightColor.alphaKeys.Length + 2];
        gak[0].alpha = 0;
        gak[0].time = 0;
        for(int i = 0; i < LightColor.alphaKeys.Length; i ++){
            gak[i+1].alpha = LightColor.alphaKeys[i].alpha;
            gak[i+1].time = LightColor.alphaKeys[i].time * (sunSetSunRise / 24f) + (SunRise / 24.0f);
        }
        
        gak[0].alpha = gak[2].alpha * 0.7f;
        gak[gak.Length - 1].alpha = gak[gak.Length - 3].alpha * 0.7f;
        gak[0].time = gak[1].time - (gak[2].time - gak[1].time);
        gak[gak.Length - 1].time = gak[gak.Length - 2].time + (gak[gak.Length - 2].time - gak[gak.Length - 3].time);
        
        LightColor_Results.SetKeys (gck, gak);
        
        
        gck = new GradientColorKey[sunColor.colorKeys.Length];
        for(int i = 0; i < sunColor.colorKeys.Length; i ++){
            gck[i].color = sunColor.colorKeys[i].color;
            gck[i].time = sunColor.colorKeys[i].time * 0.5f + 0.25f;
        }
        gak = new GradientAlphaKey[sunColor.alphaKeys.Length];
        for(int i = 0; i < sunColor.alphaKeys.Length; i ++){
            gak[i].alpha = sunColor.alphaKeys[i].alpha;
            gak[i].time = sunColor.alphaKeys[i].time * 0.5f + 0.25f;
        }
        
        sunColor_Results.SetKeys (gck, gak);
        
        gck = new GradientColorKey[moonColor.colorKeys.Length];
        for(int i = 0; i < moonColor.colorKeys.Length; i ++){
            gck[i].color = moonColor.colorKeys[i].color;
            // Moon keys are shifted half a day and wrapped: key 0 lands on 0.75 (18:00), 0.5 on 0
            // (midnight) and 1 on 0.25 (6:00).
            gck[i].time = (moonColor.colorKeys[i].time * 0.5f + 0.75f) % 1.0f;
        }
        gak = new GradientAlphaKey[moonColor.alphaKeys.Length];
        for(int i = 0; i < moonColor.alphaKeys.Length; i ++){
            gak[i].alpha = moonColor.alphaKeys[i].alpha;
            gak[i].time = (moonColor.alphaKeys[i].time * 0.5f + 0.75f) % 1.0f;
        }
        
        moonColor_Results.SetKeys (gck, gak);
        
        for(int i = 0; i < 5; i ++){
            gck = new GradientColorKey[skyColor[i].colorKeys.Length];
            for(int j = 0; j < skyColor[i].colorKeys.Length; j ++){
                gck[j].color = skyColor[i].colorKeys[j].color;
                gck[j].time = skyColor[i].colorKeys[j].time * (sunSetSunRise / 24f) + (SunRise / 24.0f);
            }
            gak = new GradientAlphaKey[skyColor[i].alphaKeys.Length];
            for(int j = 0; j < skyColor[i].alphaKeys.Length; j ++){
                gak[j].alpha = skyColor[i].alphaKeys[j].alpha;
                gak[j].time = skyColor[i].alphaKeys[j].time * (sunSetSunRise / 24f) + (SunRise / 24.0f);
            }

            skyColor_Results[i].SetKeys (gck, gak);
        }
        
        // With defaults the day spans 14 hours, giving dayAdjustment 15 and nightAdjustment -15
        // degrees, which move the sweep limit used in SkyTime.
        dayAdjustment = (sunSetSunRise - 12.0f)*7.5f;
        nightAdjustment = (24 - sunSetSunRise - 12.0f)*7.5f;
    }

    
    void Update ()
    {
        SkyTime();
    }

    void SkyTime(){
        // Rain thickens the fog: 100 drops add 0.02 to density, and heightScale follows at 40
        // times density.
        globalDensity_temp = globalDensity + rainDrops * 0.0002f;
        globalFog.globalDensity = globalDensity_temp;
        
        heightScale = globalDensity_temp * 40.0f;
        globalFog.heightScale = heightScale;
        
        globalFog.height = height;
        
        if (fogHDR){
            globalFogColor_temp = globalFogColor * 0.5f;
        } else {
            // Fog colour is halved, divided by LightIntensity_FakeHDR unless fogHDR is set, and
            // then brightened to c * (1 + light + ambient). The light colour here is last frame's,
            // since it is set further down.
            globalFogColor_temp = globalFogColor / LightIntensity_FakeHDR * 0.5f;
        }
        
        globalFogColor_temp = globalFogColor_temp * (LightObj.color + RenderSettings.ambientLight) + globalFogColor_temp;
        globalFogColor_temp.a = globalDensity_temp * 2.0f;
        globalFog.globalFogColor = globalFogColor_temp;
        
        if (cave){
            LightObj.intensity = LightIntensity / LightIntensity_FakeHDR;
            cloudMaterial.SetFloat("_CaveAdjustment", 2.0f);
            LightObj.shadowStrength = 0;
            LightObj.color = caveLightColor;
            // At globalColor.a 0 this is AmbientLight / LightIntensity_FakeHDR; at 1 it is the
            // mean of that and globalColor.
            RenderSettings.ambientLight = (globalColor * globalColor.a + AmbientLight / LightIntensity_FakeHDR) / (1.0f + globalColor.a);
            LightObj.shadows = LightShadows.None;
            lensFlare.enabled = false;
            cloudMaterial.SetFloat("_Amount", 1.0f);
            Star.SetActive(false);
            for (int i = 0; i < 5; i ++){
                tempColor = new Color(0, 0, 0, 1.0f);
                skyMaterial.SetColor("_Color" + (i+1), tempColor);
                if (i==0 || i==1 || i==3){
                    sky2Material.SetColor("_Color" + (i+1), tempColor);
                }

            }
            nk_PostFX_FakeHDR.heatHazeDepthShader = false;
                    
            SunFLare.SetActive(false);
        }else{
            // cloudy up to 0.45 keeps full light, and cloudy 1 gives 0.45. The cloud amount, 1 -
            // 1.5 * cloudy, is 0.55 at the default 0.3 and falls below 0 above about 0.67.
            cloudy_temp = Mathf.Clamp(1.45f - cloudy, 0.0f, 1.0f);
            LightObj.intensity = LightIntensity / LightIntensity_FakeHDR * cloudy_temp;
            amountTemp = (1.0f - cloudy * 1.5f);
    
            cloudMaterial.SetFloat("_Amount", amountTemp);
            // tp24 still holds last frame's value here, because it is updated further down.
            cloudMaterial.SetFloat("_Brightness", Mathf.Clamp(cloudy_temp * LightColor_Results.Evaluate(tp24).grayscale * 3.0f, 0, 1.0f));
            cloudMaterial.SetFloat("_Speed", ThisTime);
            ThisTime += Time.deltaTime * cloudSpeed * 0.02f;
            
            cloudMaterial.SetColor("_FogColor", globalFogColor_temp);
            
            // Only 24 is subtracted, once per frame, so time must stay below 48 on entry.
            if(time>=24){
                time-=24;
            }
            
            tp24 = time / 24;
            Angle = time * 15;
            
            lightAngle = Angle; 
            if ( 12 < time){
                lightAdjustment = dayAdjustment;
            } else {
                lightAdjustment = nightAdjustment;
            }
            // Folds the yaw back by 180 degrees (12 hours) at a time. With defaults at 15:00,
            // Angle is 225 and the limit is 105, so lightAngle becomes 45; at 3:00, Angle 45 is
            // under limit 75 and stays.
            while (lightAngle > 90.0f + lightAdjustment){
                lightAngle -= 180.0f;
            }
            
            LightObj.transform.localRotation = Quaternion.Euler(15.0f, lightAngle * -0.7f, 0);
    
            Alpha = LightColor_Results.Evaluate(tp24).a;
            cloudMaterial.SetFloat("_CaveAdjustment", 1.0f);
            // Shadows scale with light alpha and the square of the cloud factor: full alpha under
            // light cloud gives 0.5.
            LightObj.shadowStrength = Alpha * 0.5f * cloudy_temp * cloudy_temp;
            LightObj.color = LightColor_Results.Evaluate(tp24) * Alpha;
            // As Alpha falls, more of LightColor's unmapped colour at 0 is added to the ambient,
            // and globalColor is blended in as in the cave branch.
            RenderSettings.ambientLight = (globalColor * globalColor.a + (AmbientLight + LightColor.Evaluate(0) * (1f-Alpha)) / LightIntensity_FakeHDR) / (1.0f + globalColor.a);
                
            if (hardShadow){
                LightObj.shadows = LightShadows.Hard;
            } else {
                LightObj.shadows = LightShadows.None;
            }
            lensFlare.enabled = true;
            // The cloud and fog term is clamped to 0..1 and multiplied by a sun-height term that
            // reaches 1 at height 20. At cloudy 0.3 with no fog the first term clamps to 1, giving
            // 0.5 at full height.
            lensFlare.brightness = 0.5f * Mathf.Clamp(2.5f - cloudy * 3.5f - (globalDensity_temp) * 5, 0, 1) * (Mathf.Clamp(Sun_transform.position.y * 0.05f, 0, 1.0f));
    
            if ( time < SunRiseStar || SunSetStar < time ){
                Star.SetActive(true);
                if ( SunSetStar < time ){
                    starMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, time - SunSetStar));
                } else {
                    starMaterial.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, SunRiseStar - time));
                }
            }else{
                Star.SetActive(false);
            }
            
            globalDensity_Colortemp = 1.0f + globalDensity * 1.5f;
            
            for (int i = 0; i < 5; i ++){
                // skyGray depends only on cloudy and globalDensity: at the default cloudy 0.3 it
                // equals globalDensity, while cloudy 0.5 adds 0.4.
                skyGray = Mathf.Clamp((1 - cloudy_temp) * 8f + globalDensity, 0, 1.0f);
                tempColor = new Color(skyColor_Results[i].Evaluate(tp24).grayscale, skyColor_Results[i].Evaluate(tp24).grayscale, skyColor_Results[i].Evaluate(tp24).grayscale, skyColor_Results[i].Evaluate(tp24).a);
                // Each colour is pulled toward its own grey by skyGray, then toward globalColor by
                // its alpha, then divided by LightIntensity_FakeHDR and raised by fog density.
                tempColor = Color.Lerp(skyColor_Results[i].Evaluate(tp24) * skyIntensity, tempColor, skyGray);
                tempColor = Color.Lerp(tempColor, globalColor, globalColor.a);
                skyMaterial.SetColor("_Color" + (i+1), tempColor  / LightIntensity_FakeHDR * globalDensity_Colortemp);
                
                if (i==0 || i==1 || i==3){
                    // Reads back the value just written to skyMaterial, so this must stay after
                    // that SetColor.
                    sky2Material.SetColor("_Color" + (i+1), Color.Lerp(skyMaterial.GetColor("_Color" + (i+1)), globalFogColor_temp, globalFogColor_temp.a));
                }
            }
            cloudMaterial.SetColor("_ShadowColor", skyMaterial.GetColor("_Color3") * 2.0f);
            
            cloudMaterial.SetFloat("_BumpStrength", Alpha * 5.0f);
            
            // A full turn per 24 hours, 15 degrees per hour, matching Angle.
            SunAndMoon.transform.localRotation = Quaternion.Euler(0, 0, Angle * -1.0f);
            
            nk_IslandRain.rainDrops = rainDrops;
            nk_IslandRain.wind = cloudSpeed;
    
            sunMaterial.SetColor("_Color", sunColor_Results.Evaluate(tp24) * globalDensity_Colortemp);
            moonMaterial.SetColor("_Color", moonColor_Results.Evaluate(tp24) * globalDensity_Colortemp);
            
            if (SunFLareChk){
                // Heat haze is twice the lens flare brightness, so it drops to 0 with the sun at
                // or below height 0 or under heavy cloud.
                nk_PostFX_FakeHDR.heatHazeVal = lensFlare.brightness * 2.0f;
                nk_PostFX_FakeHDR.heatHazeDepthShader = true;
                
                SunFLare.SetActive(true);

                // Zeroing the parent's world rotation makes the chase object's local position a
                // world-axis offset: the sun's offset from the pivot divided by 200. The temp
                // object takes that world position, and its local position in its own parent gives
                // the flare's x and y (tripled) and the z used for fading.
                SunFLareChase_transform.parent.transform.eulerAngles = Vector3.zero;
                SunFLareChase_transform.localPosition = (Sun_transform.position - SunAndMoon_transform.position) / 200.0f;
                SunFLareTemp_transform.position = SunFLareChase_transform.position;
                
                SunFLare_transform.localPosition = new Vector3(
                    SunFLareTemp_transform.localPosition.x * 3.0f,
                    SunFLareTemp_transform.localPosition.y * 3.0f,
                    1.2f);
                
                SunFLare_mesh = SunFLare.GetComponent<MeshFilter>().mesh;
                SunFLare_mesh.MarkDynamic();
                
                // A negative z fades by 1.2 per unit. A positive z fades by 0.5 per unit, with an
                // extra squared falloff past 0.7; z 0.9 gives 0.55 × 0.64 = 0.352.
                if (SunFLareTemp.transform.localPosition.z < 0){
                    SunFLare_alpha = 1 - Mathf.Abs(SunFLareTemp.transform.localPosition.z) * 1.2f;
                } else {
                    SunFLare_alpha = 1 - SunFLareTemp.transform.localPosition.z * 0.5f;
                    if (SunFLareTemp.transform.localPosition.z > 0.7f){
                        SunFLare_alpha *= Mathf.Pow(1 - (SunFLareTemp.transform.localPosition.z - 0.7f), 2);
                    }
                }
                SunFLare_alpha *= Mathf.Clamp(Sun_transform.position.y * 0.005f, 0, 1.0f) * nk_PostFX_FakeHDR.heatHazeVal;
                
                // Four vertex colours are written, so the flare mesh must have exactly four
                // vertices.
                for (int i=0; i<4; i++){
                    SunFLare_RGB[i] = new Color(1.0f, 1.0f, 1.0f, SunFLare_alpha);
                }
                SunFLare_mesh.colors = SunFLare_RGB;
            } else {
                nk_PostFX_FakeHDR.heatHazeDepthShader = false;
                SunFLare.SetActive(false);
            }
        }
    }

    //다음 맵의 랜드마크 포인트로 포지션 이동.
    public void LandMarkPos(Vector3 landMarkPos){
        landMark.transform.localPosition = landMarkPos;
    }

    void OnDestroy(){
        // These materials are instances created by reading renderer.material, so they are
        // destroyed here; the cloud texture reference is cleared before its material goes.
        Object.Destroy (starMaterial);
        Object.Destroy (moonMaterial);
        Object.Destroy (sunMaterial);
        Object.Destroy (skyMaterial);
        Object.Destroy (sky2Material);
        cloudMaterial.SetTexture("_Cloud", null);
        Object.Destroy(cloudMaterial);
        
        starMaterial = null;
        sunMaterial = null;
        moonMaterial = null;
        skyMaterial = null;
        sky2Material = null;
        cloudMaterial = null;
    }
}
