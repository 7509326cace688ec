/*
 * Shows the farm's level, its four currencies, the current season with its progress, and the
 * weather in the HUD. Start creates the shared StringBuilder, subscribes to the farm data's
 * experience, money and season events, and pushes the current values through the same handlers.
 * OnDisable and OnEnable remove and restore those subscriptions. Season progress is polled every
 * frame in Update.
 */
using System.Text;
using Lorrevia.Utils;
using TMPro;
using Logic.Farm;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using System.Collections.Generic;

public class HudFarm : MonoBehaviour
{
    [Header("Level Properties")]
    public HudRoundProgress LevelProgress;

    [Header("Money Properties")]
    public TextMeshProUGUI CoinsLabel;
    public TextMeshProUGUI BillsLabel;
    public TextMeshProUGUI MedalsLabel;
    public TextMeshProUGUI TicketsLabel;

    /// <summary>
    /// A single builder is reused for every label by resetting its length, so it must exist before
    /// any handler runs; Start creates it before subscribing.
    /// </summary>
    private StringBuilder stringBuilder;

    [Header("Season Properties")]
    public Image     SeasonIcon;
    public SpriteAtlas SeasonsAtlas;
    public HudRoundProgress SeasonProgress;

    [Header("Weather Properties")]
    public CanvasGroup WeatherRoot;
    public Image       WeatherIcon;
    private Animation seasonIconAnim;

    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so started keeps OnEnable from
    /// subscribing before the builder exists. eventsSubscribed keeps it from subscribing a second
    /// time.
    /// </summary>
    private bool started;
    private bool eventsSubscribed;

    private Dictionary<string, Sprite> spriteAtlas = new Dictionary<string, Sprite>(10);

    public HudFarm()
    {
    }

    /// <summary>
    /// Caches SeasonsAtlas lookups by name. A null result is cached too.
    /// </summary>
    Sprite GetSpriteAtlas(string name)
    {
        Sprite sprite;
        if (!this.spriteAtlas.TryGetValue(name, out sprite))
        {
            sprite = this.SeasonsAtlas.GetSprite(name);
            this.spriteAtlas[name] = sprite;
        }
        return sprite;

    }

    private void Start()
    {
        started = true;
        stringBuilder = new StringBuilder();

            SubscribeEvents();
            UpdateValues();

        // Sets the season bar within Start instead of waiting for the first frame's Update.
        Update();
    }
    
    /// <summary>
    /// Restores the subscriptions and refreshes the labels after a disable. It runs only after
    /// Start and only while a stage exists.
    /// </summary>
    void OnEnable()
    {
        if (started && !eventsSubscribed && BaseStageScript.HasInstance)
        {
            SubscribeEvents();
            UpdateValues();
        }
    }

    private void SubscribeEvents()
    {
        StageScript.Instance.FarmData.OnExperienceChange        += OnExperienceChange;
        StageScript.Instance.FarmData.OnMoneyChange            += OnMoneyChange;
        StageScript.Instance.FarmData.OnSeasonChange            += OnSeasonChange;
        eventsSubscribed = true;
    }

    /// <summary>
    /// Calls the event handlers directly with the farm's current values, using a zero difference
    /// and no player for money. The season animation is fetched only after OnSeasonChange has run,
    /// so the first refresh sets the season without playing it, while later refreshes do play it.
    /// </summary>
    private void UpdateValues()
    {
        OnExperienceChange(StageScript.Instance.FarmData.Experience);
        OnMoneyChange(StageScript.Instance.FarmData.Money, FarmMoney.zero, true, null);
        OnSeasonChange(StageScript.Instance.FarmData.CurrentSeason, StageScript.Instance.FarmData.CurrentWeather);
        if (this.SeasonIcon != null)
            this.seasonIconAnim = SeasonIcon.GetComponent<Animation>();
        if (this.SeasonProgress != null)
            this.SeasonProgress.SetProgress(StageScript.Instance.FarmData.SeasonProgress, true);
    }
    
    /// <summary>
    /// Every handler added in SubscribeEvents must be removed here, or a disabled HUD would still
    /// receive farm events.
    /// </summary>
    void UnsubscribeEvents()
    {
        StageScript.Instance.FarmData.OnExperienceChange -= OnExperienceChange;
        StageScript.Instance.FarmData.OnMoneyChange -= OnMoneyChange;
        StageScript.Instance.FarmData.OnSeasonChange -= OnSeasonChange;
        eventsSubscribed = false;
    }

    /// <summary>
    /// Skipped when no stage exists.
    /// </summary>
    private void OnDisable()
    {
        if (BaseStageScript.HasInstance)
            UnsubscribeEvents();
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// The background shows the current season and the foreground shows the next one, so the bar
    /// fills from one season toward the next; winter's foreground is spring. The season icon
    /// changes only when SeasonProgress is set.
    /// </summary>
    private void OnSeasonChange(Season season, WeatherEffects effect)
    {
            if (this.seasonIconAnim != null)
                seasonIconAnim.Play();

            if (this.SeasonProgress != null)
            {
                switch (season)
                {
                    case Season.Spring:
                        this.SeasonIcon.sprite = GetSpriteAtlas("SeasonSpring");
                        this.SeasonProgress.Background.sprite = GetSpriteAtlas("SeasonBgSpring");
                        this.SeasonProgress.Foreground.sprite = GetSpriteAtlas("SeasonBgSummer");
                        break;
                    case Season.Summer:
                        this.SeasonIcon.sprite = GetSpriteAtlas("SeasonSummer");
                        this.SeasonProgress.Background.sprite = GetSpriteAtlas("SeasonBgSummer");
                        this.SeasonProgress.Foreground.sprite = GetSpriteAtlas("SeasonBgFall");
                        break;
                    case Season.Fall:
                        this.SeasonIcon.sprite = GetSpriteAtlas("SeasonFall");
                        this.SeasonProgress.Background.sprite = GetSpriteAtlas("SeasonBgFall");
                        this.SeasonProgress.Foreground.sprite = GetSpriteAtlas("SeasonBgWinter");
                        break;
                    case Season.Winter:
                        this.SeasonIcon.sprite = GetSpriteAtlas("SeasonWinter");
                        this.SeasonProgress.Background.sprite = GetSpriteAtlas("SeasonBgWinter");
                        this.SeasonProgress.Foreground.sprite = GetSpriteAtlas("SeasonBgSpring");
                        break;
                }
            }

            if (this.WeatherRoot != null)
            {
                // Reads the weather from the farm data instead of the effect argument. With no
                // weather the group is made fully transparent and the icon is left as it was.
                this.WeatherRoot.alpha = StageScript.Instance.FarmData.CurrentWeather == WeatherEffects.None ? 0 : 1;
                switch(StageScript.Instance.FarmData.CurrentWeather)
                {
                    case WeatherEffects.Heat:
                        this.WeatherIcon.sprite = GetSpriteAtlas("WeatherHeat");
                        break;
                    case WeatherEffects.Rain:
                        this.WeatherIcon.sprite = GetSpriteAtlas("WeatherRain");
                        break;
                    case WeatherEffects.Snow:
                        this.WeatherIcon.sprite = GetSpriteAtlas("WeatherSnow");
                        break;
                }
            }
    }

    

    /// <summary>
    /// Each currency label is rebuilt from scratch: the length is reset, the amount is formatted
    /// for that currency, and the localized currency snippet is appended.
    /// </summary>
    private void OnMoneyChange(FarmMoney money, FarmMoney diff, bool earn, PlayerScript player)
    {
        stringBuilder.Length = 0;
        money.ToStringPretty(MoneyTypes.Coins, stringBuilder, false);
        stringBuilder.Append(Localization.GetSnippet("{Coins}"));
        FarmHelper.SetLabelText(this.CoinsLabel, stringBuilder);

        stringBuilder.Length = 0;
        money.ToStringPretty(MoneyTypes.Bills, stringBuilder, false);
        stringBuilder.Append(Localization.GetSnippet("{Bills}"));
        FarmHelper.SetLabelText(this.BillsLabel, stringBuilder);

        stringBuilder.Length = 0;
        money.ToStringPretty(MoneyTypes.Medals, stringBuilder, false);
        stringBuilder.Append(Localization.GetSnippet("{Medals}"));
        FarmHelper.SetLabelText(this.MedalsLabel, stringBuilder);

        stringBuilder.Length = 0;
        money.ToStringPretty(MoneyTypes.Tickets, stringBuilder, false);
        stringBuilder.Append(Localization.GetSnippet("{Tickets}"));
        FarmHelper.SetLabelText(this.TicketsLabel, stringBuilder);
    }

    /// <summary>
    /// The bar takes the progress within the current level, and its label takes the level number.
    /// </summary>
    private void OnExperienceChange(Experience exp)
    {
        if (LevelProgress == null)
            return;

        LevelProgress.value = exp.Progress;

        stringBuilder.Length = 0;
        stringBuilder.AppendNumber(exp.Level);

        FarmHelper.SetLabelText(this.LevelProgress.Label, stringBuilder);
    }

    /// <summary>
    /// Polled every frame, so the season bar moves between season-change events.
    /// </summary>
    private void Update()
    {
        if(this.SeasonProgress != null)
            this.SeasonProgress.value = StageScript.Instance.FarmData.SeasonProgress;

    }
}
