public enum NetMessageRecipient
{
	/// <summary>
	/// Who a sent message is addressed to; All is the only value.
	/// </summary>
	All,
}
