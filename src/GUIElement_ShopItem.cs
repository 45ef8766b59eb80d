/*
 * Drives one shop list entry bound to an Item. Setting Item resets the equipped and selected
 * state, fills the icon and name, and refreshes the look. It also decides whether the new and
 * discounted badges show. IsEquipped, IsSelected and UpdateAfterPurchase all go through
 * UpdateColourAndLayout, which reads the bound item, so Item must be set first. Selecting a new
 * item clears its IsNew flag and shrinks the new badge away with a tween.
 */
using UnityEngine;
using Ext;

public class GUIElement_ShopItem : GUIElement_Base
{
    public UISprite iconSprite;
    public UILabel nameLabel;
    public GUIButton button;
    public GUIButtonTheme unlockedButtonTheme;
    public GUIButtonTheme equippedButtonTheme;
    public GUIButtonTheme lockedButtonTheme;
    public UIWidget lockedWidget;
    public UIWidget equippedWidget;
    public UIDragScrollView dragScrollView;
    public GameObject newObject;
    public GameObject discountedObject;

    private Item m_item;
    public Item Item
    {
        get
        {
            return m_item;
        }
        set
        {
            m_item = value;
            // These are reset so equipped or selected state from a previously bound item is not
            // carried over.
            m_isEquipped = false;
            m_isSelected = false;
            button.IsSelected = false;
            iconSprite.spriteName = m_item.iconName;
            GUIUtils.SetTerm(nameLabel, m_item.displayName);
            
            UpdateColourAndLayout();

            bool isNew = m_item.IsNew;
            bool alreadyUnlocked = m_item.Unlocked;
            bool isDiscounted = m_item.IsDiscounted;

            // The new badge needs a new, still locked, undiscounted item, so a discount badge
            // takes its place. Scale is reset and tweens killed because a shrink tween from
            // selection may have left it at zero scale.
            if (isNew && !alreadyUnlocked && !isDiscounted)
            {
                newObject.SetActive(true);
                newObject.transform.localScale = Vector3.one;
                Go.killAllTweensWithTarget(newObject.transform);
            }
            else
            {
                newObject.SetActive(false);
            }

            // The discount badge needs both a discount and a purchasable item, and gets the same
            // scale and tween reset.
            if(isDiscounted && m_item.Purchasable)
            {
                discountedObject.SetActive(true);
                discountedObject.transform.localScale = Vector3.one;
                Go.killAllTweensWithTarget(discountedObject.transform);
            }
            else
            {
                discountedObject.SetActive(false);
            }
        }
    }

    private bool m_isEquipped;
    public bool IsEquipped
    {
        get
        {
            return m_isEquipped;
        }
        set
        {
            m_isEquipped = value;
            // A booster always ends up with m_isEquipped false, whatever value was passed.
            if ((Item as Item_Booster) != null)
            {
                // a booster cannot be equipped
                m_isEquipped = false;
            }

            UpdateColourAndLayout();
        }
    }

    private bool m_isSelected;
    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            m_isSelected = value;
            UpdateColourAndLayout();
            button.IsSelected = value;
            
            // Only selecting, not deselecting, clears IsNew, and the flag is changed on the item
            // itself. The badge shrinks to zero over 0.15 s linearly, then is deactivated.
            if(value == true)
            {
                if (m_item.IsNew == true)
                {
                    // turn off new text when selected
                    m_item.IsNew = false;

                    if (newObject.activeSelf == true)
                    {
                        Go.to(newObject.transform, 0.15f, new GoTweenConfig().scale(0f, false).setEaseType(GoEaseType.Linear).onComplete( (t) => 
                        {
                            newObject.SetActive(false);
                        }));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Icon alpha for locked items; 0.5 draws the icon at half opacity.
    /// </summary>
    public float lockedIconAlpha = 0.5f;
    
    /// <summary>
    /// Recomputes the theme after a purchase, so a newly unlocked item changes look and the
    /// discount badge shrinks away if the item is no longer purchasable.
    /// </summary>
    public void UpdateAfterPurchase()
    {
        UpdateColourAndLayout();
    }
    
    void UpdateColourAndLayout()
    {
        // A visible discount badge animates out once the item stops being purchasable.
        if(Item.Purchasable == false && discountedObject.activeSelf == true)
        {
            Go.to(discountedObject.transform, 0.15f, new GoTweenConfig().scale(0f, false).setEaseType(GoEaseType.Linear).onComplete( (t) => 
            {
                discountedObject.SetActive(false);
            }));
        }

        bool alreadyUnlocked = m_item.Unlocked;
        
        // && binds tighter than ||, so this reads as equipped OR (non-consumable product AND
        // unlocked). An unlocked non-consumable product therefore shows the equipped theme even
        // when m_isEquipped is false. The order of checks is equipped, then unlocked, then locked.
        if(m_isEquipped || (m_item as Item_NonConsumableProduct) != null && alreadyUnlocked)
        {
            button.Theme = equippedButtonTheme;
            lockedWidget.enabled = false;
            equippedWidget.enabled = true;
            iconSprite.alpha = 1f;
        }
        else if(alreadyUnlocked)
        {
            button.Theme = unlockedButtonTheme;
            lockedWidget.enabled = false;
            equippedWidget.enabled = false;
            iconSprite.alpha = 1f;
        }
        else
        {
            button.Theme = lockedButtonTheme;
            lockedWidget.enabled = true;
            equippedWidget.enabled = false;
            iconSprite.alpha = lockedIconAlpha;
        }
    }
}
