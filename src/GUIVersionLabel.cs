/*
 * Fills a label term with the app version and adds the build number in brackets unless it is zero,
 * e.g. 1.2 (45).
 */
using UnityEngine;

public class GUIVersionLabel : MonoBehaviour {
	
	public UILabel label;
	public string text = "VERSION";
	
	void OnEnable() {
		string version = AppInfo.Version;
		int build = AppInfo.VersionCode;
		
		if (build != 0) {
			version = string.Format("{0} ({1})", version, build);
		}
		
		GUIUtils.SetTerm(label, text, version);
	}
}
