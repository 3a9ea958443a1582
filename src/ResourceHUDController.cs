/*
 * Drives the resource HUD: labels and sliders for cash, oil, scrap and energy, plus the level
 * label, refreshed from a Player through its change events. Show slides the panel in or out and
 * rebinds the button handlers and player subscriptions. Hiding waits for the end of the slide-out
 * and is cancelled if the panel is shown again before then. SetResourceOffsets sets pending
 * changes, and each setter then shows value plus offset, colored by whether it gains or loses. The
 * buttons act only when enabled and after the tutorial is complete.
 */
#region
using UnityEngine;
#endregion

public class ResourceHUDController : GUIController
{
    /// <summary>
    /// Chooses between showing current energy out of max and showing the remainder up to max. It is
    /// reapplied on every SetEnergy call, so a change takes effect on the next energy refresh.
    /// </summary>
    public bool InvertEnergyYouJerk = false;
    public GameObject contentParent;
    public ItemStaticProperties ScrapRefill;
    public ItemStaticProperties OilRefill;
    public UIBasicButton cashButton;
    public UIBasicButton oilButton;
    public UIBasicButton scrapButton;
    public UIBasicButton energyButton;
    public UIBasicButton levelButton;
    public UILabel levelLabel;
    public UILabel cashMoneyLabel;
    public UILabel oilLabel;
    public UISlider oilSlider;
    public UILabel scrapLabel;
    public UISlider scrapSlider;
    public UILabel energyLabel;
    public UISlider energySlider;
    
    /// <summary>
    /// Pending changes set by SetResourceOffsets. They feed the displayed totals, colors and energy
    /// bar but are never written to the player.
    /// </summary>
    private int cashMoneyDelta = 0;
    private int oilDelta = 0;
    private int scrapDelta = 0;
    private int energyDelta = 0;
    
    /// <summary>
    /// Each is the slider's child named "Preview", looked up on first use and then cached.
    /// </summary>
    private UIFilledSprite energySliderPreview = null;
    private UIFilledSprite oilSliderPreview = null;
    private UIFilledSprite scrapSliderPreview = null;
    
    public Player player;
    
    public Color gainingColor = Color.green;
    public Color losingColor = Color.red;
    public Color normalTextColor = Color.white;
    public Color normalSliderColor = Color.white;
    
    /// <summary>
    /// True while the panel is hidden or sliding out. It gates the slide-in, and the slide-out
    /// callback checks it again before really hiding.
    /// </summary>
    private bool okayToHide = true;
    public bool enableButtons = true;


    private static Vector3 offScreenPos = new Vector3(0, 94, 0);



    /// <summary>
    /// Static, so it is shared by every HUD instance. Setting it suppresses exactly one level-up
    /// popup, after which OnLevelUp clears it.
    /// </summary>
    public static bool skipNextLevelUpMessage = false;
    public override void Show(bool show)
    {
        _Show(show);
    }

    void _Show(bool show)
    {
    
        // only show pop up animation first time
        if (show) {
            // The panel slides in only when coming from a hidden or hiding state, so repeated
            // Show(true) calls while visible do not replay the animation.
            if (okayToHide){

                EffectsUIController.SlideInFrom(contentParent, .3f, offScreenPos);
            }
            okayToHide = false;
            base.Show(show);
            cashButton.Clicked = HandleCashButtonClicked;
            oilButton.Clicked = HandleOilButtonClicked;
            scrapButton.Clicked = HandleScrapButtonClicked;
            energyButton.Clicked = HandleEnergyButtonClicked;
            
            // hide sliders
            scrapSlider.gameObject.SetActive(false);
            // The scrap and oil sliders are switched off on every show, which leaves only their
            // labels. The energy slider is left as it is.
            oilSlider.gameObject.SetActive(false);
        } else {
            
            // The real hide runs when the slide ends. If Show(true) arrived in the meantime,
            // okayToHide is false and the panel stays visible.
            EffectsUIController.SlideOutTo(contentParent, .3f, offScreenPos, delegate
            {
                // hide the resource hud if we are still suppose to.
                if (okayToHide) base.Show(false);
            });
            okayToHide = true;
        }

        // refresh whole hud
        UpdateHUD();

        // setup events when various resources change
        player.OnResourceCapacityChanged -= UpdateResources;
        // Removing each handler before adding it again keeps exactly one subscription per handler
        // however often Show runs. The subscriptions also stay in place while the panel is hidden.
        player.OnCashMoneyChanged -= UpdateCashMoney;
        player.OnOilChanged -= UpdateOil;
        player.OnScrapChanged -= UpdateScrap;
        player.OnEnergyChanged -= UpdateEnergy;
        player.OnXPChanged -= UpdateLevel;
        
        player.OnLevelUp -= OnLevelUp;
        
        player.OnResourceCapacityChanged += UpdateResources;
        player.OnCashMoneyChanged += UpdateCashMoney;
        player.OnOilChanged += UpdateOil;
        player.OnScrapChanged += UpdateScrap;
        player.OnEnergyChanged += UpdateEnergy;
        player.OnXPChanged += UpdateLevel;
        
        player.OnLevelUp += OnLevelUp;
    }

    void HandleEnergyButtonClicked(UIBasicButton obj) 
	{
        // Ignored while buttons are disabled or the tutorial is unfinished; otherwise it only
        // records the press.
        if (!enableButtons || !MissionSystem.isTutorialComplete) return;
		FlurryEvent.LogButtonPress (FlurryEvent.ButtonEvent.HUD_PowerButton);
    }
    
    void HandleScrapButtonClicked(UIBasicButton obj) 
    {
        if (!enableButtons || !MissionSystem.isTutorialComplete) return;
        
        // The scrap and oil buttons call the same refill prompt with the first two arguments
        // swapped: (1, 0) here and (0, 1) for oil.
        Purchase.PromptResourceRefill (1, 0, FlurryEvent.StoreType.ResourceHud);
    }
    
    void HandleOilButtonClicked(UIBasicButton obj)
    {
        if (!enableButtons || !MissionSystem.isTutorialComplete) return;

        Purchase.PromptResourceRefill (0, 1, FlurryEvent.StoreType.ResourceHud);
    }

    void HandleCashButtonClicked(UIBasicButton obj)
    {
        if (!enableButtons || !MissionSystem.isTutorialComplete) return;
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HUD_CashButton);
        // How the store is reached depends on the state. Home opens it directly. Build or
        // PlaceWall closes the building preview, switches to Home and opens the store in the
        // state-change callback. Any other state shows the store controller as it is.
        if(State.currentState == HomeState.instance)
        {
            HomeState.instance.ShowStoreMenu();
        }
        else if (State.currentState == BuildState.instance || State.currentState == PlaceWallState.instance)
        {
            GUIControllers.GetController<BuildingPreviewController>().Close();
            State.setState(HomeState.instance, result => {
                HomeState.instance.ShowStoreMenu();
            });
        }
        else
        {
            GUIControllers.GetController<StoreMenuController>().Show(true);
        }

    }
    
    public void UpdateHUD()
    {
        UpdateResources();
        UpdateLevel();
    }

    
    public void UpdateResources()
    {
        // Player values are cast to int before display; energy is passed unchanged.
        SetResourceValues((int)player.cashMoney, (int)player.oil, (int)player.scrap, player.energy);
    }
    
    void UpdateLevel()
    {
        SetLevel(player.level);
    }
    
    public void UpdateCashMoney()
    {
        SetCashMoney((int)player.cashMoney);
    }
    
    public void UpdateOil()
    {
        SetOil((int)player.oil);
    }

    public void UpdateScrap()
    {
        SetScrap((int)player.scrap);
    }

    public void UpdateEnergy()
    {
        SetEnergy(player.energy);
    }

    void SetCashMoney (int cashMoney)
    {
        // Cash is not clamped, so 50 with an offset of -80 reads -30 in the losing color.
        cashMoneyLabel.text = FormatResourceCount(cashMoney + cashMoneyDelta);
        cashMoneyLabel.color = ((cashMoneyDelta > 0) ? gainingColor :
                           ((cashMoneyDelta < 0) ? losingColor :
                            normalTextColor));
    }
    
    /// <summary>
    /// Converts amounts to fractions of maxAmount and leaves both at 0 when maxAmount is not
    /// positive. The slider shows the smaller of the current and target values and the preview
    /// sprite the larger, so the difference appears as a colored band. For example, actual 40,
    /// delta -10 and max 100 put the slider at 0.3 and the losing-colored preview at 0.4.
    /// </summary>
    void UpdateSliderPreview( UISlider slider, UIFilledSprite preview, int actualAmount, int delta, int maxAmount ) {
        float actualPercent = 0.0f;
        float previewPercent = 0.0f;
        if( maxAmount > 0 ) {
            actualPercent = ((float)actualAmount) / ((float)maxAmount);
            previewPercent = ((float)(actualAmount + delta)) / ((float)maxAmount);
        }
        
        if( delta > 0 ) {
            slider.sliderValue = actualPercent;
            preview.fillAmount = previewPercent;
            preview.color = gainingColor;
        } else if( delta < 0 ) {
            slider.sliderValue = previewPercent;
            preview.fillAmount = actualPercent;
            preview.color = losingColor;
        } else {
            slider.sliderValue = actualPercent;
            preview.fillAmount = actualPercent;
            preview.color = normalSliderColor;
        }
    }
    
    
    private Animation oilAnim;
    private Animation scrapAnim;
    
    /// <summary>
    /// This function just bounces the Oil button
    /// </summary>
    public void BounceOil ()
    {
        // The Animation component is fetched once and cached; Play() with no clip name plays its
        // default clip.
        if (oilAnim == null)
        {
            oilAnim = oilButton.GetComponent<Animation>();
        }
        
        oilAnim.Play();
    }
    
    /// <summary>
    /// This function just bounces the scrap button
    /// </summary>
    public void BounceScrap ()
    {
        if (scrapAnim == null)
        {
            scrapAnim = scrapButton.GetComponent<Animation>();
        }
        
        scrapAnim.Play();
    }
    
    void SetOil (int oil)
    {
        if( oilSliderPreview == null ) {
            oilSliderPreview = oilSlider.transform.FindChild( "Preview" ).GetComponent<UIFilledSprite>();
        }
        // Value plus offset is clamped at zero, so 20 oil with an offset of -30 shows 0.
        oilLabel.text = FormatResourceCount(Mathf.Max(oil + oilDelta, 0));
        
        oilLabel.color = ((oilDelta > 0) ? gainingColor :
                              ((oilDelta < 0) ? losingColor :
                               normalTextColor));    
    }
    
    void SetScrap (int scrap)
    {
        if( scrapSliderPreview == null ) {
            scrapSliderPreview = scrapSlider.transform.FindChild( "Preview" ).GetComponent<UIFilledSprite>();
        }
        scrapLabel.text = FormatResourceCount(Mathf.Max(scrap + scrapDelta, 0));

        scrapLabel.color = ((scrapDelta > 0) ? gainingColor :
                              ((scrapDelta < 0) ? losingColor :
                               normalTextColor));    
    }

    void SetEnergy(int energy)
    {
        if( energySliderPreview == null ) {
            energySliderPreview = energySlider.transform.FindChild( "Preview" ).GetComponent<UIFilledSprite>();
        }


        // The flag is pushed to both the preview sprite and the slider on every call, keeping them
        // in step.
        energySliderPreview.invert = InvertEnergyYouJerk;
        energySlider.InvertFill(InvertEnergyYouJerk);

        int max = player.maxEnergy;

        // With max 10, energy 3 and offset 2, the inverted display shows min(5, 10) = 5 and the
        // other shows max(10 - 3 - 2, 0) = 5. With offset 0 they show 3 and 7.
        int amountToShow = InvertEnergyYouJerk ? Mathf.Min(energy + energyDelta, max) : Mathf.Max(max - energy - energyDelta, 0);

        energyLabel.text = amountToShow.ToString() + "/" + max.ToString();
        // Colors are reversed compared with the other resources: a negative energy offset uses the
        // gaining color and a positive one the losing color.
        energyLabel.color = ((energyDelta < 0) ? gainingColor :
                              ((energyDelta > 0) ? losingColor :
                               normalTextColor));  
        
        // Fractions are one minus energy over max, so energy 3 of 10 gives 0.7, and an offset of 2
        // gives a preview of 0.5. A positive offset puts the slider at the lower preview value and
        // the sprite at the current value in the losing color; a negative offset does the reverse
        // in the gaining color.
        float energyPercent = 1f - (float)energy / (float)player.maxEnergy;
        float energyPreviewPercent = 1f - (float)(energy + energyDelta) / (float)player.maxEnergy;
        if( energyDelta > 0 ) {
            energySlider.sliderValue = energyPreviewPercent;
            energySliderPreview.fillAmount = energyPercent;
            energySliderPreview.color = losingColor;
        } else if( energyDelta < 0 ) {
            energySlider.sliderValue = energyPercent;
            energySliderPreview.fillAmount = energyPreviewPercent;
            energySliderPreview.color = gainingColor;
        } else {
            energySlider.sliderValue = energyPercent;
            energySliderPreview.fillAmount = energyPercent;
            energySliderPreview.color = normalSliderColor;
        }
    }
    
    public void SetResourceValues(int cashMoney, int oil, int scrap, int energy) {
        SetCashMoney(cashMoney);
        SetOil(oil);
        SetScrap(scrap);
        SetEnergy(energy);
    }

    /// <summary>
    /// Stores all four offsets at once and redraws every resource; passing zeros clears the
    /// preview.
    /// </summary>
    public void SetResourceOffsets( int cashMoney, int oil, int scrap, int energy ) {
        this.cashMoneyDelta = cashMoney;
        this.oilDelta = oil;
        this.scrapDelta = scrap;
        this.energyDelta = energy;
        
        UpdateResources();
    }
    
    string FormatResourceCount(int count)
    {
        return count.ToString();
        
    }

    public void SetLevel (int level)
    {
        levelLabel.text = level.ToString() ;
        
    }
    
    private void OnLevelUp()
    {
        UpdateLevel();
        
        
        if (skipNextLevelUpMessage)
        {
            skipNextLevelUpMessage = false;
            return;
        }
        GUIControllers.GetController<LevelUpController>().Show(true);
    }
}
