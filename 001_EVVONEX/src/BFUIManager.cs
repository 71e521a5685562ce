using UnityEngine;

namespace BF.NGUI
{
	/// <summary>The UI's cameras: the default one is the GUI manager's render camera, else the main camera.</summary>
	public class BFUIManager
	{
		public static readonly BFUIManager Instance = new BFUIManager();

		public Camera defaultCamera
		{
			get
			{
				var camera = dfGUIManager.Default.RenderCamera;
				return camera != null ? camera : Camera.main;
			}
		}
	}
}
