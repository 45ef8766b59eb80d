/// <summary>
/// An asset bundle that objects refer to for what they show; BundleManager keeps it loaded while
/// anything refers to it.
/// </summary>
[System.Serializable]
public class Bundle
{
}
