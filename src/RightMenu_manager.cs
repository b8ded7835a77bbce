/*
 * Loads the menu prefab and finds the UI root once, then returns a new active copy parented to
 * that root on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Patterns;
using PureMVC.Interfaces;

public class RightMenu_manager {

	private static GameObject menu = null;

	private static GameObject uiroot;
	public static GameObject get(){
		if (!menu) {
			menu = Resources.Load("uiprefab/Panel_MenuBackground") as GameObject;
		}
		if (!uiroot) {
			uiroot =Facade.Instance.RetrieveMediator ("UIRootMediator") .ViewComponent as GameObject;
		}

		GameObject obj = GameObject.Instantiate (menu) as GameObject;
		obj.SetActive (true);
		obj.transform.SetParent (uiroot.transform);
		// Parenting keeps the world position, so the prefab's local position and scale are
		// restored afterwards.
		obj.transform.localPosition = menu.transform.localPosition;
		obj.transform.localScale = menu.transform.localScale;

		return obj;
	}

}
