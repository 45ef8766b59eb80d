/// <summary>
/// Bluetooth support status; Unsupported is the only value.
/// </summary>
public enum NetBluetoothStatus
{
	Unsupported,
}
