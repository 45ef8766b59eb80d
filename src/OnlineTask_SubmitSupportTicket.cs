using System.Collections;

/// <summary>
/// Sends a support ticket; an empty ticket id asks the server for a new ticket, otherwise the
/// message is added to that ticket.
/// </summary>
public class OnlineTask_SubmitSupportTicket : OnlineTask
{
	private string m_ticketId;
	private string m_category;
	private string m_body;

	public OnlineTask_SubmitSupportTicket(string ticketId, string category, string body)
	{
		m_ticketId = ticketId;
		m_category = category;
		m_body = body;
	}

	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["ticket_id"] = m_ticketId ?? string.Empty;
		body["category"] = m_category;
		body["body"] = m_body;
		SendRequest("/support/ticket", body);
	}
}
