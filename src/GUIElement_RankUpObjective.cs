/*
 * Fills one objective row from an objective object; nothing here runs until Setup is called. Setup
 * stores the objective and picks one of four layouts by its runtime type, checked in order: medal,
 * starting mount, challenge, then anything else. Each layout shows or hides the medal and
 * star-count containers and the plain description label, then themes the text by completion. Setup
 * then decides between the reward-star display and the reward-icon display. Setup reads IconName
 * at once, so the objective passed in must not be null.
 */
using UnityEngine;

public class GUIElement_RankUpObjective : GUIElement_Base
{
    // objective
    public UIWidget background;
    public UISprite icon;
    public UILabel descriptionLabel;
    public GUILabelTheme descriptionNormalTheme;
    public GUILabelTheme descriptionCompleteTheme;
    public GUILabelTheme descriptionDisabledTheme;
    public UIWidget fadeWidget;
    
    // medal objective
    [Header("Medal objective")]
    public GameObject medalObjectiveContainer;
    public UISprite medalIcon;
    public UILabel medalNameLabel;
    public UILabel medalMissionNameLabel;
    public string medalMissionNameTerm = "ON_MISSION_NAME";

    // star count objective
    [Header("Star count objective")]
    public GameObject starCountObjectiveContainer;
    public UILabel starCountLabel;
    public UILabel starCountMissionLabel;
    public string starCountMissionTerm = "ON_MISSION_NAME";

    // reward star
    [Header("Reward star")]
    public GameObject starContainer;
    public UISprite starSprite;
    public UISprite starGlowSprite;
    public UISprite starBackgroundSprite;
    
    // reward
    [Header("Reward")]
    public GameObject rewardContainer;
    public UIWidget rewardIconSprite;
    public UISprite rewardIconBackgroundSprite;

    /// <summary>
    /// Set only by Setup; Objective returns null until Setup has run.
    /// </summary>
    IObjective m_objective;
    public IObjective Objective
    {
        get
        {
            return m_objective;
        }
    }
    
    public void Setup(IObjective objective)
    {
        m_objective = objective;
        // With an empty or null icon name the icon keeps whatever sprite it already had.
        if (!string.IsNullOrEmpty(m_objective.IconName))
        {
            icon.spriteName = m_objective.IconName;
        }
        
        // A medal is tested first, so if a type matched more than one check, the earlier branch
        // wins. Every branch sets both objective containers' active state, so no container is left
        // over from an earlier layout.
        if (m_objective as MissionMedal != null)
        {
            // medal objective
            medalObjectiveContainer.SetActive(true);
            starCountObjectiveContainer.SetActive(false);
            descriptionLabel.enabled = false;
            MissionMedal medal = m_objective as MissionMedal;
            
            // The main icon shows the mission's icon, replacing the one set above, and the medal's
            // own icon moves to medalIcon.
            icon.spriteName = medal.mission.iconName;
            
            medalIcon.spriteName = m_objective.IconName;
            GUIUtils.SetTerm(medalNameLabel, medal.Description);
            medalNameLabel.ApplyTheme(objective.IsComplete ? descriptionCompleteTheme : descriptionNormalTheme);
            // The mission-name line is hidden when the medal belongs to the mission in
            // Mission.Instance.
            if (Mission.Instance.name == medal.mission.name)
            {
                medalMissionNameLabel.enabled = false;
            }
            else
            {
                medalMissionNameLabel.enabled = true;
                // The term is formatted with the translated mission display name as its only
                // argument.
                GUIUtils.SetTerm(medalMissionNameLabel, medalMissionNameTerm, new object[] { GUIUtils.GetTermTranslation(medal.mission.displayName) });
            }
        }
        else if (m_objective as MissionStartingMount != null)
        {
            // star count objective
            starCountObjectiveContainer.SetActive(true);
            medalObjectiveContainer.SetActive(false);
            descriptionLabel.enabled = false;
            MissionStartingMount stars = m_objective as MissionStartingMount;
            
            // The raw count is shown as text; for example, requiredStars 3 becomes "3".
            starCountLabel.text = stars.requiredStars.ToString();
            GUIUtils.SetTerm(starCountMissionLabel, starCountMissionTerm, new object[] { GUIUtils.GetTermTranslation(stars.mission.displayName) });
            // Only the mission label gets a theme here; the count label keeps its own.
            starCountMissionLabel.ApplyTheme(objective.IsComplete ? descriptionCompleteTheme : descriptionNormalTheme);
        }
        else if (m_objective as Challenge != null)
        {
            // challenge
            Challenge challenge = m_objective as Challenge;
            medalObjectiveContainer.SetActive(false);
            starCountObjectiveContainer.SetActive(false);
            
            descriptionLabel.text = m_objective.Description;
            descriptionLabel.enabled = true;
            // Complete uses the complete theme. Otherwise HasBasicRequirements picks normal or
            // disabled, so an incomplete challenge lacking its basic requirements appears
            // disabled.
            descriptionLabel.ApplyTheme(objective.IsComplete ? descriptionCompleteTheme : 
                                        (challenge.HasBasicRequirements ? descriptionNormalTheme : descriptionDisabledTheme));
        }
        else
        {
            // other objectives
            medalObjectiveContainer.SetActive(false);
            starCountObjectiveContainer.SetActive(false);
            
            descriptionLabel.text = m_objective.Description;
            descriptionLabel.enabled = true;
            descriptionLabel.ApplyTheme(objective.IsComplete ? descriptionCompleteTheme : descriptionNormalTheme);
        }
        
        // star reward
        if (m_objective.RewardStars == 0)
        {
            starContainer.SetActive(false);

            if (m_objective.Reward)
            {
                rewardContainer.SetActive(true);
                
                // remove from star container and put in reward container
                rewardIconSprite.transform.parent = rewardContainer.transform;
                rewardIconSprite.transform.localPosition = Vector3.zero;
                rewardIconSprite.transform.localRotation = Quaternion.identity;
                rewardIconSprite.transform.localScale = Vector3.one;
                rewardIconSprite.enabled = m_objective.IsComplete;
            }
            else
            {
                rewardContainer.SetActive(false);
            }
        }
        else
        {
            rewardContainer.SetActive(false);

            // Completed objectives get the star reparented into starContainer with a reset
            // transform. Incomplete ones hide the whole star container.
            if (m_objective.IsComplete)
            {
                starSprite.gameObject.SetActive(true);
                starSprite.transform.parent = starContainer.transform;
                starSprite.transform.localPosition = Vector3.zero;
                starSprite.transform.localRotation = Quaternion.identity;
                starSprite.transform.localScale = Vector3.one;

                starSprite.enabled = true;
                starContainer.SetActive(true);
            }
            else
            {
                starContainer.SetActive(false);
            }
        }
    }
}
