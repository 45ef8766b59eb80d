/// <summary>
/// Where a tutorial page's link button leads.
/// </summary>
public enum TutorialButtonAction
{
	None,
	ShowWorldMap,
	ShowProfile,
	ShowShopBoosters,
	ShowPhotos
}
