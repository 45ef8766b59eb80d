// The photo screens as the scene sets them: the photo mode's touch area (rotate and pan drags, zoom) and its
// camera and video controls under their transitions; the album's touch area (the photo's drag in UI units,
// springing back, and pinch zoom), its share and delete buttons and the delete's confirmation popup.
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static void BuildPhotos(GUIScreenManager manager)
		{
			GUIScreen_GamePhoto photo = Screen<GUIScreen_GamePhoto>(manager);
			photo.touchInteraction = NewTouchArea(photo.transform, "touchInteraction", new FloatRange(0.4f, 2f), false);
			photo.touchInteraction.dragSettings.Add(NewDrag(photo.touchSettingsRotate, 90f, new FloatRange(-60f, 60f), false));
			photo.touchInteraction.dragSettings.Add(NewDrag(photo.touchSettingsPan, 1f, new FloatRange(-1f, 1f), false));
			// The camera controls and the video controls each under the transition the screen shows them with.
			GUITransition cameraControls = NewTransition("cameraControls", photo.transform);
			photo.cameraControlsTransitions = new GUITransition[] { cameraControls };
			photo.takePhotoButton = Add<GUIButton>("takePhotoButton", cameraControls.gameObject);
			photo.rotateButton = Add<GUIButton>("rotateButton", cameraControls.gameObject);
			photo.panButton = Add<GUIButton>("panButton", cameraControls.gameObject);
			photo.eyeButton = Add<GUIButton>("eyeButton", cameraControls.gameObject);
			GUITransition videoControls = NewTransition("videoControls", photo.transform);
			photo.videoControlsTransitions = new GUITransition[] { videoControls };
			photo.takeVideoButton = Add<GUIButton>("takeVideoButton", videoControls.gameObject);
			photo.videoDurationButton = Add<GUIButton>("videoDurationButton", videoControls.gameObject);
			photo.videoDurationLabel = Add<UILabel>("videoDurationLabel", photo.videoDurationButton.gameObject);
			photo.videoMicButton = Add<GUIButton>("videoMicButton", videoControls.gameObject);

			// Zoom stays under the album's stretch-sound threshold: the scene has no stretch sounds.
			GUIScreen_HubPhotos album = Screen<GUIScreen_HubPhotos>(manager);
			album.photoTouchInteraction = NewTouchArea(album.transform, "photoTouchInteraction", new FloatRange(0.5f, 3f), true);
			album.photoTouchInteraction.dragSettings.Add(NewDrag("default", UnityEngine.Screen.height, new FloatRange(-800f, 800f), true));
			// Share and delete show with the photos; the delete is confirmed in its popup.
			GUITransition buttons = NewTransition("buttons", album.transform);
			album.transitions = new GUITransition[] { buttons };
			album.shareButton = Add<GUIButton>("shareButton", buttons.gameObject);
			album.deleteButton = Add<GUIButton>("deleteButton", buttons.gameObject);
			album.deleteButton.toggleMode = GUIButton.ToggleMode.Toggle;
			album.deletePopup = NewTransition("deletePopup", album.transform);
			album.deleteConfirmButton = Add<GUIButton>("deleteConfirmButton", album.deletePopup.gameObject);
		}

		private static GUITransition NewTransition(string name, Transform parent)
		{
			GUITransition transition = Add<GUITransition>(name, parent.gameObject);
			transition.autoShow = false;
			return transition;
		}

		private static GUITouchInteraction NewTouchArea(Transform parent, string name, FloatRange zoomLimit, bool returnToDefault)
		{
			GUITouchInteraction touch = Add<GUITouchInteraction>(name, parent.gameObject);
			touch.zoom = new MomentumScalar { defaultValue = 1f, limit = zoomLimit, returnToDefault = returnToDefault };
			touch.zoomSensitivity = 4f;
			touch.allowMultiDrag = false;
			return touch;
		}

		// A drag of the whole screen height moves the value by the sensitivity.
		private static GUITouchInteraction.DragSettings NewDrag(string name, float sensitivity, FloatRange limit, bool returnToDefault)
		{
			return new GUITouchInteraction.DragSettings
			{
				name = name,
				dragX = new MomentumScalar { limit = limit, returnToDefault = returnToDefault },
				dragY = new MomentumScalar { limit = limit, returnToDefault = returnToDefault },
				dragSensitivityX = sensitivity,
				dragSensitivityY = sensitivity,
			};
		}
	}
}
