/*
 * Captures a camera's view into a texture: Shoot only records the camera, target format and screen
 * rectangle, and the capture itself happens in the next LateUpdate. The camera renders into a
 * temporary render texture, the full screen is read back, and only the recorded rectangle is
 * copied into Texture. After one capture the component clears its request and disables itself, so
 * LateUpdate won't run again until enabled is set back to true.
 */
using UnityEngine;

namespace Mivorio
{
	public class ScreenCapturer : MonoBehaviour
	{
		public Texture2D Texture { get; private set; }

		bool _isShoot;
		TextureFormat _format;
		Rect _rect;
		Camera _camera;

		public void Shoot(Camera camera, RectTransform transform, TextureFormat format)
		{
			_camera = camera;
			_isShoot = true;
			_format = format;
			// With no RectTransform the whole screen is captured; e.g. a 1080x1920 screen gives
			// Rect(0, 0, 1080, 1920).
			if (transform != null)
				_rect = RectTransformToScreenSpace(camera, transform);
			else
				_rect = new Rect(0f, 0f, Screen.width, Screen.height);
		}

		public static Rect RectTransformToScreenSpace(Camera camera, RectTransform transform)
		{
			Vector3[] corners = new Vector3[4];
			transform.GetWorldCorners(corners);
			// GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2,
			// so these give the minimum and maximum; e.g. screen points (100,200) and (300,500)
			// give Rect(100, 200, 200, 300).
			Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
			Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		void LateUpdate()
		{
			if (_isShoot)
			{
				Debug.LogFormat("LateUpdate sw={0} sh={1} l={2} r={3} t={4} b={5}", Screen.width, Screen.height, _rect.xMin, _rect.xMax, _rect.yMin, _rect.yMax);
				
				// Texture2D의 포멧이 RF32면 흰화면만 캡쳐되므로 ARGB32 선택
				Texture2D viewportTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);

				// 알파 0으로 카메라 렌더 및 픽셀 읽기
				RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
				// The camera's target, clear flags and background are saved so they can be
				// restored after the off-screen render; otherwise the camera would keep drawing
				// into the released temporary texture.
				RenderTexture oldRt = _camera.targetTexture;
				CameraClearFlags oldFlags = _camera.clearFlags;
				Color oldColor = _camera.backgroundColor;
				{
					_camera.clearFlags = CameraClearFlags.Color;
					_camera.backgroundColor = new Color(255, 255, 255, 0);
					_camera.targetTexture = rt;
					_camera.Render();
					// ReadPixels reads from RenderTexture.active, so the temporary texture has to
					// be made active before the read.
					RenderTexture.active = rt;
					viewportTexture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
					viewportTexture.Apply();
				}
				_camera.clearFlags = oldFlags;
				_camera.backgroundColor = oldColor;
				_camera.targetTexture = oldRt;
				// Active is reset before release so the released buffer is not left as the read
				// source.
				RenderTexture.active = null;
				RenderTexture.ReleaseTemporary(rt);

				// 뷰포트에서 트랜스폼이 표시된 부분만 잘라서 저장
				Texture2D texture = new Texture2D((int)_rect.width, (int)_rect.height, _format, false);
				// Copies the recorded region from mip 0 of the full-screen texture to the
				// destination's origin; the float rect is truncated, e.g. xMin 100.7 becomes 100.
				Graphics.CopyTexture(viewportTexture, 0, 0, (int)_rect.xMin, (int)_rect.yMin, (int)_rect.width, (int)_rect.height, texture, 0, 0, 0, 0);
				texture.Apply();
				Destroy(viewportTexture);
				Texture = texture;

				// Clearing the request and disabling the component makes each Shoot produce a
				// single capture.
				_camera = null;
				_isShoot = false;
				enabled = false;
			}
		}
	}
}
