/*
 * Shows a dialog built from a prefab with one or two buttons and reports the choice through a
 * callback. The static ShowNativeDialog methods create the dialog, set IsShowing, and call the
 * matching Init, and OnDestroy clears IsShowing.
 */
using UnityEngine;
using TaldaRio;
using UnityEngine.UI;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.Extensions;
using System;

namespace TaldaRio.UI.Native {
	public class NativeDialog : MonoBehaviour {

		private Canvas canvas;
		
		public UnityEngine.UI.Button buttonOk;
		public UnityEngine.UI.Button buttonCancel;

		public Text title;
		public Text content;
		
		public Text acceptText;
		public Text cancelText;

		/// <summary>
		/// One flag is shared by all dialogs and is cleared whenever any dialog is destroyed.
		/// </summary>
		public static bool IsShowing { get; private set; }
		
		private void Awake() {
			canvas = GetComponent<Canvas>();
			// Points the canvas at the main camera so the dialog renders through it.
			canvas.worldCamera = Camera.main;
		}
		
		void Init(string _title, string _content, Action callback){
			this.MakePersistent();

			// The one-button form hides Cancel, and OK runs the callback and always closes the
			// dialog.
			buttonCancel.gameObject.SetActive(false);

			buttonOk.onClick.AddListener(delegate { 
				callback.SafeInvoke();
				Utils.Destroy(gameObject); 
			});

			title.text = _title;
			content.text = _content;
			acceptText.text = LocalizationHelper.GetLocale("System.Buttons.Accept");
		}

		void Init (string _title, string _content, Action<bool> callback, string _acceptText, string _cancelText, bool _closeOnResult){
			this.MakePersistent();

			buttonCancel.gameObject.SetActive(true);

			// OK passes true and closes only when _closeOnResult is set, while Cancel passes false
			// and always closes.
			buttonOk.onClick.AddListener(delegate { 
				callback.SafeInvoke(true);
				if (_closeOnResult){
					Utils.Destroy(gameObject); 
				}
			});
			
			buttonCancel.onClick.AddListener(delegate { 
				callback.SafeInvoke(false);
				Utils.Destroy(gameObject); 
			});
			
			// A button whose text IsValid rejects is hidden, so that choice cannot be made.
			if (!_cancelText.IsValid()){
				buttonCancel.gameObject.SetActive(false);
			}else{
				cancelText.text = _cancelText;
			}

			if (!_acceptText.IsValid()){
				buttonOk.gameObject.SetActive(false);
			}else{
				acceptText.text = _acceptText;
			}

			title.text = _title;
			content.text = _content;
		}
		
		public static void ShowNativeDialog(string title, string content, Action callback){
			NativeDialog dialog = (Instantiate(Redirector.LoadResource("Prefabs/NativeDialog")) as GameObject).GetComponent<NativeDialog>();
			IsShowing = true;
			dialog.Init(title, content, callback);
		}
		
		public static void ShowNativeDialog(string title, string content, Action<bool> callback, string acceptText = "", string cancelText = "", bool closeOnResult = false){
			NativeDialog dialog = (Instantiate(Redirector.LoadResource("Prefabs/NativeDialog")) as GameObject).GetComponent<NativeDialog>();
			IsShowing = true;
			dialog.Init(title, content, callback, acceptText, cancelText, closeOnResult);
		}
		
		void OnDestroy(){
			IsShowing = false;
		}
		
	} 

}
