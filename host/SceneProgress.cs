// The rank and tutorial screens' scene settings beyond blank widgets.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static void FinishRankAndTutorials(GameObject gui)
		{
			// The rank screen fades each next objective through the widget at the element's root.
			gui.GetComponentInChildren<GUIScreen_Rank>(true).objectiveList.elementPrefab.AddComponent<UIWidget>();

			// The tutorial page is dragged in UI units (a screen height is the UI root's height), springs back when
			// let go, and is shown at its full size.
			GUIScreen_Tutorials tutorials = gui.GetComponentInChildren<GUIScreen_Tutorials>(true);
			GUITouchInteraction page = tutorials.pageTouchInteraction;
			float uiHeight = gui.GetComponent<UIRoot>().activeHeight;
			page.dragSettings = new List<GUITouchInteraction.DragSettings> { new GUITouchInteraction.DragSettings
			{
				name = "page",
				dragX = new MomentumScalar { returnToDefault = true },
				dragY = new MomentumScalar { returnToDefault = true },
				dragSensitivityX = uiHeight,
				dragSensitivityY = uiHeight,
			} };
			page.zoom.defaultValue = 1f;

			// The costume and equipment choices can be tapped only while they are shown.
			tutorials.maleButton.transform.SetParent(tutorials.chooseCostumeTransition.transform, false);
			tutorials.femaleButton.transform.SetParent(tutorials.chooseCostumeTransition.transform, false);
			tutorials.skisButton.transform.SetParent(tutorials.chooseEquipmentTransition.transform, false);
			tutorials.snowboardButton.transform.SetParent(tutorials.chooseEquipmentTransition.transform, false);
		}
	}
}
