public enum NetBluetoothStatus
{
	Unsupported,
	Disabled,
	Enabled,
}
