/*
 * Wraps iTween calls behind typed methods. Each tween method builds an iTween hashtable holding
 * the target value and "time". It then merges in the optional Options and OnComplete values
 * through the two Pack helpers and hands the table to the matching iTween function. Both camera
 * fades use one shared static overlay object, which CameraFadeAdd must create first. FadeTo and
 * FadeFrom take no completion callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

namespace Pritaza {

	public static class Tween {

		// camera fading over everything
		static GameObject cameraFade;

		/// <summary>
		/// 指定した位置へ移動。
		/// </summary>
		/// <param name="obj">GameObject.</param>
		/// <param name="position">Position.</param>
		/// <param name="time">Time(秒).</param>
		/// <param name="options">Options.</param>
		/// <param name="on_complete">On complete.</param>
		public static void MoveTo (GameObject obj, Vector3 position, float time, Options options = null, OnComplete on_complete = null ) {

			Hashtable hash = iTween.Hash ( "position", position,
											"time", time );

			// Options are packed before the callback values, and the two helpers add different
			// keys. When options.speed is positive, the "time" entry added above is removed here.
			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );

			iTween.MoveTo ( obj, hash );
		}

		/// <summary>
		/// 指定した位置から元の位置へ移動
		/// </summary>
		public static void MoveFrom (GameObject obj, Vector3 position, float time, Options options = null, OnComplete on_complete = null) {

			Hashtable hash = iTween.Hash ( "position", position,
				"time", time );

			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );

			iTween.MoveFrom ( obj, hash );
		}

		/// <summary>
		/// スケール変更
		/// </summary>
		public static void ScaleTo (GameObject obj, Vector3 scale, float time, Options options = null, OnComplete on_complete = null) {

			Hashtable hash = iTween.Hash ( "scale", scale,
				"time", time );

			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );
			iTween.ScaleTo ( obj, hash );
		}

		/// <summary>
		/// 指定したスケールから元のスケールへ変更
		/// </summary>
		public static void ScaleFrom (GameObject obj, Vector3 scale, float time, Options options = null, OnComplete on_complete = null) {

			Hashtable hash = iTween.Hash ( "scale", scale,
				"time", time );

			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );
			iTween.ScaleFrom ( obj, hash );
		}

		/// <summary>
		/// フェードインアウト
		/// </summary>
		public static void FadeTo (GameObject obj, float alpha, float time, Options options = null) {

			Hashtable hash = iTween.Hash ( "alpha", alpha,
				"time", time );

			PackOptionValues ( ref hash, options );

			iTween.FadeTo ( obj, hash );
		}

		/// <summary>
		/// 指定したアルファから元のアルファへフェード
		/// </summary>
		public static void FadeFrom (GameObject obj, float alpha, float time, Options options = null) {

			Hashtable hash = iTween.Hash ( "alpha", alpha,
				"time", time );

			PackOptionValues ( ref hash, options ); 

			iTween.FadeFrom ( obj, hash );
		}

		/// <summary>
		/// スクリーン全体をフェードインアウト(気持ち画面が暗くなる感じです)
		/// </summary>
		public static void CameraFadeTo (float amount, float time, Options options = null, OnComplete on_complete = null) {

			// If CameraFadeAdd has not run yet, this returns quietly, so no fade happens and the
			// on_complete callback never fires.
			if ( cameraFade == null ) { return; }

			Hashtable hash = iTween.Hash ( "amount", amount,
				"time", time );

			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );

			iTween.FadeTo ( cameraFade, hash );
		}

		/// <summary>
		/// スクリーン全体を指定した量から元の状態へフェード
		/// </summary>
		public static void CameraFadeFrom (float amount, float time, Options options = null, OnComplete on_complete = null) {

			if ( cameraFade == null ) { return; }

			Hashtable hash = iTween.Hash ( "amount", amount,
				"time", time );

			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );

			iTween.FadeFrom ( cameraFade, hash );
		}

		/// <summary>
		/// AudioSource の Volume と Pitch を変更できます。
		/// </summary>
		public static void AudioTo (GameObject obj, float volume, float pitch, float time, Options options = null, OnComplete on_complete = null) {

			Hashtable hash = iTween.Hash ( "volume", volume,
				"pitch", pitch,
				"time", time );
			
			PackOptionValues ( ref hash, options );
			PackOnCompleteValues ( ref hash, on_complete );

			iTween.AudioTo ( obj, hash );
		}

		/// <summary>
		/// スクリーン全体をカバーする Image をつくる
		/// </summary>
		public static void CameraFadeAdd (Texture2D texture, int depth) {
			
			// Later calls are ignored, so the texture and depth from the first call stay in use.
			// If the overlay object has been destroyed, Unity's null comparison reports it as null
			// and a new overlay is built.
			if ( cameraFade != null ) { return; }

			cameraFade = new GameObject ( "iTween Camera Fade" );

			// The depth argument only sets the z coordinate of the position; x and y are fixed at
			// 0.5.
			cameraFade.transform.position = new Vector3 ( 0.5f, 0.5f, depth );

			cameraFade.AddComponent<RawImage> ();
			cameraFade.GetComponent<RawImage> ().texture = texture;
			// Alpha starts at 0, so the grey overlay is invisible until a camera fade raises it.
			cameraFade.GetComponent<RawImage> ().color = new Color ( 0.5f, 0.5f, 0.5f, 0f );
		}

		/// <summary>
		/// PunchScale
		/// </summary>
		public static void PunchScale (GameObject obj, Vector3 amount, float time) {
			iTween.PunchScale ( obj, amount, time );
		}

		private static void PackOptionValues (ref Hashtable hash, Options options) {

			// With null options, neither "easetype" nor "delay" is added, so iTween's own defaults
			// apply instead of the easeOutExpo default below.
			if ( options == null) { return; }

			// ぬるほど、つるピカ、デフォルトイージングを設定しています
			float options_delay = 0f;
			string options_type = "easeOutExpo";

			// A zero or negative delay is sent as 0.
			if ( options.delay > 0f ) {
				options_delay = options.delay;
			}

			// A null or empty ease_type falls back to easeOutExpo.
			if ( !String.IsNullOrEmpty ( options.ease_type ) ) { 
				options_type = options.ease_type;
			}

			hash.Add ( "easetype", options_type );
			hash.Add ( "delay", options_delay );

			if ( !String.IsNullOrEmpty ( options.onupdate ) ) { 
				hash.Add ( "onupdate", options.onupdate );
			}

			if ( options.path != null ) { 
				hash.Add ( "path", options.path );
			}

			// Speed replaces duration. For example, MoveTo(obj, p, 3f, new Options { speed = 2f })
			// removes "time" and adds "speed" 2, so the 3 seconds is ignored. A speed of 0 or less
			// keeps "time".
			if ( options.speed > 0 ) { 
				hash.Remove ( "time" );
				hash.Add ( "speed", options.speed );
			}
		}

		private static void PackOnCompleteValues (ref Hashtable hash, OnComplete on_complete) {

			// Each field is added only when it is non-null, so callback_params or target can be
			// sent even without a callback name.
			if ( on_complete == null ) { return; }

			if ( on_complete.callback != null ) {
				hash.Add ( "oncomplete", on_complete.callback ); 
			}

			if ( on_complete.callback_params != null ) {
				hash.Add ( "oncompleteparams", on_complete.callback_params ); 
			}

			if ( on_complete.target != null ) {
				hash.Add ( "oncompletetarget", on_complete.target ); 
			}
		}


		// Options
		public class Options {

			/// <summary>
			/// Read only by PackOptionValues. A null or empty value means easeOutExpo whenever
			/// Options is passed at all.
			/// </summary>
			public string ease_type { get; set; }
			public float delay { get; set; }
			/// <summary>
			/// Sent unchanged as iTween's "onupdate" entry, and only when it is not empty.
			/// </summary>
			public string onupdate { get; set; }
			/// <summary>
			/// Added as "path" only when non-null.
			/// </summary>
			public Vector3[] path { get; set; }
			public float speed { get; set; }

		}

		// OnComplete
		public class OnComplete {
			
			/// <summary>
			/// Sent as "oncomplete"; the target object and parameters below go in as
			/// "oncompletetarget" and "oncompleteparams".
			/// </summary>
			public string callback { get; set; }
			public Hashtable callback_params { get; set; }
			public GameObject target { get; set; }
			
		}

	}
}
