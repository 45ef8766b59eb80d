/*
 * Runs a support-request screen through a series of panels: pick a category, write a message, wait
 * while it is submitted online, then see a success notice or a failure panel with retry. A state
 * machine ticks once per OnUpdate and calls OnStateUpdated. That callback opens the first panel,
 * polls the submission task and times the success notice, while the button handlers switch panels
 * and set states directly. An optional deep-link string stored by ShowForLink skips the category
 * choice. If it matches a category name, that category is used; otherwise it is sent as the ticket
 * id. Button handlers are subscribed in OnOpening and removed in OnClosing.
 */
using UnityEngine;
using System;

public class GUIScreen_HubSupport : GUIScreen
{
    /// <summary>
    /// name is matched against deep-link data and sent with the submission; text is the
    /// localization term shown on the list button.
    /// </summary>
    [Serializable]
    public class Category
    {
        public string name;
        public string text;
    }

    /// <summary>
    /// Only Category and Composing let the back action close the screen.
    /// </summary>
    private enum State
    {
        None,
        Category,
        Composing,
        Sending,
        Failed,
        Sent
    }

    public string titleText = "TITLE_SUPPORT";
    public string supportReplyTitleText = "SUPPORT_REPLY_TITLE";
    [Header("Category")]
    public GUITransition categoryTransition;
    public Category[] categories;
    public GUIElementList categoryList;
    [Header("Compose")]
    public GUITransition composeTransition;
    public UIInput bodyInput;
    public GameObject bodyTypePromptObject;
    public GUIButton sendButton;
    public GUIButtonTheme sendButtonEnabledTheme;
    public GUIButtonTheme sendButtonDisabledTheme;
    public GUIButton cancelButton;
    [Header("Sending")]
    public GUITransition sendingTransition;
    public float sendingMinShowDuration = 2f;
    [Header("Sent")]
    public GUITransition sentTransition;
    public float sentShowDuration = 3f;
    [Header("Failed to send")]
    public GUITransition failedTransition;
    public UILabel failedReasonLabel;
    public GUIButton failedRetryButton;
    public GUIButton failedCancelButton;

    private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();
    /// <summary>
    /// Tracks whether the body has non-whitespace text; the send handler checks it, so a
    /// disabled-themed button does nothing.
    /// </summary>
    private bool m_canSend;
    private string m_deepLinkData;
    /// <summary>
    /// Stays empty unless an unmatched deep-link value is taken as the id; it is reset to empty on
    /// closing.
    /// </summary>
    private string m_ticketId;
    /// <summary>
    /// Reset to 0 on opening, so a deep link that matches no category submits under the first
    /// category.
    /// </summary>
    private int m_categoryIndex;
    /// <summary>
    /// Kept so the Sending state can poll its status and Retry can restart the same request.
    /// </summary>
    private OnlineTask_SubmitSupportTicket m_submitSupportTicketTask;

    /// <summary>
    /// The link data is stored only if the hub transition accepts this screen; OnStateUpdated reads
    /// it on the first tick after opening.
    /// </summary>
    public void ShowForLink(string deepLinkData)
    {
        if (GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(this, "news", false, false))
        {
            m_deepLinkData = deepLinkData;
        }
    }
    /// <summary>
    /// Returns false while in None, Sending, Failed or Sent, leaving the back action unhandled
    /// there.
    /// </summary>
    public override bool OnBack()
    {
        switch (m_stateMachine.State)
        {
            case State.Category:
            case State.Composing:
                return GUIScreenManager.PopScreen();

            default:
                return false;
        }
    }
    public override void OnOpening()
    {
        base.OnOpening();

        // Returning to None makes the next update run the entry logic that chooses the category
        // list or the compose panel.
        m_stateMachine.SetState(State.None, false);

        m_categoryIndex = 0;
        //category list
        if (categoryList.ElementCount == 0)
        {
            foreach (var c in categories)
            {
                GUIElement_HubSupportCategory element = categoryList.AddElement<GUIElement_HubSupportCategory>();
                element.name = c.name;
                element.button.Clicked += OnCategoryButtonClicked;
                GUIUtils.SetTerm(element.nameLabel, c.text);
            }
            categoryList.UpdateElementPositions();
        }

        //compose
        bodyInput.value = String.Empty;
        bodyTypePromptObject.SetActive(true);
        sendButton.Theme = sendButtonDisabledTheme;
        m_canSend = false;
        sendButton.Clicked += OnSendButtonClicked;
        cancelButton.Clicked += OnCancelButtonClicked;

        //failed
        failedCancelButton.Clicked += OnFailedCancelButtonClicked;
        failedRetryButton.Clicked += OnFailedRetryButtonClicked;
    }
    public override void OnClosing()
    {
        base.OnClosing();

        GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();

        m_submitSupportTicketTask = null;
        m_deepLinkData = null;
        m_ticketId = String.Empty;

        //compose
        sendButton.Clicked -= OnSendButtonClicked;
        cancelButton.Clicked -= OnCancelButtonClicked;

        //failed
        failedCancelButton.Clicked -= OnFailedCancelButtonClicked;
        failedRetryButton.Clicked -= OnFailedRetryButtonClicked;
    }
    public override void OnUpdate()
    {
        base.OnUpdate();

        m_stateMachine.UpdateState();
    }

    public void OnBodyChanged()
    {
        // Whitespace-only input counts as empty and is cleared, so "   " becomes "" and the prompt
        // reappears.
        if (bodyInput.value.Trim() == String.Empty)
        {
            bodyInput.value = String.Empty;
            bodyTypePromptObject.SetActive(true);
            sendButton.Theme = sendButtonDisabledTheme;
            m_canSend = false;
        }
        else
        {
            bodyTypePromptObject.SetActive(false);
            sendButton.Theme = sendButtonEnabledTheme;
            m_canSend = true;
        }
    }

    private void OnCategoryButtonClicked(GUIButton button)
    {
        // A negative index is clamped to 0, so an unmatched button falls back to the first
        // category.
        m_categoryIndex = Mathf.Max(0, categoryList.FindElementIndex<GUIElement_HubSupportCategory>(c => (c.button == button)));

        categoryTransition.Hide();
        composeTransition.Show();
        GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
        m_stateMachine.SetState(State.Composing, false);
    }
    private void OnSendButtonClicked(GUIButton button)
    {
        if (!m_canSend)
        {
            return;
        }

        composeTransition.Hide();
        sendingTransition.Show();
        m_stateMachine.SetState(State.Sending, false);

        // The request carries the ticket id (empty unless set by a deep link), the category name
        // and the untrimmed body text.
        m_submitSupportTicketTask = new OnlineTask_SubmitSupportTicket(m_ticketId, categories[m_categoryIndex].name, bodyInput.value);
        OnlineManager.Instance.AddTask(m_submitSupportTicketTask, OnSubmitSupportTicketTaskFinished);
    }
    private void OnCancelButtonClicked(GUIButton button)
    {
        if (m_stateMachine.State == State.Composing)
        {
            GUIScreenManager.PopScreen();
        }
    }
    private void OnFailedRetryButtonClicked(GUIButton button)
    {
        if (m_stateMachine.State == State.Failed)
        {
            // The existing task is restarted and queued again, so the retry resends the same id,
            // category and body.
            failedTransition.SnapHide();
            sendingTransition.Show();
            m_stateMachine.SetState(State.Sending, false);
            m_submitSupportTicketTask.Restart();
            OnlineManager.Instance.AddTask(m_submitSupportTicketTask, OnSubmitSupportTicketTaskFinished);
        }
    }
    private void OnFailedCancelButtonClicked(GUIButton button)
    {
        if (m_stateMachine.State == State.Failed)
        {
            GUIScreenManager.PopScreen();
        }
    }
    private void OnSubmitSupportTicketTaskFinished(OnlineTask task)
    {
    }
    private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
    {
        switch (state)
        {
            case State.None:
                if (String.IsNullOrEmpty(m_deepLinkData))
                {
                    categoryTransition.Show();
                    GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);
                    GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();
                    m_stateMachine.SetState(State.Category, false);
                }
                else
                {
                    // Exact, case-sensitive comparison against each category name; the first match
                    // wins.
                    bool isKnownCategory = false;
                    for (int i = 0; i < categories.Length; ++i)
                    {
                        if (m_deepLinkData == categories[i].name)
                        {
                            m_categoryIndex = i;
                            isKnownCategory = true;
                            break;
                        }
                    }
                    if (!isKnownCategory)
                    {
                        // An unmatched link value becomes the id, and the category stays at index
                        // 0.
                        m_ticketId = m_deepLinkData;
                    }

                    composeTransition.Show();
                    m_stateMachine.SetState(State.Composing, false);
                }
                break;

            case State.Sending:
                // The result is checked only after sendingMinShowDuration real seconds, so with
                // the default of 2 the sending panel stays up for at least two seconds. While the
                // task is still running, the state keeps waiting on later ticks.
                if (stateRealTime >= sendingMinShowDuration)
                {
                    if (m_submitSupportTicketTask.Status == OnlineTaskStatus.Finished)
                    {
                        sendingTransition.SnapHide();
                        if (m_submitSupportTicketTask.LastResult == OnlineClient.Result.OK)
                        {
                            sentTransition.Show();
                            m_stateMachine.SetState(State.Sent, false);
                            OnlineManager.Instance.LoadNews(true);
                        }
                        else
                        {
                            failedTransition.Show();
                            // The failure reason is the translated display message for the task's
                            // last result code.
                            failedReasonLabel.text = GUIUtils.GetTermTranslation(OnlineClient.GetDisplayErrorMessage(m_submitSupportTicketTask.LastResult));
                            m_stateMachine.SetState(State.Failed, false);
                        }
                    }
                }
                break;

            case State.Sent:
                // With the default of 3, the success notice stays for three real seconds before
                // the screen closes.
                if (stateRealTime >= sentShowDuration)
                {
                    GUIScreenManager.PopScreen();
                }
                break;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Subscribed once for the object's lifetime rather than per opening, so repeated openings
        // never stack this callback.
        m_stateMachine.StateUpdated += OnStateUpdated;
    }
}
