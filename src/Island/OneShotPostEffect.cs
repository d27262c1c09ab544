/*
 * Produces a single blurred copy of a camera's image. Apply attaches this component with a target
 * texture. On the next OnRenderImage it blurs the frame into the target and clears it. The frame
 * still passes to the screen unchanged. Update then removes the component, so each call to Apply
 * yields one capture.
 */
using UnityEngine;

namespace Island {
	[RequireComponent (typeof(Camera))]
	public class OneShotPostEffect : MonoBehaviour {
		protected RenderTexture target = null;
		protected bool rendered = false;

		public static void Apply(Camera cam, RenderTexture target){
			OneShotPostEffect script = cam.gameObject.AddComponent<OneShotPostEffect>();
			script.SetRenderTexture(target);
		}

		private void SetRenderTexture(RenderTexture target){
			this.target = target;
		}

		private void OnRenderImage(RenderTexture source, RenderTexture destination){
			if (target != null) {
				Blur (source, target);
				// Clearing target limits the blur to one frame, and rendered tells Update to
				// remove the component.
				target = null;
                rendered = true;
			}
			// The screen output always receives the unblurred frame.
			Graphics.Blit(source, destination);
        }

        void Blur(RenderTexture source, RenderTexture destination) {
            Material material = null;
            var name = SystemInfo.graphicsDeviceName.ToLower();
            // Devices whose name contains both "adreno" and "320" get the Unlit/Transparent
            // Colored shader instead of the blur shader.
            if(name.Contains("adreno") && name.Contains("320")) {
                material = new Material(Shader.Find("Unlit/Transparent Colored"));
            }else {
                material = new Material(Shader.Find("Hidden/FastBlurCustom"));
            }
            var blurSpread = 0.5f;
            // With blurSpread at 0.5 the offsets start at (3.75, -3.75).
            material.SetVector("_Parameter", new Vector4(blurSpread * 7.5f, -7.5f * blurSpread, 0.0f, 0.0f));

			source.filterMode = FilterMode.Bilinear;

			int roopCount = 3;
			// Work happens at half size, so 1920x1080 becomes 960x540.
			int renderWidth = source.width >> 1;
			int renderHeight = source.height >> 1;
			
			// downsample
			RenderTexture render = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
			render.filterMode = FilterMode.Bilinear;
			
			Graphics.Blit(source, render, material, 0);
			
			var threadshold = 0;
			
			// Each of the three iterations runs passes 1 and 2, and the offset grows by i each
			// time: 3.75, 4.75, then 5.75.
			for(int i = 0; i < roopCount; i++){
				float iteration = i * 1.0f;
				
				material.SetVector("_Parameter", new Vector4(blurSpread * 7.5f + iteration, -7.5f * blurSpread - iteration, 0.0f, 0.0f));
				
				RenderTexture render2 = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
				render2.filterMode = FilterMode.Bilinear;
				Graphics.Blit(render, render2, material, 1 + threadshold);		
				// Each temporary is released as soon as it has been read, so at most two are held
				// at once.
				RenderTexture.ReleaseTemporary(render);
				render = render2;
				
				render2 = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
				render2.filterMode = FilterMode.Bilinear;
				Graphics.Blit(render, render2, material, 2 + threadshold);		
				RenderTexture.ReleaseTemporary(render);
				render = render2;
			}
			
			Graphics.Blit(render, destination);		
			RenderTexture.ReleaseTemporary(render);
			// The material is created fresh on every call, so it is destroyed here to avoid
			// leaking one per capture.
			Object.DestroyImmediate(material);		
		}

		private void Update(){
			if (rendered) {
                // Destroying in Update, after rendering, removes the component once its single
                // capture is done.
                Destroy(this);
			}
		}
	}
}
