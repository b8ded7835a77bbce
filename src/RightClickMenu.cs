/*
 * Builds a right-click popup from a prefab. InitMenu gets a fresh instance and wires a background
 * click to close it. AddItem fills the template button or clones it and redoes the layout, and
 * ShowMenu moves the panel to the pointer. InitMenu must come first, and every item click runs its
 * action and then destroys the whole menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RightClickMenu : MonoBehaviour {
	GameObject Panel_MenuBackground;
	GameObject Panel_rightClickMenu;
	
	// itemNum表示Button数量
	private int itemNum;
	// Panel的宽度(自定义),Panel的高度(随着Button增加一直增加)
	private float Panel_rightClickMenu_width, Panel_rightClickMenu_height, button_height;
	
	// Button在Panel中所占的百分比
	private float button_height_anchor;
	
		
	// 初始化菜单、增加菜单项、显示菜单、菜单自适应
	public void InitMenu () {
		// 得到Prefab对象
		Panel_MenuBackground = RightMenu_manager.get();
		// The prefab's first child is the panel that holds the buttons.
		Panel_rightClickMenu = Panel_MenuBackground.transform.GetChild (0).gameObject;
		
		// 添加事件,点击背景,菜单隐藏
		EventListener.Get (Panel_MenuBackground).onClick = delegate(UnityEngine.EventSystems.PointerEventData e) {
			DestroyMenu();
		};

		itemNum = 0;
		Panel_rightClickMenu_width = 100;
		button_height = 28;
	}
	public void ShowMenu (Vector2 mouseVector) {
		Panel_rightClickMenu.transform.position = mouseVector;
		Panel_MenuBackground.SetActive (true);
	}
		
		
	/* 菜单里添加菜单项
	在这个函数实现了菜单添加菜单项的功能
	菜单采用的是"改造"的方式:菜单预先放置了一个Button,每次调用当前函数相当于增加一个相同的Button且进行相应的布局
	布局指的是菜单的高度要有变化以适应Button增加后的情形,同时每个Button也有变化 */
	public void AddItem (string str, Action action) {
		if (itemNum == 0) {
			Panel_rightClickMenu.GetComponentsInChildren<Text> () [0].text = str;
			EventListener.Get (Panel_rightClickMenu.GetComponentsInChildren <Button> () [0].gameObject).onClick = delegate(UnityEngine.EventSystems.PointerEventData e) {
				action ();
				DestroyMenu();
			};

		} else {
			// Later items clone the first button and join its parent, so the layout finds them in
			// GetComponentsInChildren order.
			Button b = Panel_rightClickMenu.GetComponentsInChildren<Button> () [0];
			Button newButton = Instantiate (b);

			newButton.transform.parent = b.transform.parent;
			newButton.name = "Button" + itemNum;
			newButton.GetComponentsInChildren<Text> () [0].text = str;

			EventListener.Get (newButton.gameObject).onClick = delegate(UnityEngine.EventSystems.PointerEventData e) {
				action ();
				DestroyMenu();
			};
		}
		itemNum ++;
		AdjustButtonLayout ();
	}

		
	/// <summary>
	/// Height grows by 28 per item, and each button takes an equal band of anchors from the top.
	/// Example: three items give height 84 and bands 0.67–1, 0.33–0.67 and 0–0.33.
	/// </summary>
	private void AdjustButtonLayout () {
		// 根据item的数量调节菜单的高度
		Panel_rightClickMenu_height = (float) itemNum * button_height;
		button_height_anchor = 1.0f / (float)itemNum;

		Panel_rightClickMenu.GetComponent <RectTransform> ().sizeDelta = new Vector2 (Panel_rightClickMenu_width, Panel_rightClickMenu_height);
		
		// 设置每个Button所占的百分比
		float flag = 1.0f;
		for (int i = 0; i < itemNum; i ++) {
			Panel_rightClickMenu.GetComponentsInChildren <Button> () [i].GetComponent <RectTransform> ().anchorMin = new Vector2 (0.0f, flag - button_height_anchor);
			Panel_rightClickMenu.GetComponentsInChildren <Button> () [i].GetComponent <RectTransform> ().anchorMax = new Vector2 (1.0f, flag);
			flag -= button_height_anchor;
		}
	}


	//点击右键菜单的响应
	private void DestroyMenu(){
		// Destroys the background and its children; the menu needs InitMenu again before reuse.
		Destroy (Panel_MenuBackground);		
	}
	
}
