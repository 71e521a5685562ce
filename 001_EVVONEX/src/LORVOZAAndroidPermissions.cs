using UnityEngine;
using System;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

public class LORVOZAAndroidPermissions {
	
	public LORVOZAAndroidPermissions() {
	}
	#if UNITY_ANDROID
	private static System.Action cms=null;
	#endif
	public static void RequestAndroidPermissions(Action onGranted = null, Action onDenied = null) {

		#if UNITY_ANDROID
		        
		//ask for some permissions first
		BFNativeAppUtility.Show2ButtonNativeAlert(null, BuiltInStrings.Instance.PELLARA_ACCOUNT_PERMISSIONS,
			BuiltInStrings.Instance.BUTTON_OK,()=>{
			UnityAndroidPermission.AndroidPermission[] requestedPermissions={UnityAndroidPermission.AndroidPermission.ACCESS_FINE_LOCATION,UnityAndroidPermission.AndroidPermission.ACCESS_NETWORK_STATE};
			UnityAndroidPermission.UniAndroidPermission.RequestPermission(requestedPermissions,
				(UnityAndroidPermission.AndroidPermission[] permissions) => {
					if(onGranted!= null) {
						onGranted();
					}
				}
				, ((UnityAndroidPermission.AndroidPermission[] permissions) => {
					RavePermissionsDenied(onDenied);
				})
			);
		}, BuiltInStrings.Instance.NOT_RIGHT_NOW, ()=>{
			if(onDenied!= null) {
				onDenied();
			}
		});
		
		#endif

	}

	public static void RavePermissionsDenied(Action callback = null) {
		#if UNITY_ANDROID
		BFNativeAppUtility.Show2ButtonNativeAlert(null, BuiltInStrings.Instance.PELLARA_ACCOUNT_DENIED_PERMISSIONS_MSG, 
			BuiltInStrings.Instance.LEARN_MORE, delegate() {
			try{
				AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
				string package = currentActivity.Call<string>("getPackageName");
				
				AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
				AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("fromParts", "package", package, null);
				
				AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent", ("android.settings.APPLICATION_DETAILS_SETTINGS"), uriObject);
				intentObject.Call<AndroidJavaObject> ("addCategory", ("android.intent.category.DEFAULT"));
				intentObject.Call<AndroidJavaObject> ("setFlags", 0x10000000);
				currentActivity.Call ("startActivity", intentObject);
			}catch(Exception exception) {
				Debug.LogException(exception);
			}
			if(callback!=null)
				callback();

		}, BuiltInStrings.Instance.BUTTON_OK, delegate() {
			if(callback!=null)
				callback();
		});
			
		#endif
	}
}
